/*
 * Checks Google Play sign-in and cloud saves, sharing, links, ads, purchases and analytics by
 * reading what these services print. The constructor sends the console into printed for the whole
 * test. Printed hands back, and then clears, whatever has gathered since its last call. Title can
 * write this game's entry into the cached config before starting. Cloud saves a snapshot into the
 * data folder before any game runs, as another device would. Shown counts a button only when it is
 * both active and enabled.
 */
using System;
using System.IO;
using System.Text;
using Prime31;
using UnityEngine;
using Xunit;

// Google Play, share and links, ads, in-app purchase and analytics through their stand-ins
public class ServiceTests : Play, IDisposable
{
	const string noAds = "com.examplestudio.cubes.noads";

	readonly TextWriter console = Console.Out;
	readonly StringWriter printed = new StringWriter();

	public ServiceTests()
	{
		Console.SetOut(printed);
	}

	/// <summary>
	/// The class lists IDisposable again, so this explicit implementation is what a dispose through
	/// the interface runs. It restores the console first and then calls Play's public Dispose for
	/// the shared cleanup.
	/// </summary>
	void IDisposable.Dispose()
	{
		Console.SetOut(console);
		Dispose();
	}

	// Printed since the last call
	string Printed()
	{
		string text = printed.ToString();
		// Clearing the builder makes each call return only new output.
		printed.GetStringBuilder().Clear();
		return text;
	}

	// The title, reached with this game's entry in the cached Dramemex config when given
	void Title(string product = null)
	{
		// product is a JSON fragment placed inside this game's products entry, for example
		// "adinterval":0.
		if (product != null)
		{
			Directory.CreateDirectory(Path.Combine(data, "cache"));
			File.WriteAllText(Path.Combine(data, "cache", "android-appconfig.json"), "{\"products\":{\"cubes\":{" + product + "}}}");
		}
		Start();
		Game.Wait(120);
	}

	// Another device of the same account saves its snapshot to the cloud that this device keeps
	void Cloud(string json)
	{
		Directory.CreateDirectory(data);
		// Cloud runs before any Start, so it sets the host's data folder itself.
		EngineHost.dataFolder = data;
		PlayGameServices.saveSnapshot("cloudsyncdata", true, Encoding.UTF8.GetBytes(json), "", GPGSnapshotConflictPolicy.LastKnownGood);
	}

	static bool Shown(GameObject button)
	{
		return button.activeSelf && button.GetComponent<UIButton>().isEnabled;
	}

	[Fact]
	public void GooglePlaySignsInOnTheButtonUnlocksQueuedAchievementsAndSignsInSilentlyOnTheNextStart()
	{
		Title();
		SocialControllerScript social = SocialControllerScript.instance;
		Assert.False(social.authenticated);
		// While signed out, the achievement waits in the save data's queue. The sign-in below
		// unlocks it and empties the queue.
		social.SubmitAchievement(SocialControllerScript.EAchievement.EAchievement2);
		Assert.True(SaveDataScript.instance.IsAchievementQueued(SocialControllerScript.EAchievement.EAchievement2));

		Game.Press("TitlescreenPanelScript.OnGooglePlayButton");
		Assert.True(social.authenticated);
		Assert.False(SaveDataScript.instance.IsAchievementQueued(SocialControllerScript.EAchievement.EAchievement2));
		Assert.True(GameControllerScript.instance.titlePanel.leaderboardButton.gameObject.activeSelf);
		Game.Press("TitlescreenPanelScript.OnLeaderboardPress");
		social.OpenAchievements();
		string output = Printed();
		Assert.Contains("[gpg] showing leaderboard CgkIkcubes01EAIQAQ", output);
		Assert.Contains("[gpg] showing achievements", output);

		// The second start signs in silently because the first one signed in.
		Title();
		Assert.True(SocialControllerScript.instance.authenticated);
	}

