// The ConfigScene: the game's settings on ConfigCommonScript, which adds the other managers to itself.
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Fills one ConfigCommonScript with store ids, application keys, leaderboard and achievement
	/// ids, share text, ad and purchase settings, shop items and music, using Blank sprites and
	/// Clip sounds for every image and clip.
	/// </summary>
	private static void BuildConfigScene()
	{
		ConfigCommonScript config = Make<ConfigCommonScript>("Config");

		config.iosAppID = "1012345678";
		config.androidBundleID = "com.examplestudio.cubes";

		config.iosApplicationKey = "CUBESIOSFLURRYKEY0001";
		config.iosApplicationKeyDebug = "CUBESIOSFLURRYDEBUG01";
		config.androidApplicationKey = "CUBESANDFLURRYKEY0001";
		config.androidApplicationKeyDebug = "CUBESANDFLURRYDEBUG01";

		config.iosLeaderboardName = "cubes_highscore";
		config.androidLeaderboardName = "CgkIkcubes01EAIQAQ";
		config.androidAchievementIds = new string[] { "CgkIkcubes01EAIQAg", "CgkIkcubes01EAIQAw", "CgkIkcubes01EAIQBA", "CgkIkcubes01EAIQBQ", "CgkIkcubes01EAIQBg" };

		config.preScoreShareText = "I just scored ";
		config.postScoreShareText = " in Cubes! Can you beat it?";
		config.iosShareTitle = "Cubes";

		config.iosDramemexID = "cubes";
		config.androidDramemexID = "cubes";
		config.desktopDramemexID = "cubes";

		config.defaultAdInterval = 3;
		config.rewardForVideoAd = 20;

		config.iapNoAdsImage = Blank("noads");
		config.androidIABPublicKey = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAcubes";
		config.productIDs = new string[] { "com.examplestudio.cubes.noads" };

		config.shopButtonImage = Blank("shopbutton");
		// names, prices and ids are parallel arrays of six: index i describes one shop item. The
		// first, priced 0, is the defaultItem.
		config.names = new string[] { "Classic", "Fruit", "Animals", "Flowers", "Dice", "Text" };
		config.prices = new int[] { 0, 100, 150, 200, 250, 300 };
		config.ids = new string[] { "shopitem1", "shopitem2", "shopitem3", "shopitem4", "shopitem5", "shopitem6" };
		// Sized from ids so there is exactly one blank image per id, each named after its id.
		config.images = new Sprite[config.ids.Length];
		for (int i = 0; i < config.ids.Length; ++i)
		{
			config.images[i] = Blank(config.ids[i]);
		}
		config.defaultItem = "shopitem1";

		config.gameLogo = Blank("logo");

		// At 44100 samples a second, 60 s gives 2,646,000 samples.
		config.titleMusic = Clip("TitleMusic", 60.0f);
		config.ingameMusic = Clip("IngameMusic", 120.0f);
		config.startupMusic = Clip("StartupMusic", 10.0f);

		config.supportChristmasCountdown = true;
	}

	// A blank placeholder image
	private static Sprite Blank(string name)
	{
		// Makes a new 4 by 4 texture on each call, with the rect covering all of it and the pivot
		// at its centre.
		Sprite sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
		sprite.name = name;
		return sprite;
	}

	// A silent placeholder clip of the given length
	private static AudioClip Clip(string name, float seconds = 1.0f)
	{
		// Mono at 44100 Hz and not streamed. The sample count is truncated, so 0.1 s gives 4410
		// samples and the default 1 s gives 44100.
		return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
	}
}
