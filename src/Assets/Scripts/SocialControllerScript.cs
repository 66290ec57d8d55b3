/*
 * Persistent singleton that links the game to Google Play Games and to sharing and external links.
 * Awake copies link and id settings from ConfigCommonScript, Start may try a silent sign-in, and
 * GPGManager events update the authenticated flag and the achievement queue. Achievements are
 * queued in SaveDataScript and sent whenever UpdateAchievements runs; the unlock-success event
 * clears each one from the queue, so the save data is the shared record of what is still unsent.
 * Scores, shares and link openings are also logged through FlurryControllerScript, and sharing
 * builds an Android send intent through Unity's Java bridge.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Prime31;

using System.IO;

public class SocialControllerScript : MonoBehaviour
{
	//Singleton instance
	public static SocialControllerScript instance { get; private set; }

	//Link ids

	//IOS
	public string		iosLeaderboardName = string.Empty;
	public string		androidLeaderboardName = string.Empty;
	public string		iosDramemexGamesLink = string.Empty;
	public string		androidDramemexGamesLink = string.Empty;

	//Achievement string names
	public string[]		androidAchievementIds;
	
	//Share Links
	public string		iosShareLink = string.Empty;
	public string		iosRateLink = string.Empty;

	public string		androidShareLink = string.Empty;
	public string		androidRateLink = string.Empty;
	
	//Share strings
	public string		preScoreShareText = string.Empty;
	public string		postScoreShareText = string.Empty;

	public string		iosShareTitle = string.Empty;
	
	public string		facebookLink = string.Empty;
	public string		twitterLink = string.Empty;
	public string		twitterAppLink = string.Empty;

	public bool			authenticated { get; private set; }
	private bool		hasAppPaused = false;
	private bool		launchingTwitter = false;

	private bool displaySignInError = false;
	private bool achievementPosting = false;

	private float timeBeforeRetrieve = 300.0f;
	private float timeSinceLastRetrieve = 300.0f;

	//Achievement enum
	public enum EAchievement
	{
		EAchievement1 = 0,
		EAchievement2 = 1,
		EAchievement3 = 2,
		EAchievement4 = 3,
		EAchievement5 = 4,

		Noof
	};

	//Editor method
	private void Awake()
	{
		// A later copy, for example from loading the scene that holds it again, destroys itself,
		// so only the first instance keeps its settings and event subscriptions.
		if (instance != null)
		{
			Destroy(gameObject);
			return;
		}

		instance = this;
		DontDestroyOnLoad(gameObject);

		// Config values replace the inspector values only when a ConfigCommonScript instance
		// exists; otherwise the serialized strings are kept.
		if (ConfigCommonScript.instance != null)
		{
			iosLeaderboardName = ConfigCommonScript.instance.iosLeaderboardName;
			androidLeaderboardName = ConfigCommonScript.instance.androidLeaderboardName;
			androidAchievementIds = ConfigCommonScript.instance.androidAchievementIds;
			iosDramemexGamesLink = ConfigCommonScript.instance.iosDramemexGamesLink;
			androidDramemexGamesLink = ConfigCommonScript.instance.androidDramemexGamesLink;
			iosShareLink = ConfigCommonScript.instance.iosShareLink;
			iosRateLink = ConfigCommonScript.instance.iosRateLink;
			androidShareLink = ConfigCommonScript.instance.androidShareLink;
			androidRateLink = ConfigCommonScript.instance.androidRateLink;
			preScoreShareText = ConfigCommonScript.instance.preScoreShareText;
			postScoreShareText = ConfigCommonScript.instance.postScoreShareText;
			iosShareTitle = ConfigCommonScript.instance.iosShareTitle;
			facebookLink = ConfigCommonScript.instance.facebookLink;
			twitterLink = ConfigCommonScript.instance.twitterLink;
			twitterAppLink = ConfigCommonScript.instance.twitterAppLink;
		}
	}
	
	//Use this for initialization
	private void Start()
	{
		PlayGameServices.enableDebugLog(
			Debug.isDebugBuild);

		// Silent sign-in happens only if the saved flag is set; GooglePlaySignIn sets it and
		// GooglePlaySignOut clears it.
		if (SaveDataScript.instance.AutoSignInGooglePlay())
		{
			PlayGameServices.attemptSilentAuthentication();
		}
	}

	private void OnApplicationPause(bool isInPause)
	{
		// Only entering pause sets the flag; OpenTwitterRoutine clears it and later reads it to
		// tell whether the app link switched to another app.
		if (isInPause)
		{
			hasAppPaused = true;
		}
	}
	
	//Subscribe to events
	private void OnEnable()
	{
		// Handlers are added in OnEnable and removed in OnDisable, so a disabled or destroyed
		// controller receives no callbacks.
		GPGManager.authenticationSucceededEvent += AuthenticationSucceededEvent;
		GPGManager.authenticationFailedEvent += AuthenticationFailedEvent;
		GPGManager.unlockAchievementFailedEvent += UnlockAchievementFailedEvent;
		GPGManager.unlockAchievementSucceededEvent += UnlockAchievementSucceededEvent;
	}
	
	
	//Unsubscribe to events
	private void OnDisable()
	{
		GPGManager.authenticationSucceededEvent -= AuthenticationSucceededEvent;
		GPGManager.authenticationFailedEvent -= AuthenticationFailedEvent;
		GPGManager.unlockAchievementFailedEvent -= UnlockAchievementFailedEvent;
		GPGManager.unlockAchievementSucceededEvent -= UnlockAchievementSucceededEvent;
	}

	private void AuthenticationSucceededEvent(string param)
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log("authenticationSucceededEvent: " + param);
		}
		// Once signed in, any achievements queued while offline are sent and the cloud save is
		// loaded.
		authenticated = true;

		//Submit achievements
		UpdateAchievements();
		SaveDataScript.instance.LoadCloudData();
		displaySignInError = false;
	}
	
	private void AuthenticationFailedEvent(string error)
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log("authenticationFailedEvent: " + error);
		}

		authenticated = false;

		// The alert appears only for a sign-in the player started through GooglePlaySignIn; a
		// failed silent sign-in at start stays quiet. The flag is cleared either way.
		if (displaySignInError)
		{
			AlertPanelScript.instance.Alert("Google Play", "Could not sign-in to Google Play services, please try again later!", null, OnAlertAuthenticationFailed);
		}

		displaySignInError = false;
	}

	private void OnAlertAuthenticationFailed()
	{
	}
	
	private void UnlockAchievementFailedEvent(string achievementId, string error)
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log("unlockAchievementFailedEvent. achievementId: " + achievementId + ", error: " + error);
		}
	}

	private void UnlockAchievementSucceededEvent(string achievementId, bool newlyUnlocked)
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log("unlockAchievementSucceededEvent. achievementId: " + achievementId + ", newlyUnlocked: " + newlyUnlocked);
		}

		//Remove achievement from queue
		for (EAchievement i = EAchievement.EAchievement1; i < EAchievement.Noof; ++i)
		{
			// The returned id is matched back to the enum by its position in
			// androidAchievementIds, so that array needs at least Noof entries in enum order. An
			// id that matches none leaves the queue untouched.
			if (achievementId.CompareTo(androidAchievementIds[(int)i]) == 0)
			{
				//Remove
				SaveDataScript.instance.QueueAchievement(i, false);
				SaveDataScript.instance.Save();
				break;
			}
		}
	}

	//Call when awarding an achievement. To submit an achievement this would only be called once 100% complete
	private void UpdateAchievements()
	{
		//Has to be updated one at a time because of callback methods

		for (EAchievement i = EAchievement.EAchievement1; i < EAchievement.Noof; ++i)
		{
			// Every still-queued achievement is sent on each call; an entry only leaves the queue
			// through the success callback, so one that failed is tried again next time.
			if (SaveDataScript.instance.IsAchievementQueued(i))
			{
				PlayGameServices.unlockAchievement(androidAchievementIds[(int)i], true);
			}
		}
	}
	
	

	public void GooglePlaySignIn()
	{
		if (authenticated == false)
		{
			// Marks this attempt as started by the player, so a failure raises an alert.
			displaySignInError = true;

			PlayGameServices.authenticate();

			// The auto sign-in flag is set as soon as sign-in is requested, before the result is
			// known.
			SaveDataScript.instance.SetAutoSignInGooglePlay(true);
		}
	}

	public bool IsShareSupported()
	{
		return true;
	}
	
	public void GooglePlaySignOut()
	{
		if (authenticated == true)
		{
			PlayGameServices.signOut();
			// The flag is cleared right away rather than waiting for an event.
			authenticated = false;
			SaveDataScript.instance.SetAutoSignInGooglePlay(false);
		}
	}

	private void Update()
	{
		// Counts up in unscaled time, so pausing the game does not stop it, and stops once it
		// reaches timeBeforeRetrieve (300 s).
		if (timeSinceLastRetrieve < timeBeforeRetrieve)
		{
			timeSinceLastRetrieve += Time.unscaledDeltaTime;
		}
	}
	
	
	
	public void OpenLeaderboards()
	{
		PlayGameServices.showLeaderboard(androidLeaderboardName);
	}

	public void OpenAchievements()
	{
		//Open achievement page
		PlayGameServices.showAchievements();
	}

	public bool IsLeaderboardSupported()
	{
		return authenticated;
	}

	public bool IsAchievementsSupported()
	{
		return authenticated;
	}

	public bool CanAppBeRated()
	{
		return true;
	}

    public void SubmitScore(int value)
    {
		//Play games score
        if (authenticated == true)
        {
			// The leaderboard gets the score only while signed in, but the score is always logged
			// and saved locally.
			PlayGameServices.submitScore(androidLeaderboardName, value, string.Empty);
        }

		//Flurry score
		FlurryControllerScript.instance.LogEventWithParameters("Score", "Value", value.ToString());

		SaveDataScript.instance.SetScore(value);
		SaveDataScript.instance.Save();

		if (Debug.isDebugBuild)
		{
			Debug.Log("Submit score: " + value);
		}

    }
	
	//This won't actually cause it to be submitted but queue it up to be submitted when possible
	public void SubmitAchievement(EAchievement achievement)
	{
		// The queue is saved first, so an achievement earned while offline survives a restart and
		// is sent after the next sign-in.
		SaveDataScript.instance.QueueAchievement(achievement, true);
		SaveDataScript.instance.Save();

		UpdateAchievements();
	}

    public void Share(int score)
    {
        string shareText = preScoreShareText + score.ToString() + postScoreShareText + " " + androidShareLink;
        
        Share(shareText, null);
    }

    public void Share(string text, Texture2D image = null)
    {
        FlurryControllerScript.instance.LogEvent("Share");
		
        // The send intent is built through Unity's Java bridge, so this path works only on an
        // Android player.
        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");

        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

        if (image != null)
        {
        	// The image is written as a PNG with a fixed name in the app's temporary cache,
        	// replacing the previous one, and attached as a file URI.
        	byte[] bytes = image.EncodeToPNG();
            string imagePath = Path.Combine(Application.temporaryCachePath, "imageToShare.png");
            File.WriteAllBytes(imagePath, bytes);

            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + imagePath);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
            intentObject.Call<AndroidJavaObject>("setType", "image/png");
        }
        else
        {
            intentObject.Call<AndroidJavaObject>("setType", "text/plain");
        }


        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), text);

        // The subject line reuses iosShareTitle on this platform.
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), iosShareTitle);

        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("startActivity", intentObject);
    }
    
    public void OpenFacebook()
    {
    	// Taps are ignored while OpenTwitterRoutine is still in its one-second wait.
    	if (launchingTwitter)
    	{
    		return;
    	}
    	
		Application.OpenURL(facebookLink);

		FlurryControllerScript.instance.LogEvent("FacebookLink");
    }
    
    public void OpenTwitter()
    {
    	if (launchingTwitter)
    	{
    		return;
    	}
    	
		SFXControllerScript.instance.PlaySound(ESound.Click, 1.0f);
        FlurryControllerScript.instance.LogEvent("TwitterLink");

        StartCoroutine(OpenTwitterRoutine());

    }
    
    private IEnumerator OpenTwitterRoutine()
    {
    	// The flag blocks repeat Twitter taps and the Facebook link until the routine finishes.
    	launchingTwitter = true;
    	// Cleared first so that only a pause after the app link opens counts.
    	hasAppPaused = false;
    	
        Application.OpenURL(twitterAppLink);
        // A real-time wait still runs if game time is scaled down or paused.
        yield return new WaitForSecondsRealtime(1f);

        // A pause during that second means the app link opened another app; with no pause, the web
        // link is opened as a fallback.
        if (hasAppPaused == true)
        {
            hasAppPaused = false;
        }
        else
        {
            Application.OpenURL(twitterLink);
        }
        
        launchingTwitter = false;
    }
    
    public void OpenRateApp()
    {
		Application.OpenURL(androidRateLink);

		FlurryControllerScript.instance.LogEvent("RateApp");
    }
    
    public void OpenDramemexGames()
    {
        Application.OpenURL(androidDramemexGamesLink);

		FlurryControllerScript.instance.LogEvent("MoreGamesLink");
    }
    
    public void LoadScores()
    {
    }
}
