/*
 * Adds a 3D AudioSource at Start and plays clips passed to SoundEvent as one-shots on it. Clips
 * are skipped while the SFX controller reports effects disabled.
 */
using UnityEngine;

public class PlaySoundEventScript : MonoBehaviour {

	private AudioSource audioSource;

	// Use this for initialization
	void Start () {

		audioSource = gameObject.AddComponent<AudioSource>();
		audioSource.reverbZoneMix = 0;
		audioSource.spatialBlend = 1;
		audioSource.playOnAwake = false;
		audioSource.dopplerLevel = 0.0f;
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void SoundEvent(AudioClip clip)
	{
		if(!SFXControllerScript.instance.SFXEnabled())
		{
			return;
		}

		audioSource.PlayOneShot(clip);
	}
}
