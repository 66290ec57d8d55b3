using UnityEngine;

/*****************************************************************************
 * SFXControllerScript
 * @brief Plays sound effects. Instantiated only once. 
 *****************************************************************************/
public class SFXControllerScript : MonoBehaviour 
{	
	public static SFXControllerScript instance { get; private set; }               // Reference to the instance of this object
	
	public AudioClip click;												// Sound played when any button throughout the game is pressed
	public AudioClip collectToken;										// Sound played when the user collects a token

	AudioSource audioSource;											// Audio source playing the sound effects
	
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
	
	/*****************************************************************************
	 * Start
	 * @breif Called before first frame update. Use for initialization.
	 *****************************************************************************/
	void Start () 
	{
	}
	
	/*****************************************************************************
	 * Update
	 * @brief Called every frame.
	 *****************************************************************************/
	void Update()
	{
		// Update 3D position
		if(Camera.main != null)
		{
			transform.position = Camera.main.transform.position;
			transform.rotation = Camera.main.transform.rotation;
		}
	}
	
	/*****************************************************************************
	 * PlaySound
	 * @brief Play sound effecto from its enum type
	 * @param sound The sound to play
	 *****************************************************************************/
	public void PlaySound(ESound sound, float volumeScale = 1f, bool exclusive = false, bool interrupt = false)
	{
		// Don't play if SFX are set to off
		if(SFXEnabled() == false)
			return;
		
		// Check which sound to play
		AudioClip soundClip = null;
		
		switch(sound)
		{
		case ESound.Click:
			soundClip = click;
			break;
		case ESound.CollectToken:
			soundClip = collectToken;
			break;
		}
		
		// Play if found sound clip
		if(soundClip != null)
		{
			if(exclusive == false)
			{
				audioSource.PlayOneShot(soundClip, volumeScale);
			}
			else
			{
				if(interrupt == false)
				{
					if(audioSource.isPlaying)
						return;
				}
				
				audioSource.Stop ();
				audioSource.clip = soundClip;
				audioSource.Play ();
			}
		}
	}
	
	/*****************************************************************************
	 * IsAudioPlaying
	 * @brief Returns true if audio source is already playing
	 *****************************************************************************/
	public bool IsAudioPlaying()
	{
		return audioSource.isPlaying;
	}
	
	/*****************************************************************************
	 * PlaySound
	 *****************************************************************************/
	public void PlaySound(AudioClip soundClip, float volumeScale = 1f)
	{
		// Don't play if SFX are set to off
		if(SFXEnabled() == false)
			return;
		
		audioSource.PlayOneShot(soundClip, volumeScale);
	}
	
	/*****************************************************************************
	 * SFXEnabled
	 *****************************************************************************/
	public bool SFXEnabled()
	{
		return SaveDataScript.instance.SFXEnabled();
	}
	
	/*****************************************************************************
	 * SetSFXEnabled
	 *****************************************************************************/
	public void SetSFXEnabled(bool enabled)
	{
		SaveDataScript.instance.SetSFXEnabled(enabled);
	}
}
