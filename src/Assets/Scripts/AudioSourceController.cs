using UnityEngine;

public class AudioSourceController : MonoBehaviour
{
	AudioSource audioSource;

	//Caches audioSource for performance
	private void Awake()
	{
		// This needs an AudioSource on the same object. Without one, Update throws once
		// SFXControllerScript exists.
		audioSource = GetComponent<AudioSource>();
	}

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
		//Keep the SFX setting up-to-date
		if (SFXControllerScript.instance != null && audioSource.enabled != SFXControllerScript.instance.SFXEnabled())
		{
			// Assigns only on change, so a settings toggle mutes or unmutes this source within a
			// frame.
			audioSource.enabled = SFXControllerScript.instance.SFXEnabled();
		}
	}
}