	[Fact]
	public void SigningOutStopsTheSilentSignInAtTheNextStart()
	{
		Title();
		Game.Press("TitlescreenPanelScript.OnGooglePlayButton");
		SocialControllerScript.instance.GooglePlaySignOut();
		Assert.False(SocialControllerScript.instance.authenticated);
		// Drops the output so far, so the silent check below sees only the restart.
		Printed();

		Title();
		Assert.False(SocialControllerScript.instance.authenticated);
		Assert.DoesNotContain("silent", Printed());
	}

	// The account and the cloud are the device's (its data folder): they outlive the game's own data
	[Fact]
	public void TheAccountAndItsCloudSaveOutliveTheGamesDataOnTheirDevice()
	{
		Title();
		Game.Press("TitlescreenPanelScript.OnGooglePlayButton");
		SaveDataScript.instance.SetScore(900);
		SaveDataScript.instance.Save();
		Game.Wait(1);

		// A start on another folder counts as another device, with no account there.
		string otherDevice = Path.Combine(data, "other");
		Directory.CreateDirectory(otherDevice);
		Game.Start(otherDevice, noServer, 7);
		Game.Wait(120);
		Assert.False(SocialControllerScript.instance.authenticated);

		// Deleting this device's prefs keeps the account and its cloud. The silent sign-in
		// returns, and the score of 900 comes back from the snapshot.
		File.Delete(Path.Combine(data, "prefs.json"));
		Printed();
		Title();
		Assert.Contains("[gpg] signed in silently", Printed());
		Assert.Equal(900, SaveDataScript.instance.GetScore());
	}

	[Fact]
	public void AFailedSignInAlertsOnlyAfterTheButton()
	{
		Start();
		// Without internet, the silent sign-in at start fails without an alert. Only a failure
		// after the button raises one.
		Application.internetReachability = NetworkReachability.NotReachable;
		Game.Wait(120);
		Assert.Equal(AlertPanelScript.EState.Off, AlertPanelScript.instance.state);

		Game.Press("TitlescreenPanelScript.OnGooglePlayButton");
		Game.Wait(30);
		Assert.False(SocialControllerScript.instance.authenticated);
		Assert.Equal(AlertPanelScript.EState.On, AlertPanelScript.instance.state);
		Assert.Equal("Could not sign-in to Google Play services, please try again later!", AlertPanelScript.instance.description.text);
	}

	[Fact]
	public void SigningInKeepsTheHigherOfCloudAndLocalOnEachSideAndSaveUploadsIt()
	{
		// The cloud holds a score of 500 and shopitem3, while the local score is 800. Before
		// sign-in, no snapshot is saved.
		Cloud("{\"Score\":500,\"ShopItemshopitem3\":1}");
		Title();
		SocialControllerScript.instance.SubmitScore(800);
		Game.Wait(1);
		Assert.DoesNotContain("Saving snapshot", Printed());

		Game.Press("TitlescreenPanelScript.OnGooglePlayButton");
		// Sign-in keeps the higher score, 800, along with the cloud's item, and the next save
		// uploads the merged data.
		Assert.Equal(800, SaveDataScript.instance.GetScore());
		Assert.True(SaveDataScript.instance.GetShopPurchaseItem("shopitem3"));

		SaveDataScript.instance.Save();
		Game.Wait(1);
		Assert.Contains("Saving snapshot data: {\"Score\":800,\"ShopItemshopitem3\":1}", Printed());
	}

