// The CommonScene: game controller, sound, music, social, and the UI root with its camera and panels.
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Design resolution in UI units, portrait 1080 by 1920. The UI root, every Panel widget and
	/// the full-screen tutorial and fade sprites are sized from it, and offsets such as 440 or -880
	/// stay inside its half-extents of 540 and 960.
	/// </summary>
	private const int screenWidth = 1080;
	private const int screenHeight = 1920;

	/// <summary>
	/// Builds the controllers first, then the UI tree under one UI Root. The order matters where
	/// one builder uses another's result: the game controller exists before the title and global
	/// panels bind buttons to it, and the options button is made only after BuildOptionsPanel has
	/// returned the panel it targets.
	/// </summary>
	private static void BuildCommonScene()
	{
		GameControllerScript game = Make<GameControllerScript>("GameController");

		SFXControllerScript sfx = Make<SFXControllerScript>("SFXController");
		sfx.gameObject.AddComponent<AudioSource>();
		sfx.click = Clip("Click", 0.1f);
		sfx.collectToken = Clip("CollectToken", 0.5f);

		Make<MusicControllerScript>("MusicController").gameObject.AddComponent<AudioSource>();

		Make<SocialControllerScript>("SocialController");

		// NGUI root and the camera that draws it (the level has the game camera)
		UIRoot uiRoot = Make<UIRoot>("UI Root");
		uiRoot.manualWidth = screenWidth;
		uiRoot.manualHeight = screenHeight;
		uiRoot.gameObject.AddComponent<UIPanel>();
		uiRoot.gameObject.AddComponent<UIRootContentScalerScript>();
		// Each Build*Panel receives this transform, so all panels, the tutorial and the UI camera
		// become children of UI Root.
		Transform root = uiRoot.transform;

		Camera uiCamera = Make<Camera>("Camera", root);
		uiCamera.orthographic = true;
		uiCamera.orthographicSize = 1.0f;
		// NGUI's UICamera sends touch and mouse events to the widgets this orthographic camera
		// draws, and ControlMultiTouchScript sits on the same object.
		uiCamera.gameObject.AddComponent<UICamera>();
		uiCamera.gameObject.AddComponent<ControlMultiTouchScript>();

		// The global, title and options panels are stored on the game controller. The shop and
		// Dramemex games panels are built but not kept.
		game.globalPanelScript = BuildGlobalPanel(root, game);
		game.titlePanel = BuildTitlePanel(root, game);
		BuildShopPanel(root);
		BuildDramemexGamesPanel(root);
		game.optionsPanel = BuildOptionsPanel(root);
		// The global panel's options button, once the options panel stands
		Button("OptionsButton", game.globalPanelScript.transform, 440, -880, "UI_button_options", game.optionsPanel, "Open");
		// The game controller holds the full-screen tutorial sprite directly, not through a panel
		// script.
		game.tutorial = Sprite2D("Tutorial", root, 0, 0, screenWidth, screenHeight);
		BuildAlertPanel(root);
		BuildDramemexAdPanel(root);
		BuildFadePanel(root);
	}

	/// <summary>
	/// Lays out the strip that stays on screen: a token counter on the left and a Dramemex button
	/// on the right, both at y 880, 80 below the top edge.
	/// </summary>
	private static GlobalPanelScript BuildGlobalPanel(Transform root, GameControllerScript game)
	{
		GlobalPanelScript panel = Panel<GlobalPanelScript>("GlobalPanel", root);

		ValueAndChangeDisplayScript tokens = Make<ValueAndChangeDisplayScript>("TokenDisplay", panel.transform);
		tokens.transform.localPosition = new Vector3(-380, 880, 0);
		// The value label hangs under the token sprite, 100 units to its right, so moving or
		// hiding the sprite carries the number with it.
		tokens.valueObject = Sprite2D("Token", tokens.transform, 0, 0, 80, 80).gameObject;
		tokens.valueLabel = Label("Value", tokens.valueObject.transform, 100, 0, "0");
		// A fading bar 100 below the counter holds the change amount and its info text, at +20 and
		// -30 inside its 100-unit height.
		tokens.changeObject = Bar("Change", tokens.transform, UIBarSliderScript.ESide.Fade, 0, -100, 300, 100);
		tokens.changeLabel = Label("Amount", tokens.changeObject.transform, 0, 20, "");
		tokens.changeInfoLabel = Label("Info", tokens.changeObject.transform, 0, -30, "");
		panel.tokenDisplay = tokens;

		// The params argument EGameState.DramemexGames becomes the EventDelegate's parameter, so a
		// click calls game.PushState with that state.
		panel.dramemexButton = Button("DramemexButton", panel.transform, 440, 880, "UI_button_dramemex", game, "PushState", EGameState.DramemexGames);
		Size(panel.dramemexButton.gameObject.AddComponent<UI2DSprite>(), 120, 120);
		return panel;
	}

	private static TitlescreenPanelScript BuildTitlePanel(Transform root, GameControllerScript game)
	{
		TitlescreenPanelScript panel = Panel<TitlescreenPanelScript>("TitlePanel", root);
		panel.openStaggerTime = 0.1f;
		Transform t = panel.transform;

		// With NGUI's default centre pivot, the 500-high title bar spans y 310 to 810, and the 800
		// by 400 logo sits at its centre.
		panel.titleBar = Bar("TitleBar", t, UIBarSliderScript.ESide.Top, 0, 560, screenWidth, 500);
		panel.titleLogo = Sprite2D("Logo", panel.titleBar.transform, 0, 0, 800, 400);

		panel.optionsBar = Bar("OptionsBar", t, UIBarSliderScript.ESide.Bottom, 0, -700, screenWidth, 200);
		// The four buttons are placed 240 apart, at -360, -120, 120 and 360, symmetric about the
		// bar's centre.
		AutoLayoutScript layout = Make<AutoLayoutScript>("Buttons", panel.optionsBar.transform);
		layout.spaceMultiplier = 40;
		Transform buttons = layout.transform;
		panel.soundButton = Button("SoundButton", buttons, -360, 0, "UI_button_sound_off", panel, "OnSoundButton");
		panel.googlePlayButton = Button("GooglePlayButton", buttons, -120, 0, "UI_button_googleplay_in", panel, "OnGooglePlayButton");
		panel.rateButton = Button("RateButton", buttons, 120, 0, "UI_button_rate", panel, "OnRatePress");
		panel.leaderboardButton = Button("LeaderboardButton", buttons, 360, 0, "UI_button_leaderboard", panel, "OnLeaderboardPress");

		panel.startIconBar = Bar("StartIconBar", t, UIBarSliderScript.ESide.Left, 0, -150, screenWidth, 400);
		// The start button is not stored. It calls game.SetState with Ingame, while the global
		// panel's Dramemex button uses PushState.
		Button("StartButton", panel.startIconBar.transform, -150, 0, "UI_button_play", game, "SetState", EGameState.Ingame);
		UIButton shop = Button("ShopButton", panel.startIconBar.transform, 250, 0, "UI_button_shop", panel, "OnOpenShopPress");
		// The panel keeps the UI2DSprite added to the shop button, not the UIButton itself. The
		// "!" alert label sits at the button's top-right, (60, 60).
		panel.shopButton = shop.gameObject.AddComponent<UI2DSprite>();
		panel.shopButtonAlert = Label("Alert", shop.transform, 60, 60, "!").gameObject;

		// A 360 by 200 bar at x 320 that enters from the right. Its countdown label is not stored
		// and is reachable only as the display's child.
		panel.christmasBar = Bar("ChristmasBar", t, UIBarSliderScript.ESide.Right, 320, 200, 360, 200);
		panel.timeTillChristmasDisplay = Sprite2D("ChristmasDisplay", panel.christmasBar.transform, 0, 0, 360, 200).gameObject;
		Label("Countdown", panel.timeTillChristmasDisplay.transform, 0, 0, "");
		return panel;
	}

	private static void BuildShopPanel(Transform root)
	{
		ShopPanelScript panel = Panel<ShopPanelScript>("ShopPanel", root);
		panel.openStaggerTime = 0.1f;
		// Both offsets exceed the item prefab's 220 by 260 size made below: 247 across and 300
		// down.
		panel.itemOffsetX = 247;
		panel.itemOffsetY = -300;

		// With centred widgets the main bar spans y -450 to 850 and the options bar -850 to -550,
		// so the two do not overlap.
		panel.mainBar = Bar("MainBar", panel.transform, UIBarSliderScript.ESide.Top, 0, 200, screenWidth, 1300);
		panel.scrollView = ScrollView(panel.mainBar.transform);

		panel.optionsBar = Bar("OptionsBar", panel.transform, UIBarSliderScript.ESide.Bottom, 0, -700, screenWidth, 300);
		Transform t = panel.optionsBar.transform;
		Button("ExitButton", t, -400, 0, "UI_button_back", panel, "OnExitShopPress");
		panel.restoreButton = Button("RestoreButton", t, -240, 0, "UI_button_restore", panel, "OnRestoreIAPPress").gameObject;
		panel.noAdsButton = Button("NoAdsButton", t, -80, 0, "UI_button_noads", panel, "OnNoAds").gameObject;
		// AdControllerScript.instance is read once, when this panel is built, and bound as the
		// target of DisplayVideoAd.
		Button("FreeTokensButton", t, 80, 0, "UI_button_freetokens", AdControllerScript.instance, "DisplayVideoAd");
		Button("FacebookButton", t, 240, 0, "UI_button_facebook", panel, "OnFacebookPress");
		Button("TwitterButton", t, 400, 0, "UI_button_twitter", panel, "OnTwitterPress");

		// The item prefab: image, name, price under the lock, and "selected" when selected
		ShopItemScript item = Make<ShopItemScript>("ShopItem", PrefabHolder("ShopItemPrefab"));
		// The UIWidget fixes the item's 220 by 260 size, and UIDragScrollView lets a drag that
		// starts on an item move its scroll view.
		Size(item.gameObject.AddComponent<UIWidget>(), 220, 260);
		item.gameObject.AddComponent<UIDragScrollView>();
		item.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(item, "OnItemSelected"));
		item.itemSprite = Sprite2D("Image", item.transform, 0, 20, 200, 200);
		item.itemNameLabel = Label("Name", item.transform, 0, -110, "");
		// The lock sprite shares the image's position and 200 by 200 size, so it covers the image.
		// The price label is its child and hides with it.
		item.lockedRoot = Sprite2D("Locked", item.transform, 0, 20, 200, 200).gameObject;
		item.itemPriceLabel = Label("Price", item.lockedRoot.transform, 0, -60, "");
		item.selectedItem = Label("Selected", item.transform, 80, 100, "selected").gameObject;
		panel.shopItemPrefab = item;
	}

	private static void BuildDramemexGamesPanel(Transform root)
	{
		DramemexGamesPanelScript panel = Panel<DramemexGamesPanelScript>("DramemexGamesPanel", root);
		panel.openStaggerTime = 0.1f;
		panel.itemOffsetY = -260;

		panel.mainBar = Bar("MainBar", panel.transform, UIBarSliderScript.ESide.Top, 0, 200, screenWidth, 1300);
		panel.scrollView = ScrollView(panel.mainBar.transform);

		panel.optionsBar = Bar("OptionsBar", panel.transform, UIBarSliderScript.ESide.Bottom, 0, -700, screenWidth, 300);
		Transform t = panel.optionsBar.transform;
		Button("ExitButton", t, -300, 0, "UI_button_back", panel, "OnExitShopPress");
		Button("RestoreButton", t, -100, 0, "UI_button_restore", panel, "OnRestoreIAPPress");
		Button("FacebookButton", t, 100, 0, "UI_button_facebook", panel, "OnFacebookPress");
		Button("TwitterButton", t, 300, 0, "UI_button_twitter", panel, "OnTwitterPress");

		// The item prefab: the game's banner and its text
		GameItemScript item = Make<GameItemScript>("GameItem", PrefabHolder("GameItemPrefab"));
		Size(item.gameObject.AddComponent<UIWidget>(), 1000, 240);
		item.gameObject.AddComponent<UIDragScrollView>();
		item.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(item, "OnItemSelected"));
		// The 1000 by 200 banner is centred in the 1000 by 240 item. The info label at -100 sits
		// 20 inside the item's lower edge at -120.
		item.bannerTexture = Size(Make<UITexture>("Banner", item.transform), 1000, 200);
		item.infoLabel = Label("Info", item.transform, 0, -100, "");
		panel.gameItemPrefab = item;
	}

	private static OptionsPanelScript BuildOptionsPanel(Transform root)
	{
		OptionsPanelScript panel = Panel<OptionsPanelScript>("OptionsPanel", root);
		panel.facebookLink = "https://www.facebook.com/examplestudio";

		// Opens at once (its open order is empty), so its buttons sit on the panel and the bar only slides off
		panel.optionsBar = Bar("OptionsBar", panel.transform, UIBarSliderScript.ESide.Left, 0, 0, 800, 1400);
		Transform t = panel.transform;
		// Buttons stand in a column 160 apart, from y 560 down to -560, within the bar's ±700
		// extent. Paired buttons sit at x ±150.
		Button("BackButton", t, 0, 560, "UI_button_back", panel, "OnOptionsButton");
		Button("RestartButton", t, 0, 400, "UI_button_restart", panel, "OnRestart");
		panel.musicButton = Button("MusicButton", t, -150, 240, "UI_button_music", panel, "OnMusicButton");
		panel.sfxButton = Button("SFXButton", t, 150, 240, "UI_button_sound", panel, "OnSFXButton");
		panel.googlePlayButton = Button("GooglePlayButton", t, 0, 80, "UI_button_signin", panel, "OnGooglePlayButton");
		Button("MoreGamesButton", t, 0, -80, "UI_button_moregames", panel, "OnMoreGames");
		Button("FacebookButton", t, -150, -240, "UI_button_facebook", panel, "OnFacebookButton");
		Button("TwitterButton", t, 150, -240, "UI_button_twitter", panel, "OnTwitterButton");
		Button("DeleteButton", t, 0, -400, "UI_button_delete", panel, "OnDeletePress");

		// Debug toggles
		Button("WipeSaveButton", t, -250, -560, "UI_button_debug", panel, "OnWipeSave");
		Button("AllLevelsCompleteButton", t, 0, -560, "UI_button_debug", panel, "OnAllLevelsComplete");
		Button("UnlockWorldsButton", t, 250, -560, "UI_button_debug", panel, "OnUnlockWorlds");
		return panel;
	}

	private static void BuildAlertPanel(Transform root)
	{
		// The alert box is a UIPanel with AlertPanelScript added, and unlike Panel it gets no
		// screen-sized UIWidget. Tick on the right and cross on the left both call back into the
		// alert script.
		AlertPanelScript alert = Make<UIPanel>("AlertPanel", root).gameObject.AddComponent<AlertPanelScript>();
		alert.fadeSpeed = 4.0f;
		Sprite2D("Background", alert.transform, 0, 0, 900, 700);
		alert.title = Label("Title", alert.transform, 0, 250, "");
		alert.description = Label("Description", alert.transform, 0, 50, "");
		alert.tickButton = Button("TickButton", alert.transform, 200, -220, "UI_button_tick", alert, "OnTick").gameObject;
		alert.crossButton = Button("CrossButton", alert.transform, -200, -220, "UI_button_cross", alert, "OnCross").gameObject;
	}

	private static void BuildDramemexAdPanel(Transform root)
	{
		// The 1000 by 1500 image spans y -750 to 750. The startup text at 820 therefore sits above
		// it, and the two buttons at -820 sit below it.
		DramemexAdPanelScript ad = Make<UIPanel>("DramemexAdPanel", root).gameObject.AddComponent<DramemexAdPanelScript>();
		ad.adTexture = Size(Make<UITexture>("AdImage", ad.transform), 1000, 1500);
		ad.startupText = Label("StartupText", ad.transform, 0, 820, "");
		Button("ViewButton", ad.transform, 200, -820, "UI_button_view", ad, "PressedViewAd");
		Button("CancelButton", ad.transform, -200, -820, "UI_button_cross", ad, "PressedCancel");
	}

	private static void BuildFadePanel(Transform root)
	{
		FadePanelScript fade = Make<UIPanel>("FadePanel", root).gameObject.AddComponent<FadePanelScript>();
		fade.colour = new Color(0.0f, 0.0f, 0.0f, 1.0f);
		fade.fadeSpeed = 1.0f;
		fade.fadeImage = Sprite2D("FadeImage", fade.transform, 0, 0, screenWidth, screenHeight);
	}

	// A screen-sized panel object; its widget is what the bars slide by
	private static T Panel<T>(string name, Transform root) where T : Component
	{
		T panel = Make<T>(name, root);
		Size(panel.gameObject.AddComponent<UIWidget>(), screenWidth, screenHeight);
		return panel;
	}

	// A bar that slides on from its side (or fades) when its panel opens
	private static UIBarSliderScript Bar(string name, Transform parent, UIBarSliderScript.ESide side, float x, float y, int width, int height)
	{
		// Width and height are integers because they set UIWidget sizes; x and y are the bar's
		// local position in its parent.
		UIBarSliderScript bar = Make<UIBarSliderScript>(name, parent);
		bar.side = side;
		bar.transform.localPosition = new Vector3(x, y, 0);
		Size(bar.gameObject.AddComponent<UIWidget>(), width, height);
		return bar;
	}

	// A button whose onClick calls method on target with the arguments given
	private static UIButton Button(string name, Transform parent, float x, float y, string sprite, MonoBehaviour target, string method, params object[] args)
	{
		// Only the sprite name is set; no widget or collider is added here. Game.Press finds
		// buttons by the target's type name, the method name and the ToString form of these
		// arguments.
		UIButton button = Make<UIButton>(name, parent);
		button.transform.localPosition = new Vector3(x, y, 0);
		button.normalSprite = sprite;
		button.onClick.Add(new EventDelegate(target, method, args));
		return button;
	}

	private static UILabel Label(string name, Transform parent, float x, float y, string text)
	{
		UILabel label = Make<UILabel>(name, parent);
		label.transform.localPosition = new Vector3(x, y, 0);
		label.text = text;
		return label;
	}

	private static UI2DSprite Sprite2D(string name, Transform parent, float x, float y, int width, int height)
	{
		UI2DSprite sprite = Size(Make<UI2DSprite>(name, parent), width, height);
		sprite.transform.localPosition = new Vector3(x, y, 0);
		sprite.sprite2D = Blank(name);
		return sprite;
	}

	// A clipped panel the items scroll in
	private static UIScrollView ScrollView(Transform parent)
	{
		return Make<UIPanel>("ScrollView", parent).gameObject.AddComponent<UIScrollView>();
	}

	/// <summary>
	/// Generic so the caller keeps the widget's own type, which lets
	/// Size(Make&lt;UITexture&gt;(...), w, h) be stored as a UITexture.
	/// </summary>
	private static T Size<T>(T widget, int width, int height) where T : UIWidget
	{
		widget.width = width;
		widget.height = height;
		return widget;
	}
}
