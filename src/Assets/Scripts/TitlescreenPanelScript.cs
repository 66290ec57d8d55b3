/*
 * Title screen panel built on PanelScript. It registers its slide bars with the base panel,
 * refreshes button sprites, the leaderboard button and the shop alert every frame from save data
 * and the social controller, and shows a countdown to 25 December. Each button handler works only
 * while the panel is fully Open and plays a click before acting.
 */
using UnityEngine;

public class TitlescreenPanelScript : PanelScript
{
	public UIBarSliderScript	titleBar;
	public UIBarSliderScript	optionsBar;
	public UIBarSliderScript	startIconBar;
	public UIBarSliderScript	christmasBar;

	public UI2DSprite			titleLogo;
	
	public UIButton				soundButton;
	public UIButton				googlePlayButton;
	public UIButton				rateButton;
	public UIButton				leaderboardButton;

	public UI2DSprite			shopButton;
	public GameObject			shopButtonAlert;

	public GameObject			timeTillChristmasDisplay;
	private UILabel				timeTillChristmasLabel;

	//Use this for initialization
	private void Awake()
	{
		if (ConfigCommonScript.instance != null)
		{
			titleLogo.sprite2D = ConfigCommonScript.instance.gameLogo;
			shopButton.sprite2D = ConfigCommonScript.instance.shopButtonImage;
		}

		if (timeTillChristmasDisplay)
		{
			timeTillChristmasLabel = timeTillChristmasDisplay.GetComponentInChildren<UILabel>();
		}
	}

	public override void Start()
	{
		// The Christmas bar is optional and is added only when assigned; the other three are used
		// without a check, and both lists are filled before base.Start() runs at the end.
		allBars.Add(titleBar);
		allBars.Add(optionsBar);
		allBars.Add(startIconBar);
		if (christmasBar)
		{
			allBars.Add(christmasBar);
		}
		
		openOrder.Add(titleBar);
		openOrder.Add(optionsBar);
		openOrder.Add(startIconBar);
		if (christmasBar)
		{
			openOrder.Add(christmasBar);
		}

		googlePlayButton.gameObject.SetActive(true);

		shopButtonAlert.SetActive(ShopPanelScript.instance.CanIAffordToBuySomething());
		
		UpdateChristmasDisplay();

		base.Start();
	}
	
	//Update is called once per frame
	public override void Update()
	{
		UpdateButtons();
		
		base.Update();
	}
	
	//Handle the various buttons in-actives their look
	private void UpdateButtons()
	{
		// The sprites are the opposite of the flags: the "_off" sprite shows while music is on,
		// and the "_out" sprite shows while signed in.
		soundButton.normalSprite = (SaveDataScript.instance.MusicEnabled() ? "UI_button_sound_off" : "UI_button_sound");
		googlePlayButton.normalSprite = (SocialControllerScript.instance.authenticated ? "UI_button_googleplay_out" : "UI_button_googleplay_in");

		leaderboardButton.gameObject.SetActive(SocialControllerScript.instance.IsLeaderboardSupported());

		shopButtonAlert.SetActive(ShopPanelScript.instance.CanIAffordToBuySomething());

		UpdateChristmasDisplay();
	}

	private void UpdateChristmasDisplay()
	{
		if (timeTillChristmasDisplay && timeTillChristmasLabel)
		{
			System.TimeSpan timeToGo = GetTimeTillChristmas();
			// The countdown shows only if remote config allows it and fewer than 24 whole days
			// remain; 23 days 5 hours shows, 24 days 1 hour does not.
			timeTillChristmasDisplay.SetActive(DramemexConfigControllerScript.instance != null && DramemexConfigControllerScript.instance.ChristmasCountdownSupport() && timeToGo.Days < 24);
			// Minutes and seconds get a leading zero but hours and days don't: 3 days 4 h 5 min 7
			// s reads "3 days" then "4:05:07".
			timeTillChristmasLabel.text = timeToGo.Days + " days\n" + timeToGo.Hours + (timeToGo.Minutes < 10 ? ":0" : ":") + timeToGo.Minutes + (timeToGo.Seconds < 10 ? ":0" : ":") + timeToGo.Seconds;
		}
	}

	private System.TimeSpan GetTimeTillChristmas()
	{
		System.DateTime now = System.DateTime.Now;
		System.DateTime christmasDay = new System.DateTime(now.Year, 12, 25);
		// After midnight at the start of 25 December local time the target moves to next year, so
		// on Christmas morning it counts down about a year.
		if (now.CompareTo(christmasDay) > 0)
		{
			christmasDay = christmasDay.AddYears(1);
		}

		return christmasDay - now;
	}

	public void OnSoundButton()
	{
		// Taps while the panel is opening or closing are ignored.
		if (GetPanelState() != EState.Open)
		{
			return;
		}
		
		//Toggle music
		SaveDataScript.instance.SetMusicEnabled(!SaveDataScript.instance.MusicEnabled());
		if (SaveDataScript.instance.MusicEnabled())
		{
			MusicControllerScript.instance.PlayMusic(EMusic.IngameMusic);
		}
		else
		{
			MusicControllerScript.instance.StopMusic();
		}
		
		//SFX
		SaveDataScript.instance.SetSFXEnabled(SaveDataScript.instance.MusicEnabled());
		
		SFXControllerScript.instance.PlaySound(ESound.Click, 1.0f);
	}

	public void OnRatePress()
	{
		if (GetPanelState() != EState.Open)
		{
			return;
		}
		
		SFXControllerScript.instance.PlaySound(ESound.Click, 1.0f);
		
		SocialControllerScript.instance.OpenRateApp();
	}

	public void OnLeaderboardPress()
	{
		if (GetPanelState() != EState.Open)
		{
			return;
		}
		
		SFXControllerScript.instance.PlaySound(ESound.Click, 1.0f);

		SocialControllerScript.instance.OpenLeaderboards();
	}
	
	//Open shop
	public void OnOpenShopPress()
	{
		if (GetPanelState() != EState.Open)
		{
			return;
		}
		
		SFXControllerScript.instance.PlaySound(ESound.Click, 1.0f);

		GameControllerScript.instance.PushState(EGameState.Shop);
	}
	
	public void OnGooglePlayButton()
	{
		if (GetPanelState() != EState.Open)
		{
			return;
		}
		
		SFXControllerScript.instance.PlaySound(ESound.Click, 1.0f);
		
		if (SocialControllerScript.instance.authenticated)
		{
			// Signing out needs confirmation through the alert; signing in starts at once.
			AlertPanelScript.instance.Alert("Google Play", "Are you sure you want to sign out of Google Play, your progress, scores and achievements will not be saved", OnSignOutConfirm, OnSignOutCancel);
		}
		else
		{
			SocialControllerScript.instance.GooglePlaySignIn();
		}
	}
	
	private void OnSignOutConfirm()
	{
		SFXControllerScript.instance.PlaySound(ESound.Click, 1.0f);
		SocialControllerScript.instance.GooglePlaySignOut();
	}
	
	private void OnSignOutCancel()
	{
		SFXControllerScript.instance.PlaySound(ESound.Click, 1.0f);
	}
}
