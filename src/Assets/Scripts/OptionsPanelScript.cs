/*
 * An options screen built on PanelScript. Every button handler does nothing unless the panel is
 * Open. The music and sound toggles write to SaveDataScript and then refresh their button sprites.
 * Each frame the sign-in button sprite is set from the social controller. The Twitter button tries
 * an app link and falls back to a web page if the app did not pause, and the last three handlers
 * flip PlayerPrefs flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OptionsPanelScript : PanelScript
{
	public UIBarSliderScript optionsBar;
	public UIButton musicButton,sfxButton;
	public UIButton googlePlayButton;
	public string facebookLink = string.Empty;
	
	private bool hasAppPaused = false;
	private bool launchingTwitter = false;

	// Use this for initialization
	public override void Start ()
	{
		// optionsBar is added only to allBars, and openOrder is emptied. Opening therefore slides
		// no bar in and becomes Open on the panel's first Update, while closing still moves this
		// bar.
		allBars.Add	(optionsBar);

		openOrder.Clear();
		
		googlePlayButton.gameObject.SetActive (true);

		// base.Start runs after the bar is registered, so the Closed state snaps it offscreen and
		// deactivates the panel.
		base.Start();
	}
	
	// Update is called once per frame
	public override void Update ()
	{
	    // Polled every frame, so the sprite follows the sign-in or sign-out started by
	    // OnGooglePlayButton.
	    googlePlayButton.normalSprite = SocialControllerScript.instance.authenticated ? "UI_button_signout" : "UI_button_signin";
		
		base.Update ();
	}
	
	void UpdateMusicAndSFXButtons ()
	{
		musicButton.normalSprite = SaveDataScript.instance.MusicEnabled ()?"UI_button_music":"UI_button_music_off";
		sfxButton.normalSprite = SaveDataScript.instance.SFXEnabled ()?"UI_button_sound":"UI_button_sound_off";
	}
	
	public override void Open ()
	{
		// Sprites are refreshed before opening so they show the saved settings.
		UpdateMusicAndSFXButtons ();
		base.Open ();
	}
	
	public void OnOptionsButton ()
	{
		if (GetPanelState () != EState.Open)
			return;
		
		SFXControllerScript.instance.PlaySound (ESound.Click, 1.0f);
		GameControllerScript.instance.SetState (EGameState.Ingame);
	}
	
	public void OnRestart ()
	{
		if (GetPanelState () != EState.Open)
			return;
		
		SFXControllerScript.instance.PlaySound (ESound.Click, 1.0f);
		GameControllerScript.instance.SetState (EGameState.Title);
	}
	
	public void OnMoreGames ()
	{
		if (GetPanelState () != EState.Open)
			return;
		
		SFXControllerScript.instance.PlaySound (ESound.Click, 1.0f);
		SocialControllerScript.instance.OpenDramemexGames();
	}
	
	public void OnFacebookButton ()
	{
		if (GetPanelState () != EState.Open)
			return;
		
		SFXControllerScript.instance.PlaySound (ESound.Click, 1.0f);
		FlurryControllerScript.instance.LogEvent ("FacebookLink");
		Application.OpenURL (facebookLink);
	}
	
	public void OnMusicButton ()
	{
		if (GetPanelState () != EState.Open)
			return;
		
		SFXControllerScript.instance.PlaySound (ESound.Click, 1.0f);
		// Toggles the saved flag, then reads it back to choose between starting and stopping the
		// music.
		SaveDataScript.instance.SetMusicEnabled (!SaveDataScript.instance.MusicEnabled ());
		if (SaveDataScript.instance.MusicEnabled ())
			MusicControllerScript.instance.PlayMusic (EMusic.IngameMusic);
		else
			MusicControllerScript.instance.StopMusic ();
		UpdateMusicAndSFXButtons ();
	}
	
	public void OnSFXButton ()
	{
		if (GetPanelState () != EState.Open)
			return;
		
		// Unlike OnMusicButton, the setting changes before the click sound is played.
		SaveDataScript.instance.SetSFXEnabled (!SaveDataScript.instance.SFXEnabled ());
		SFXControllerScript.instance.PlaySound (ESound.Click, 1.0f);
		UpdateMusicAndSFXButtons ();
	}
	
	public void OnGooglePlayButton ()
	{
		if (GetPanelState () != EState.Open)
			return;
		
		SFXControllerScript.instance.PlaySound (ESound.Click, 1.0f);
		if (SocialControllerScript.instance.authenticated)
			SocialControllerScript.instance.GooglePlaySignOut ();
		else
			SocialControllerScript.instance.GooglePlaySignIn ();
	}
	
	void OnApplicationPause (bool isInPause)
	{
		// Only pauses are recorded; OpenTwitter reads and clears this flag.
		if (isInPause == true)
		{
			hasAppPaused = true;
		}
	}
	
	void OnTwitterButton ()
	{
		if (GetPanelState() != EState.Open)
			return;
		
		// launchingTwitter stops a second press from starting another coroutine during the
		// one-second wait.
		if (launchingTwitter)
			return;
		
		SFXControllerScript.instance.PlaySound (ESound.Click, 1.0f);
		FlurryControllerScript.instance.LogEvent ("TwitterLink");
		StartCoroutine (OpenTwitter ());
	}
	
	public void OnDeletePress ()
	{
		if (GetPanelState() != EState.Open)
			return;
		
		// Both callbacks check the Open state again before acting.
		AlertPanelScript.instance.Alert ("Delete Progress", "Are you sure you want to delete your progress?", OnDeleteConfirm, OnDeleteCancel);
	}
	
	public void OnDeleteCancel ()
	{
		if (GetPanelState() != EState.Open)
			return;
		
		SFXControllerScript.instance.PlaySound (ESound.Click, 1.0f);
	}
	
	public void OnDeleteConfirm ()
	{
		if (GetPanelState() != EState.Open)
			return;
		
		SFXControllerScript.instance.PlaySound (ESound.Click, 1.0f);
		SaveDataScript.instance.ResetSaveProgress();
		GameControllerScript.instance.SetState (EGameState.Title);
	}
	
	IEnumerator OpenTwitter ()
	{
		launchingTwitter = true;
		// Cleared before the link is opened, so only a pause after this point counts.
		hasAppPaused = false;
		Application.OpenURL ("twitter:///user?screen_name=dramemex");
		yield return new WaitForSeconds (1);
		if (hasAppPaused == true)
		{
			// Returned to game so must be opened link
			hasAppPaused = false;
		}
		else
		{
			// Didnt pause so must not have done
			Application.OpenURL ("https://www.twitter.com/dramemex");
		}
		// Releases the guard whichever branch was taken, allowing another press.
		launchingTwitter = false;
	}

	public void OnWipeSave()
	{
		// Any nonzero value becomes 0, and 0 becomes 1; GetInt returns 0 for a missing key, so the
		// first press stores 1.
		PlayerPrefs.SetInt ("WipeSave", PlayerPrefs.GetInt ("WipeSave") == 0 ? 1 : 0);
	}

	public void OnAllLevelsComplete()
	{
		PlayerPrefs.SetInt ("AllLevelsComplete", PlayerPrefs.GetInt ("AllLevelsComplete") == 0 ? 1 : 0);
	}

	public void OnUnlockWorlds()
	{
		PlayerPrefs.SetInt ("AllWorldsComplete", PlayerPrefs.GetInt ("AllWorldsComplete") == 0 ? 1 : 0);
	}
}
