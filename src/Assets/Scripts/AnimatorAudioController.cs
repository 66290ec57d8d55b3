using UnityEngine;

public class AnimatorAudioController : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
	}

	//Play one of our audio clips
	public void PlaySound(AudioClip audio)
	{
		// A null clip or a missing SFX controller is ignored. Volume is always 1.
		if (SFXControllerScript.instance != null && audio != null)
			SFXControllerScript.instance.PlaySound(audio, 1f);
	}
}