	[Fact]
	public void ASnapshotNoNewerThanTheLastOneLoadedIsIgnored()
	{
		Cloud("{\"Score\":500}");
		Title();
		// A last-loaded time of now is no older than the snapshot saved just before, so sign-in
		// ignores it and the score stays 0.
		PlayerPrefs.SetString("LastSnapShotTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString());

		Game.Press("TitlescreenPanelScript.OnGooglePlayButton");
		Assert.True(SocialControllerScript.instance.authenticated);
		Assert.Equal(0, SaveDataScript.instance.GetScore());
	}

	[Fact]
	public void ShareSendsAnAndroidIntentWithTheScoreText()
	{
		Title();
		Printed();
		// The share goes out as an Android send intent, printed call by call, with the score
		// inside the text.
		SocialControllerScript.instance.Share(1234);

		string output = Printed();
		Assert.Contains("[flurry] Share", output);
		Assert.Contains("android.content.Intent.setAction(\"android.content.Intent.ACTION_SEND\")", output);
		Assert.Contains("android.content.Intent.putExtra(\"android.content.Intent.EXTRA_TEXT\", \"I just scored 1234 in Cubes! Can you beat it? https://play.google.com/store/apps/details?id=com.examplestudio.cubes\")", output);
		Assert.Contains("currentActivity.startActivity(android.content.Intent)", output);
	}

	[Fact]
	public void LinksOpenTheirAddressesAndTwitterFallsBackToTheWebAfterASecond()
	{
		Title();
		Game.Press("TitlescreenPanelScript.OnRatePress");
		// Pushing this state opens the store search address, which is the second address in the
		// list below.
		Game.Press("GameControllerScript.PushState", "DramemexGames");
		Game.Wait(60);
		Game.Press("DramemexGamesPanelScript.OnFacebookPress");
		Game.Press("DramemexGamesPanelScript.OnTwitterPress");
		Game.Wait(30);
		Assert.Equal(new[] { "market://details?id=com.examplestudio.cubes", "market://search?q=pub:Example Studio Ltd",
			"https://www.facebook.com/examplestudio", "twitter:///user?screen_name=examplestudio" }, EngineHost.openedURLs);

		// The extra 40 steps pass the point where Twitter falls back to the website, which becomes
		// the fifth address.
		Game.Wait(40);
		Assert.Equal("https://www.twitter.com/examplestudio", EngineHost.openedURLs[4]);
		string output = Printed();
		foreach (string name in new[] { "RateApp", "MoreGamesLink", "FacebookLink", "TwitterLink" })
		{
			Assert.Contains("[flurry] " + name, output);
		}
	}

	// Ads, and the config's say over each kind of ad
	[Theory]
	[InlineData(null, true, 20, true)]
	[InlineData("\"adinterval\":0", false, 0, true)]
	[InlineData("\"disableinterstitialads\":true,\"videoreward\":50", false, 50, true)]
	[InlineData("\"disablevideoads\":true", true, 0, true)]
	[InlineData("\"disablebannerads\":true", true, 20, false)]
	public void AdsShowAsTheConfigAllowsAndAWatchedVideoAwardsTokens(string product, bool interstitial, int tokens, bool banner)
	{
		// By default an interstitial shows, a video awards 20 tokens and a banner shows.
		// adinterval 0 stops both the interstitial and the reward. Disabling interstitials leaves
		// the video, here set to 50. Disabling videos leaves 0 tokens. Disabling banners affects
		// only the banner.
		Title(product);
		AdControllerScript.instance.DisplayInterstitialAd();
		AdControllerScript.instance.DisplayVideoAd();
		Game.Wait(1);
		AdControllerScript.instance.EnableBannerAds(true);

		string output = Printed();
		Assert.Equal(interstitial, output.Contains("[heyzap] interstitial ad shown"));
		Assert.Equal(tokens, SaveDataScript.instance.GetTokens());
		Assert.Equal(banner, output.Contains("[heyzap] banner ad shown"));
		// The hide is printed in every case, even when the banner never showed.
		AdControllerScript.instance.EnableBannerAds(false);
		Assert.Contains("[heyzap] banner ad hidden", Printed());
	}

	[Fact]
	public void SuspendedAdsShowNothingUntilResumed()
	{
		Title();
		AdControllerScript.instance.EnableBannerAds(true);
		// While suspended, an interstitial request prints nothing. On resume, the banner enabled
		// earlier shows again.
		AdControllerScript.instance.SuspendAllAdvertising(true);
		AdControllerScript.instance.DisplayInterstitialAd();
		Assert.DoesNotContain("interstitial ad shown", Printed());

		AdControllerScript.instance.SuspendAllAdvertising(false);
		AdControllerScript.instance.DisplayInterstitialAd();
		string output = Printed();
		Assert.Contains("[heyzap] banner ad shown", output);
		Assert.Contains("[heyzap] interstitial ad shown", output);
	}

	[Fact]
	public void TheShopOffersNoAdsAndTheStoreRefusesItUnpaid()
	{
		Title();
		Game.Press("TitlescreenPanelScript.OnOpenShopPress");
		Game.Wait(60);
		ShopPanelScript shop = ShopPanelScript.instance;
		Assert.True(Shown(shop.noAdsButton));
		Assert.True(Shown(shop.restoreButton));

		// The store is busy while the button is hidden. After the unpaid purchase is refused, the
		// button returns and ads still show.
		Game.Press("ShopPanelScript.OnNoAds");
		Assert.True(IAPControllerScript.instance.activityInProgress);
		Assert.False(Shown(shop.noAdsButton));

		Game.Wait(45);
		Assert.False(IAPControllerScript.instance.activityInProgress);
		Assert.False(SaveDataScript.instance.GetIAPPurchaseItem(EIAPProducts.NoAds));
		Assert.True(Shown(shop.noAdsButton));
		AdControllerScript.instance.DisplayInterstitialAd();
		Assert.Contains("[heyzap] interstitial ad shown", Printed());
	}

	[Fact]
	public void APaidNoAdsIsSavedHidesItsButtonAndNothingResumesAdvertising()
	{
		Title();
		AdControllerScript.instance.EnableBannerAds(true);
		Game.Press("TitlescreenPanelScript.OnOpenShopPress");
		Game.Wait(60);
		// Marked as paid, the purchase succeeds. The banner is hidden, and no later call shows an
		// ad, not even after a resume.
		GoogleIAB.MarkPaidForTest(noAds);
		Game.Press("ShopPanelScript.OnNoAds");
		Game.Wait(45);

		Assert.True(SaveDataScript.instance.GetIAPPurchaseItem(EIAPProducts.NoAds));
		Assert.False(ShopPanelScript.instance.noAdsButton.activeSelf);
		Assert.Contains("[heyzap] banner ad hidden", Printed());
		AdControllerScript.instance.SuspendAllAdvertising(false);
		AdControllerScript.instance.DisplayInterstitialAd();
		AdControllerScript.instance.EnableBannerAds(false);
		AdControllerScript.instance.EnableBannerAds(true);
		string output = Printed();
		Assert.DoesNotContain("ad shown", output);
	}

	[Fact]
	public void RestoreGrantsWhatTheStoreSaysIsOwned()
	{
		Title();
		// The store already knows the product is paid, but the save data learns of it only when
		// restore asks.
		GoogleIAB.MarkPaidForTest(noAds);
		Assert.False(SaveDataScript.instance.GetIAPPurchaseItem(EIAPProducts.NoAds));
		Game.Press("TitlescreenPanelScript.OnOpenShopPress");
		Game.Wait(60);

		Game.Press("ShopPanelScript.OnRestoreIAPPress");
		Game.Wait(45);
		Assert.True(SaveDataScript.instance.GetIAPPurchaseItem(EIAPProducts.NoAds));
		Assert.False(ShopPanelScript.instance.noAdsButton.activeSelf);
	}

	[Fact]
	public void AnalyticsStartsWithTheDebugKeyAndLogsEventsWithTheirParameters()
	{
		Title();
		SocialControllerScript.instance.SubmitScore(42);

		string output = Printed();
		// The session starts with the debug key, and events print with their parameters in braces.
		Assert.Contains("[flurry] session started with key CUBESANDFLURRYDEBUG01", output);
		Assert.Contains("[flurry] Score {Value=42}", output);
	}
}
