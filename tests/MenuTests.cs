/*
 * Drives the menus by pressing named buttons and waiting a number of steps, then checks what the
 * screen shows, what the save data holds and which addresses were opened. Each test begins with
 * StartOnTitle, which starts on Play's fresh data folder and waits for the title to settle.
 * OpenShop adds the shop press and the wait for the shop to open. The static properties look up
 * the shared singletons again on every use, so they follow a restart inside one test. Game.Show
 * returns the screen as text, with sprite names in angle brackets and label texts in square
 * brackets, and the tests match pieces of it.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The title, shop, options, alert and fade panels, the UI components and the save data
public class MenuTests : Play
{
	private static TitlescreenPanelScript Title { get { return Controller.titlePanel; } }
	private static SaveDataScript Save { get { return SaveDataScript.instance; } }
	private static GameControllerScript Controller { get { return GameControllerScript.instance; } }
	/// <summary>
	/// The most recently opened address. Last throws on an empty sequence, so use this only after
	/// some press has opened an address.
	/// </summary>
	private static string LastURL { get { return EngineHost.openedURLs.Last(); } }

	private void StartOnTitle()
	{
		Start();
		// The wait gives the title bars time to finish sliding in. The panel test below needs more
		// than 30 steps for that, and a press on a button not yet on screen does nothing.
		Game.Wait(120);
	}

	private static void OpenShop()
	{
		Game.Press("TitlescreenPanelScript.OnOpenShopPress");
		// Shop items can only be pressed once the shop panel is open, which is why this wait
		// follows the press.
		Game.Wait(60);
	}

	[Fact]
	public void TitleButtonsToggleSoundRateSignInAndOutAndOpenTheShop()
	{
		StartOnTitle();
		AudioSource music = MusicControllerScript.instance.GetComponent<AudioSource>();

		// The title's single sound button switches music and sound effects together. Its sprite
		// shows what the next press will do: with sound off it shows UI_button_sound, and with
		// sound on it shows UI_button_sound_off.
		Game.Press("TitlescreenPanelScript.OnSoundButton");
		Assert.False(music.isPlaying);
		Assert.False(Save.SFXEnabled());
		Assert.Contains("<UI_button_sound>", Game.Show());
		Game.Press("TitlescreenPanelScript.OnSoundButton");
		Assert.True(music.isPlaying);
		Assert.True(Save.SFXEnabled());
		Assert.Contains("<UI_button_sound_off>", Game.Show());

		// Rate opens the store page through a market-scheme address. The address is read back from
		// EngineHost.openedURLs.
		Game.Press("TitlescreenPanelScript.OnRatePress");
		Assert.Equal("market://details?id=com.examplestudio.cubes", LastURL);

		// Signed out, there is no leaderboard button. The first press signs in and rearranges the
		// bar into sign-out, rate and leaderboard, in that order.
		Assert.DoesNotContain("<UI_button_leaderboard>", Game.Show());
		Game.Press("TitlescreenPanelScript.OnGooglePlayButton");
		Assert.Contains("<UI_button_googleplay_out> <UI_button_rate> <UI_button_leaderboard>", Game.Show());
		// When already signed in, a second press asks for confirmation in an alert. Only the tick
		// signs out and removes the leaderboard button again.
		Game.Press("TitlescreenPanelScript.OnGooglePlayButton");
		Game.Wait(30);
		Assert.Contains("panel AlertPanelScript (On) [Google Play]", Game.Show());
		Game.Press("AlertPanelScript.OnTick");
		Assert.False(SocialControllerScript.instance.authenticated);
		Assert.DoesNotContain("<UI_button_leaderboard>", Game.Show());

		// Opening the shop moves the controller into its Shop state as well as opening the shop
		// panel.
		OpenShop();
		Assert.Contains("state: Shop", Game.Show());
		Assert.Contains("panel ShopPanelScript (Open)", Game.Show());
	}

	[Fact]
	public void TheShopListsTheConfigsItemsAndSwapsTokensForALockedOneAfterTheTick()
	{
		StartOnTitle();
		// 150 tokens is enough for the 100-token Fruit, so the press below leads to the
		// confirmation alert rather than doing nothing.
		Save.SetTokens(150);
		OpenShop();
		// Items appear in config order, each followed by its price. The active item shows
		// "selected" instead of a price.
		Assert.Contains("[Classic] [selected] [Fruit] [100] [Animals] [150] [Flowers] [200] [Dice] [250] [Text] [300]", Game.Show());
		// The index checks depend on Live returning the items in their laid-out order. There are
		// two columns at x ±247, and rows drop by 300. Index i sits in column i % 2 and row i / 2,
		// so index 2 is at (-247, -300) and index 5 is at (247, -600).
		ShopItemScript[] items = Game.Live(typeof(ShopItemScript)).Cast<ShopItemScript>().ToArray();
		Assert.Equal(new Vector3(-247, -300, 0), items[2].transform.localPosition);
		Assert.Equal(new Vector3(247, -600, 0), items[5].transform.localPosition);
		// Each item takes its sprite from the config images at its own index.
		Assert.Equal(ConfigCommonScript.instance.images[5], items[5].itemSprite.sprite2D);

		// Item #1 is the second item, Fruit. Its save key is shopitem2 because the keys count from
		// one.
		Game.Press("ShopItemScript#1.OnItemSelected");
		Game.Wait(30);
		Assert.Contains("[Fruit] [Do you want to swap 100 tokens for this item?]", Game.Show());
		// The tick spends the price, leaving 150 - 100 = 50. It records the purchase, makes the
		// item active, logs ShopBuy and closes the shop back to the title.
		string log = Printed(() => Game.Press("AlertPanelScript.OnTick"));

		Assert.Contains("ShopBuy {Item=shopitem2}", log);
		Assert.Equal(50, Save.GetTokens());
		Assert.True(Save.GetShopPurchaseItem("shopitem2"));
		Assert.Equal("shopitem2", Save.GetActiveItem());
		Assert.Equal(EGameState.Title, Controller.state);
	}

	[Fact]
	public void ItemsTooDearDoNothingUnlockedOnesAreChosenAtOnceAndTheShopAlertShowsWhileOneIsAffordable()
	{
		StartOnTitle();
		// 99 is one short of the cheapest price, 100, so the title's [!] marker stays hidden. One
		// step lets the marker refresh after the token change.
		Save.SetTokens(99);
		Game.Wait(1);
		Assert.DoesNotContain("[!]", Game.Show());
		OpenShop();
		// A press on an item that costs too much opens no alert and spends nothing.
		Game.Press("ShopItemScript#1.OnItemSelected");
		Game.Wait(30);
		Assert.Equal(AlertPanelScript.EState.Off, AlertPanelScript.instance.state);
		Assert.Equal(99, Save.GetTokens());

		Game.Press("ShopPanelScript.OnExitShopPress");
		Game.Wait(60);
		Assert.Equal(EGameState.Title, Controller.state);
		// At exactly 100 the marker appears, so a balance equal to the price counts as affordable.
		Save.SetTokens(100);
		Game.Wait(1);
		Assert.Contains("[!]", Game.Show());

		// The item at index 3 has key shopitem4 and is marked as owned. Pressing it skips the
		// alert, makes it active and leaves the shop at once, with no wait.
		Save.SetShopPurchaseItem("shopitem4", true);
		OpenShop();
		Game.Press("ShopItemScript#3.OnItemSelected");
		Assert.Equal(EGameState.Title, Controller.state);
		Assert.Equal("shopitem4", Save.GetActiveItem());
	}

	[Fact]
	public void OptionsGoBackLinkOutAndDeleteProgressAfterTheTick()
	{
		StartOnTitle();
		// Sound is switched off first, so the options panel later opens with both its toggles off.
		Game.Press("TitlescreenPanelScript.OnSoundButton");
		Save.SetTokens(40);
		// The options are opened from inside a game. The tap clears the tutorial, as in StartGame.
		Game.Press("GameControllerScript.SetState", "Ingame");
		Game.Wait(30);
		Game.Tap();
		Game.Press("OptionsPanelScript.Open");
		Game.Wait(30);
		Assert.Contains("<UI_button_music_off> <UI_button_sound_off>", Game.Show());
		// On the open panel the options button acts as back: it closes the panel and the game is
		// no longer paused.
		Game.Press("OptionsPanelScript.OnOptionsButton");
		Game.Wait(30);
		Assert.Equal(PanelScript.EState.Closed, Controller.optionsPanel.GetPanelState());
		Assert.False(Controller.IsPaused());

		Game.Press("OptionsPanelScript.Open");
		Game.Wait(30);
		AudioSource music = MusicControllerScript.instance.GetComponent<AudioSource>();
		// In the options, music and sound effects toggle separately. Their sprites show the
		// current state, the opposite convention from the title's button: both on reads music and
		// sound, and music off reads music_off.
		Game.Press("OptionsPanelScript.OnMusicButton");
		Assert.True(music.isPlaying);
		Game.Press("OptionsPanelScript.OnSFXButton");
		Assert.Contains("<UI_button_music> <UI_button_sound>", Game.Show());
		Game.Press("OptionsPanelScript.OnMusicButton");
		Assert.False(music.isPlaying);
		Assert.Contains("<UI_button_music_off> <UI_button_sound>", Game.Show());
		// Here the same button signs in and then signs straight out, with no confirming alert as
		// on the title.
		Game.Press("OptionsPanelScript.OnGooglePlayButton");
		Assert.Contains("<UI_button_signout>", Game.Show());
		Game.Press("OptionsPanelScript.OnGooglePlayButton");
		Assert.False(SocialControllerScript.instance.authenticated);
		Game.Press("OptionsPanelScript.OnFacebookButton");
		Assert.Equal("https://www.facebook.com/examplestudio", LastURL);
		Game.Press("OptionsPanelScript.OnMoreGames");
		Assert.Equal("market://search?q=pub:Example Studio Ltd", LastURL);
		// Twitter first opens the app address. Since nothing pauses the game, the website address
		// follows within 60 steps.
		Game.Press("OptionsPanelScript.OnTwitterButton");
		Assert.Equal("twitter:///user?screen_name=dramemex", LastURL);
		Game.Wait(60);
		Assert.Equal("https://www.twitter.com/dramemex", LastURL);

		// The delete waits for the tick. It then resets the tokens to 0, turns the music setting
		// back on even though it was off, and returns the game to the title.
		Game.Press("OptionsPanelScript.OnDeletePress");
		Game.Wait(30);
		Assert.Contains("[Delete Progress] [Are you sure you want to delete your progress?]", Game.Show());
		Game.Press("AlertPanelScript.OnTick");
		Game.Wait(60);
		Assert.Equal(0, Save.GetTokens());
		Assert.True(Save.MusicEnabled());
		Assert.Equal(EGameState.Title, Controller.state);
	}

	// Opened on the title, back and restart close the options and leave the title open, no game started
	[Fact]
	public void OptionsOpenedOnTheTitleCloseOnBackAndOnRestart()
	{
		StartOnTitle();
		foreach (string button in new[] { "OptionsPanelScript.OnOptionsButton", "OptionsPanelScript.OnRestart" })
		{
			Game.Press("OptionsPanelScript.Open");
			Game.Wait(30);
			Game.Press(button);
			// The wait covers the options panel closing and the title reopening before the two
			// panel states are read.
			Game.Wait(60);
			Assert.Equal(EGameState.Title, Controller.state);
			Assert.Equal(PanelScript.EState.Closed, Controller.optionsPanel.GetPanelState());
			Assert.Equal(PanelScript.EState.Open, Title.GetPanelState());
		}
	}

	// A tap reaches only a button on screen: not a hidden one, one on a closed panel, or a method that no button names
	[Fact]
	public void OnlyAButtonOnScreenIsPressed()
	{
		StartOnTitle();
		// Press returns false and does nothing when no button on screen names the method. Before
		// sign-in the leaderboard button is hidden, so the same press succeeds only after the
		// sign-in below.
		Assert.False(Game.Press("TitlescreenPanelScript.OnLeaderboardPress"));
		Assert.False(Game.Press("OptionsPanelScript.OnDeletePress"));
		Assert.False(Game.Press("SaveDataScript.SetIAPPurchaseItem", "NoAds", "true"));

		Game.Press("TitlescreenPanelScript.OnGooglePlayButton");
		Assert.Contains("[gpg] showing leaderboard", Printed(() => Game.Press("TitlescreenPanelScript.OnLeaderboardPress")));
	}

	[Fact]
	public void AlertAndFadeFadeInRealTimeAndTheAlertsButtonsActOnlyWhenFullyOnAndShowOnlyWithACallback()
	{
		StartOnTitle();
		// With the time scale at 0, scaled time stands still. Any progress from here on shows that
		// the alert and the fade run on unscaled time.
		Controller.SetTimeScale(0f);
		AlertPanelScript alert = AlertPanelScript.instance;
		int ticks = 0;
		// The alert fades in linearly. After 6 steps its alpha is 0.4, so a full fade takes about
		// 15 steps. A tick pressed mid-fade runs no callback.
		alert.Alert("Sure?", "Really?", () => ticks++, () => { });
		Game.Wait(6);
		Assert.Equal(0.4f, alert.GetComponent<UIPanel>().alpha, 2);
		Game.Press("AlertPanelScript.OnTick");
		Assert.Equal(0, ticks);
		Game.Wait(10);
		Assert.Equal(AlertPanelScript.EState.On, alert.state);
		// Only once the alert is On does the tick run its callback. The alert then fades out and
		// deactivates within 15 steps.
		Game.Press("AlertPanelScript.OnTick");
		Assert.Equal(1, ticks);
		Game.Wait(15);
		Assert.False(alert.gameObject.activeSelf);

		// A button without a callback is hidden
		bool crossed = false;
		// A null tick callback hides the tick button, while the cross button still runs its own
		// callback.
		alert.Alert("Oops", "It failed", null, () => crossed = true);
		Game.Wait(15);
		Assert.Contains("[Oops] [It failed] <UI_button_cross>", Game.Show());
		Assert.DoesNotContain("<UI_button_tick>", Game.Show());
		Game.Press("AlertPanelScript.OnCross");
		Assert.True(crossed);

		FadePanelScript fade = FadePanelScript.instance;
		// The state change takes effect on the next step, hence the separate one-step wait. 29
		// more steps reach half alpha, so a full fade takes about 60 steps, and 31 more steps are
		// enough to reach On.
		fade.SetState(FadePanelScript.EState.FadeOn);
		Game.Wait(1);
		Game.Wait(29);
		Assert.Equal(0.5f, fade.GetComponent<UIPanel>().alpha, 2);
		Game.Wait(31);
		Assert.Equal(FadePanelScript.EState.On, fade.state);
		fade.SetState(FadePanelScript.EState.FadeOff);
		Game.Wait(1);
		Game.Wait(60);
		Assert.False(fade.gameObject.activeSelf);
	}

	[Fact]
	public void APanelSlidesItsBarsOnInTurnIsOpenOnceAllAreOnAndClosesOffscreen()
	{
		StartOnTitle();
		OpenShop();
		// The bars start one after another. Right after the press only the title bar moves, the
		// options bar starts about 7 steps later, and the start icon bar is still waiting at that
		// point.
		Game.Press("ShopPanelScript.OnExitShopPress");
		Assert.Equal(UIBarSliderScript.EState.MovingOnscreen, Title.titleBar.GetState());
		Assert.Equal(UIBarSliderScript.EState.Offscreen, Title.optionsBar.GetState());
		Game.Wait(7);
		Assert.Equal(UIBarSliderScript.EState.MovingOnscreen, Title.optionsBar.GetState());
		Assert.Equal(UIBarSliderScript.EState.Offscreen, Title.startIconBar.GetState());
		Game.Wait(20);
		Assert.Equal(UIBarSliderScript.EState.Onscreen, Title.titleBar.GetState());
		// At 27 steps the title bar is on but the panel is still Opening. The panel counts as Open
		// only once every bar has arrived, which has happened by 37 steps.
		Assert.Equal(PanelScript.EState.Opening, Title.GetPanelState());
		Game.Wait(10);
		Assert.Equal(PanelScript.EState.Open, Title.GetPanelState());

		// Closing starts every bar moving at once, so the Christmas bar is already moving on the
		// press. About 20 steps later the panel is Closed and deactivated.
		Game.Press("TitlescreenPanelScript.OnOpenShopPress");
		Assert.Equal(PanelScript.EState.Closing, Title.GetPanelState());
		Assert.Equal(UIBarSliderScript.EState.MovingOffscreen, Title.christmasBar.GetState());
		Game.Wait(20);
		Assert.Equal(PanelScript.EState.Closed, Title.GetPanelState());
		Assert.False(Title.gameObject.activeSelf);
	}

	[Fact]
	public void BarsSlideOffByTheirParentsSizeTowardsTheirSideAndFollowAResize()
	{
		StartOnTitle();
		OpenShop();
		// Offscreen bars shift by the parent's size toward their own side: vertical bars by the
		// 1920 height, horizontal bars by the 1080 width. The title bar rests at y 560 and goes
		// up, the options bar at y -700 goes down, the start icon bar at x 0 goes left, and the
		// Christmas bar at x 320 goes right.
		Assert.Equal(new Vector3(0, 560 + 1920, 0), Title.titleBar.transform.localPosition);
		Assert.Equal(new Vector3(0, -700 - 1920, 0), Title.optionsBar.transform.localPosition);
		Assert.Equal(new Vector3(-1080, -150, 0), Title.startIconBar.transform.localPosition);
		Assert.Equal(new Vector3(320 + 1080, 200, 0), Title.christmasBar.transform.localPosition);

		// After the width grows to 1440 and the panel opens and closes again, the offscreen offset
		// follows the new width: 320 + 1440.
		Title.GetComponent<UIWidget>().width = 1440;
		Game.Press("ShopPanelScript.OnExitShopPress");
		Game.Wait(60);
		Game.Press("TitlescreenPanelScript.OnOpenShopPress");
		Game.Wait(30);
		Assert.Equal(new Vector3(320 + 1440, 200, 0), Title.christmasBar.transform.localPosition);
	}

	[Fact]
	public void TheTokenChangeFadesOnWithTheDifferenceAndOffAfterASecond()
	{
		StartOnTitle();
		ValueAndChangeDisplayScript tokens = Controller.globalPanelScript.tokenDisplay;
		UIWidget change = tokens.changeObject.GetComponent<UIWidget>();
		Assert.Equal(0f, change.alpha);

		// The display first shows 30. Updating it to 26 shows the difference from the shown value,
		// 26 - 30 = -4, with the given caption.
		Save.SetTokens(30);
		Game.Wait(1);
		Save.SetTokens(26);
		tokens.UpdateValue(26, "Spent");
		// Five steps in, the change is partly faded on. By 45 steps it is fully on, and by 95 it
		// has faded off and its caption has left the screen.
		Game.Wait(5);
		Assert.InRange(change.alpha, 0.1f, 0.9f);
		Assert.Contains("[26] [-4] [Spent]", Game.Show());
		Game.Wait(40);
		Assert.Equal(1f, change.alpha);
		Game.Wait(50);
		Assert.Equal(0f, change.alpha);
		Assert.DoesNotContain("[Spent]", Game.Show());

		Save.SetTokens(36);
		// Passing true shows the change at full alpha with no fade. 36 - 26 gives the +10 label.
		tokens.UpdateValue(36, "Bonus", true);
		Assert.Equal(1f, change.alpha);
		Assert.Equal("+10", tokens.changeLabel.text);
	}

	[Fact]
	public void TheTitleButtonsCloseUpMultiTouchIsOnlyInPlayAndTheRootTakesTheScreensShape()
	{
		StartOnTitle();
		// Three title buttons sit 280 apart around the centre. When the leaderboard button joins
		// after sign-in, the four are respaced 240 apart: -360, -120, 120, 360.
		Assert.Equal(new[] { -280f, 0f, 280f }, new[] { Title.soundButton, Title.googlePlayButton, Title.rateButton }.Select(b => b.transform.localPosition.x));
		UICamera uiCamera = UnityEngine.Object.FindObjectsOfType<UICamera>()[0];
		// Multi-touch stays off in the menus. It is on in play, after the tutorial tap below.
		Assert.False(uiCamera.allowMultiTouch);
		UIRoot root = UnityEngine.Object.FindObjectsOfType<UIRoot>()[0];
		Assert.Equal(1080, root.manualWidth);

		Game.Press("TitlescreenPanelScript.OnGooglePlayButton");
		Assert.Equal(new[] { -360f, -120f, 120f, 360f }, new[] { Title.soundButton, Title.googlePlayButton, Title.rateButton, Title.leaderboardButton }.Select(b => b.transform.localPosition.x));
		SocialControllerScript.instance.GooglePlaySignOut();

		Game.Press("GameControllerScript.SetState", "Ingame");
		Game.Wait(30);
		Game.Tap();
		Assert.True(uiCamera.allowMultiTouch);
	}

	[Fact]
	public void TheChristmasCountdownShowsDaysAndAClockWhileEnabledAndUnder24DaysAway()
	{
		StartOnTitle();
		DateTime now = DateTime.Now;
		DateTime christmas = new DateTime(now.Year, 12, 25);
		// Days left to the coming Christmas, rolled over to next year once this year's has passed.
		// For example, 30 days and some hours reads "30 days" above an h:mm:ss clock.
		int days = ((now > christmas ? christmas.AddYears(1) : christmas) - now).Days;
		Assert.Matches("^" + days + @" days\n\d+:\d\d:\d\d$", Title.timeTillChristmasDisplay.GetComponentInChildren<UILabel>().text);
		// The countdown is active only while fewer than 24 days remain.
		Assert.Equal(days < 24, Title.timeTillChristmasDisplay.activeSelf);

		// Turning the setting off hides the countdown within one step, whatever the number of
		// days.
		ConfigCommonScript.instance.supportChristmasCountdown = false;
		Game.Wait(1);
		Assert.False(Title.timeTillChristmasDisplay.activeSelf);

		// The downloaded config overrides ConfigCommonScript's setting
		File.WriteAllText(Path.Combine(data, "cache", "android-appconfig.json"), "{\"products\": {\"cubes\": {\"supportchristmascountdown\": false}}}");
		// The restart reads the cached config. The display stays hidden even though
		// ConfigCommonScript's field reads true afterwards.
		StartOnTitle();
		Assert.True(ConfigCommonScript.instance.supportChristmasCountdown);
		Assert.False(Title.timeTillChristmasDisplay.activeSelf);
	}

	[Fact]
	public void SaveDataSurvivesARestartWithTheSameDataFolder()
	{
		StartOnTitle();
		// A fresh data folder starts with shopitem1 active.
		Assert.Equal("shopitem1", Save.GetActiveItem());
		Save.SetScore(42);
		Save.SetTokens(120);
		Save.SetShopPurchaseItem("shopitem3", true);
		Save.SetActiveItem("shopitem3");
		Save.SetIAPPurchaseItem(EIAPProducts.NoAds, true);
		Save.QueueAchievement(SocialControllerScript.EAchievement.EAchievement2, true);
		Game.Press("TitlescreenPanelScript.OnSoundButton");
		// The save and one step of waiting come before the restart. The second StartOnTitle reuses
		// the same data folder, so every value below is loaded back from it.
		Save.Save();
		Game.Wait(1);

		StartOnTitle();
		Assert.Equal(42, Save.GetScore());
		Assert.Contains("tokens: 120", Game.Show());
		Assert.True(Save.GetShopPurchaseItem("shopitem3"));
		Assert.False(Save.GetShopPurchaseItem("shopitem2"));
		Assert.Equal("shopitem3", Save.GetActiveItem());
		Assert.True(Save.GetIAPPurchaseItem(EIAPProducts.NoAds));
		Assert.True(Save.IsAchievementQueued(SocialControllerScript.EAchievement.EAchievement2));
		// The sound setting comes back off, the music stays stopped, and the title button again
		// offers to turn sound on.
		Assert.False(Save.SFXEnabled());
		Assert.False(MusicControllerScript.instance.GetComponent<AudioSource>().isPlaying);
		Assert.Contains("<UI_button_sound>", Game.Show());
	}

	[Fact]
	public void SaveWritesTheCloudSnapshotOnTheNextFrameAndResetWipesItAndThePrefs()
	{
		StartOnTitle();
		// Signing in makes saving also write the cloud snapshot.
		Game.Press("TitlescreenPanelScript.OnGooglePlayButton");
		Save.SetScore(77);
		// Save itself prints nothing about the snapshot. The write appears only during the next
		// step.
		Assert.DoesNotContain("snapshot cloudsyncdata saved", Printed(() => Save.Save()));
		Assert.Contains("snapshot cloudsyncdata saved", Printed(() => Game.Wait(1)));

		// Reset deletes the snapshot and zeroes the score straight away.
		Assert.Contains("snapshot cloudsyncdata deleted", Printed(() => Save.ResetSaveProgress()));
		Assert.Equal(0, Save.GetScore());
		SocialControllerScript.instance.GooglePlaySignOut();
	}

	[Fact]
	public void UnlockAllItemsNoAdsWhenConfiguredAndInfiniteTokensOpenTheShop()
	{
		StartOnTitle();
		OpenShop();
		Assert.Contains("[Fruit] [100]", Game.Show());
		Assert.Contains("<UI_button_restore> <UI_button_noads>", Game.Show());

		// The UnlockAllItems pref removes every price within one step. The key is deleted again so
		// that the later checks see prices.
		PlayerPrefs.SetInt("UnlockAllItems", 1);
		Game.Wait(1);
		Assert.Contains("[Classic] [selected] [Fruit] [Animals] [Flowers] [Dice] [Text]", Game.Show());
		PlayerPrefs.DeleteKey("UnlockAllItems");

		// Owning NoAds alone hides the no-ads button but keeps the prices. With
		// unlockAllItemsWithNoAds set, owning NoAds also removes them.
		Save.SetIAPPurchaseItem(EIAPProducts.NoAds, true);
		Game.Wait(1);
		Assert.Contains("[Fruit] [100]", Game.Show());
		Assert.DoesNotContain("<UI_button_noads>", Game.Show());
		ConfigCommonScript.instance.unlockAllItemsWithNoAds = true;
		Game.Wait(1);
		Assert.DoesNotContain("[100]", Game.Show());

		// The InfiniteTokens pref shows 999 tokens without any wait.
		PlayerPrefs.SetInt("InfiniteTokens", 1);
		Assert.Contains("tokens: 999", Game.Show());
	}

	[Fact]
	public void ShopLinksOpenFacebookAndTwitterAndTheStoreButtonsWaitForTheStore()
	{
		StartOnTitle();
		OpenShop();
		Game.Press("ShopPanelScript.OnFacebookPress");
		Assert.Equal("https://www.facebook.com/examplestudio", LastURL);
		// Twitter opens the app address first and the website 60 steps later.
		Game.Press("ShopPanelScript.OnTwitterPress");
		Game.Wait(60);
		Assert.Equal(new[] { "twitter:///user?screen_name=examplestudio", "https://www.twitter.com/examplestudio" }, EngineHost.openedURLs.TakeLast(2));
		// The Twitter app opened: the game was paused, so no website
		Game.Press("ShopPanelScript.OnTwitterPress");
		// A pause sent to the social controller before the fallback is due stops the website
		// address from following.
		SocialControllerScript.instance.gameObject.SendMessage("OnApplicationPause", true);
		Game.Wait(60);
		Assert.Equal("twitter:///user?screen_name=examplestudio", LastURL);

		UIButton restore = ShopPanelScript.instance.restoreButton.GetComponent<UIButton>();
		// Restore disables its button while the store works. The button is enabled again within 40
		// steps.
		Game.Press("ShopPanelScript.OnRestoreIAPPress");
		Assert.False(restore.isEnabled);
		Game.Wait(40);
		Assert.True(restore.isEnabled);
	}

	[Fact]
	public void DebugTogglesFlipTheirSettingsAndWipeSaveWipesOnTheNextStart()
	{
		StartOnTitle();
		Save.SetTokens(30);
		Game.Press("OptionsPanelScript.Open");
		// The debug buttons flip prefs. AllLevelsComplete, pressed once, reads 1;
		// AllWorldsComplete is flipped twice by OnUnlockWorlds and reads 0.
		Game.Press("OptionsPanelScript.OnAllLevelsComplete");
		Game.Press("OptionsPanelScript.OnUnlockWorlds");
		Game.Press("OptionsPanelScript.OnUnlockWorlds");
		// The wipe itself happens on the next start, which clears the 30 tokens and removes the
		// WipeSave key.
		Game.Press("OptionsPanelScript.OnWipeSave");
		Assert.Equal(1, PlayerPrefs.GetInt("AllLevelsComplete"));
		Assert.Equal(0, PlayerPrefs.GetInt("AllWorldsComplete"));

		StartOnTitle();
		Assert.Equal(0, Save.GetTokens());
		Assert.False(PlayerPrefs.HasKey("WipeSave"));
	}
}
