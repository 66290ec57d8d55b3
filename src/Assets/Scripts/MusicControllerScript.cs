using UnityEngine;

/*****************************************************************************
 * MusicControllerScript
 * @brief Plays the music. Instantiated only once.
 *****************************************************************************/
public class MusicControllerScript : MonoBehaviour
{
	public static MusicControllerScript instance { get; private set; }	// Reference to the instance of this object

	AudioSource audioSource;											// Audio source playing the music

	/*****************************************************************************
	 * Awake
	 * @brief Called when component instance is loaded. Provides singleton support.
	 *****************************************************************************/
	void Awake()
	{
		// Only allow one instance of this GameObject
		if(instance != null)
		{
			Destroy(gameObject);
			return;
		}
		else
		{
			instance = this;                            // Set instance
		}

		// Keep alive
		DontDestroyOnLoad(gameObject);

		// Cache objects
		audioSource = GetComponent<AudioSource>();
	}

	void Start()
	{
		PlayMusic(EMusic.IngameMusic);
	}

	/*****************************************************************************
	 * PlayMusic
	 * @brief Play the configured track on a loop, if music is on
	 *****************************************************************************/
	public void PlayMusic(EMusic music)
	{
		// Don't play if music is set to off
		if(SaveDataScript.instance.MusicEnabled() == false)
			return;

		AudioClip musicClip = null;

		switch(music)
		{
		case EMusic.TitleMusic:
			musicClip = ConfigCommonScript.instance.titleMusic;
			break;
		case EMusic.IngameMusic:
			musicClip = ConfigCommonScript.instance.ingameMusic;
			break;
		case EMusic.StartupMusic:
			musicClip = ConfigCommonScript.instance.startupMusic;
			break;
		}

		audioSource.Stop();
		audioSource.clip = musicClip;
		audioSource.loop = true;

		if(musicClip != null)
			audioSource.Play();
	}

	public void StopMusic()
	{
		audioSource.Stop();
	}
}
