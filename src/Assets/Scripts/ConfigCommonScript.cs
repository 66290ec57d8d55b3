/*
 * Holds the per-game settings edited in the Inspector and makes the first instance a persistent
 * singleton that other components read through instance. Its Awake builds the store and social
 * links from the app IDs, then attaches the service components to its own object. A later copy
 * destroys its own object instead. On Start, if no game controller instance exists yet, it loads
 * the common scene asynchronously.
 */
using UnityEngine;

public class ConfigCommonScript : MonoBehaviour
{
	public static ConfigCommonScript instance
	{ get; private set; }
	
	[Header("General")]
	public string iosAppID = string.Empty;
	public string androidBundleID = string.Empty;
	
	[Header("Flurry")]
	public string iosApplicationKey = string.Empty;
	public string iosApplicationKeyDebug = string.Empty;
	public string androidApplicationKey = string.Empty;
	public string androidApplicationKeyDebug = string.Empty;
	
	[Header("Social")]
	public string iosLeaderboardName = string.Empty;
	public string androidLeaderboardName = string.Empty;
	/// <summary>
	/// Defaults to five placeholder entries, so the array has a fixed length unless it is resized
	/// in the Inspector.
	/// </summary>
	public string[] androidAchievementIds = { "0", "0", "0", "0", "0" };
	
	public string preScoreShareText = string.Empty;
	public string postScoreShareText = string.Empty;
	public string iosShareTitle = string.Empty;
	
	[Header("Dramemex Config")]
	public string iosDramemexID = "noads";
	public string androidDramemexID = "noads";
	public string desktopDramemexID = "noads";
	
	public string iosDramemexGamesLink
	{ get; private set; }
	public string androidDramemexGamesLink
	{ get; private set; }
	public string iosShareLink
	{ get; private set; }
	public string iosRateLink
	{ get; private set; }
	public string androidShareLink
	{ get; private set; }
	public string androidRateLink
	{ get; private set; }
	public string facebookLink
	{ get; private set; }
	public string twitterLink
	{ get; private set; }
	public string twitterAppLink
	{ get; private set; }
	
	public Sprite dramemexButtonOverride;
	public int defaultAdInterval = 3;
	public Sprite[] backgroundTextures;
	[Header("Backgrounds")]
	public bool enableDefaultBackgrounds = true;
	
	[Header("Lighting")]
	public bool useGameSceneAmbient;
	
	[Header("Rewards")]
	public int rewardForVideoAd = 20;
	
	[Header("IAP")]
	[Tooltip("First product should be no ads")]
	public Sprite iapNoAdsImage;
	
	public string androidIABPublicKey;
	public string[] productIDs;
	
	[Header("Shop")]
	public Sprite shopButtonImage;
	
	public string[] names;
	public int[] prices;
	public Sprite[] images;
	public string[] ids;
	
	public string defaultItem;
	public bool tickAllUnlockedItems;
	
	public bool unlockAllItemsWithNoAds;
	
	[Header("Menus")]
	public Sprite gameLogo;
	
	public Vector3 scorePositionOverride = Vector3.zero;

	[Header("Music")]
	public AudioClip titleMusic;
	public AudioClip ingameMusic;
	public AudioClip startupMusic;

	[Header("Seasonal")]
	public bool supportChristmasCountdown;

	//////////////////////////////////////////////////////////////////////////////////////////////////////////

	void Awake()
	{
		// A copy that arrives with a later scene load removes itself, so the first instance and
		// its attached components stay the only ones.
		if(instance != null)
		{
			Destroy(this.gameObject);
			return;
		}
		
		// Set before the AddComponent calls because Unity runs each new component's Awake inside
		// AddComponent, and FlurryControllerScript reads its keys from this instance there.
		instance = this;
		DontDestroyOnLoad(this.gameObject);

		// Builds the links before any service component wakes, so those links are filled in when
		// the components are added.
		CustomiseStrings();

		this.gameObject.AddComponent<SaveDataScript>();
		this.gameObject.AddComponent<IAPControllerScript>();
		this.gameObject.AddComponent<AdControllerScript>();
		this.gameObject.AddComponent<FlurryControllerScript>();
		this.gameObject.AddComponent<DramemexConfigControllerScript>();
		this.gameObject.AddComponent<DownloadManagerScript>();
		this.gameObject.AddComponent<BackgroundLoadManagerScript>();
	}
	
	/// <summary>
	/// Joins the fixed store prefixes with iosAppID and androidBundleID; if an ID is empty, the
	/// link ends at the bare prefix.
	/// </summary>
	void CustomiseStrings()
	{
		iosShareLink = "https://itunes.apple.com/app/id" + iosAppID;
		iosRateLink = "itms-apps://itunes.apple.com/app/id" + iosAppID;
		iosDramemexGamesLink = "itms-apps://itunes.com/apps/examplestudio";
		
		androidDramemexGamesLink = "market://search?q=pub:Example Studio Ltd";
		androidShareLink = "https://play.google.com/store/apps/details?id=" + androidBundleID;
		androidRateLink = "market://details?id=" + androidBundleID;
		
		facebookLink = "https://www.facebook.com/examplestudio";
		twitterLink = "https://www.twitter.com/examplestudio";
		twitterAppLink = "twitter:///user?screen_name=examplestudio";
	}
	
	void Start()
	{
		// Loads the common scene when no game controller exists yet, for example when this object
		// wakes in a scene that has none.
		if(GameControllerScript.instance == null)
		   UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("CommonScene");
	}
	
	void Update()
	{		
	}
}
