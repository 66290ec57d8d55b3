using UnityEngine; //unity标准引入
using System.IO;
using System;
using System.Collections.Generic; //系统标准引入引入
using Prime31;
using System.Linq;
using System.Diagnostics; //Debug类引入
using Debug = UnityEngine.Debug; //定义Debug

/// <summary>
/// Dramemex config controller script.
/// </summary>
public class DramemexConfigControllerScript : MonoBehaviour
{
	public static DramemexConfigControllerScript instance { get; private set; }

	//游戏ID
	public string iosDramemexID = "noads";
	public string androidDramemexID = "noads";
	public string desktopDramemexID = "noads";
	public int defaultAdInterval = 3;
	public int minutesBeforeDownloadRetry = 10;
	public bool debugOutput = false;

	//配置文件名
	const string iosConfigFileName = "ios-appconfig.json";
	const string androidConfigFileName = "android-appconfig.json";
	public const string productsKey = "products";
	public const string adImageKey = "startupimage"; //图片URL
	public const string adsArrayKey = "ads";
	public const string adURLKey = "url"; //广告URL
	public const string disableBannerAdsKey = "disablebannerads";
	public const string disableVideoAdsKey = "disablevideoads";
	public const string disableInterstitialAdsKey = "disableinterstitialads";
	public const string adIntervalKey = "adinterval"; //视频间隔
	public const string downloadedKey = "downloaded"; //已下载广告图标识
	public const string downloadFailedKey = "downloadfailed"; //下载失败标识
	public const string tokenMultiplierKey = "tokenmultiplier";
	public const string bannerInfoTextKey = "bannerinfotext"; //图标文字
	public const string startupAdFileKey = "startupadsfile"; //广告文件名
	public const string startupInfoTextKey = "startupinfotext";
	public const string startupAdsLocation = "startupads"; //广告文件夹
	public const string badgesLocation = "badges";
	public const string bannerAdsLocation = "banners";
	public const string appInstalledKey = "installed";
	public const string urlSchemeKey = "urlscheme";
	public const string urlKey = "url";
	public const string bannerImageKey = "bannerimage"; //图标URL
	public const string bundleIDKey = "bundleid";
	public const string videoRewardKey = "videoreward";
	public const string dramemexBadgeKey = "badgeimage";
	public const string supportChristmasCountdownKey = "supportchristmascountdown";

	//其他
	private string adImageName = null;
	public string adURL { get; private set; } //广告链接URL
	public Texture2D adImage { get; private set; } //设定公有的adImage
	public string adInfoText { get; private set; } //文字
	public string appID { get; private set; }
	private bool hasDownloadedAdThisSession = false;
	private bool loadingAdImage = false;
	[HideInInspector] private string localStorageDir;
	private string configFileName;
	private Dictionary<string, object> configDict = null;
	private Dictionary<string, object> allProductsDict = null;
	private Dictionary<string, object> thisProductDict = null;
	private List<Dictionary<string, object>> ads = new List<Dictionary<string, object>>();
	private Dictionary<string, object> adProduct = null;
	private int tokenSpecialsInOtherGames = 0;
	private int notificationInOtherGames = 0;
	private DateTime lastConfigDownloadTime;
	private DateTime lastConfigDownloadAttempt;
	private bool forceConfigDownload = false;
	NetworkReachability networkReachabilityOnStart; //状态变量，枚举类型NetworkReachability

	void Awake() //开始运行
	{
		if (instance != null) //已存在实例
		{
			Destroy(gameObject); //销毁掉该对象,防止重复
			return;
		}
		instance = this; //第一位实例
		DontDestroyOnLoad(gameObject); //场景切换不会销毁物体
		if (ConfigCommonScript.instance != null)
		{
			iosDramemexID = ConfigCommonScript.instance.iosDramemexID;
			androidDramemexID = ConfigCommonScript.instance.androidDramemexID;
			desktopDramemexID = ConfigCommonScript.instance.desktopDramemexID;
			defaultAdInterval = ConfigCommonScript.instance.defaultAdInterval;
		}
#if UNITY_DESKTOP
		appID = desktopDramemexID;
		configFileName = iosConfigFileName;
#endif
#if UNITY_IPHONE
		appID = iosDramemexID;
		configFileName = iosConfigFileName;
#endif
#if UNITY_ANDROID
		appID = androidDramemexID;
		configFileName = androidConfigFileName;
#endif

		localStorageDir = Application.temporaryCachePath + "/"; //获取缓存文件夹路径

		Directory.CreateDirectory(localStorageDir + startupAdsLocation); //创建缓存子文件夹
		Directory.CreateDirectory(localStorageDir + bannerAdsLocation);
		Directory.CreateDirectory(localStorageDir + badgesLocation);

		if (PlayerPrefs.GetInt("ForceConfigDownload", 0) == 1) //强制下载配置文件
		{
			forceConfigDownload = true;
		}
	}

	void Start()
	{
		networkReachabilityOnStart = Application.internetReachability; //获取互联网转态
		lastConfigDownloadAttempt = DateTime.Now.AddYears(-1); //将本地记录更新时间都设置为YEARS-1年
		lastConfigDownloadTime = DateTime.Now.AddYears(-1);
		BackgroundLoadManagerScript.instance.UnloadFile(configFileName); //解除配置文件
		BackgroundLoadManagerScript.instance.LoadFile(configFileName, OnConfigLoaded); //回调，再次加载配置文件
	}

	void Update()
	{
		if (!AdReadyToDisplay() && networkReachabilityOnStart != NetworkReachability.NotReachable)
		{
			PrepareAd(); //预加载ADS
		}
		if (forceConfigDownload || !IsConfigFileInDate())
		{
			if ((DateTime.Now - lastConfigDownloadAttempt).TotalMinutes > minutesBeforeDownloadRetry //差值判定
				&& !DownloadManagerScript.instance.PendingDownload(configFileName)
				&& !BackgroundLoadManagerScript.instance.PendingLoad(configFileName))
			{
				DownloadManagerScript.instance.AddToQueue(configFileName, OnConfigDownload, 60, true);
			}
		}
	}

	//////////////////////////////////////////////////////////////////////////
	private void OnConfigDownload(string file, bool success)
	{
		if (success)
		{
			lastConfigDownloadAttempt = DateTime.Now;
			BackgroundLoadManagerScript.instance.UnloadFile(configFileName);
			BackgroundLoadManagerScript.instance.LoadFile(configFileName, OnConfigLoaded);

			forceConfigDownload = false;

			FlurryControllerScript.instance.LogEvent("ConfigDownloadSuccess");
		}
		else
		{
			lastConfigDownloadAttempt = DateTime.Now;
			DownloadManagerScript.instance.RemoveFromQueue(file);
			FlurryControllerScript.instance.LogEvent("ConfigDownloadFailed");
		}
	}

	//////////////////////////////////////////////////////////////////////////
	private void OnConfigLoaded(string file, bool success)
	{
		if (success)
		{
			DateTime date;
			WWW www = BackgroundLoadManagerScript.instance.GetFileData(file, out date);
			string configText = www.text;
			lastConfigDownloadTime = date;
			if (configText != null)
			{
				if (ParseConfigFile(configText))
				{
					// Delete unused files only if the config file parsed.  Otherwise, we don't know for sure what files are used and which aren't.
					DeleteLocalUnusedBadges();
					DeleteLocalUnusedBanners();
					DeleteLocalUnusedAds();
				}
			}
			FlurryControllerScript.instance.LogEvent("ConfigLoadSuccess");
		}
		else
		{
			FlurryControllerScript.instance.LogEvent("ConfigLoadFail");
		}
	}

	//////////////////////////////////////////////////////////////////////////
	private bool ParseConfigFile(string configFile)
	{
		Dictionary<string, object> tempDict = configFile.dictionaryFromJson();
		if (tempDict != null)
		{
			configDict = tempDict;

			Dictionary<string, object> allProducts;
			if (MathsExtentionScript.TryGetValue<Dictionary<string, object>>(configDict, productsKey, out allProducts))
			{
				allProductsDict = allProducts;

				tokenSpecialsInOtherGames = 0;
				notificationInOtherGames = 0;

				LoadAllGameBanners();
				CheckForInstalled();

				if (DramemexGamesPanelScript.instance != null)
				{
					DramemexGamesPanelScript.instance.PopulateGames(allProductsDict);
				}

				FlurryControllerScript.instance.LogEvent("ConfigFileParsed");

				Dictionary<string, object> thisProduct;
				if (MathsExtentionScript.TryGetValue<Dictionary<string, object>>(allProductsDict, appID, out thisProduct))
				{
					thisProductDict = thisProduct;
					if (thisProductDict != null)
					{
						if (Debug.isDebugBuild && debugOutput)
						{
							Debug.Log("DramemexConfig:ParseConfigFile success");
						}

						string adsFile;
						Dictionary<string, object> adsDict;
						List<object> adsArray;
						if (MathsExtentionScript.TryGetValue<string>(thisProductDict, startupAdFileKey, out adsFile)
							&& MathsExtentionScript.TryGetValue<Dictionary<string, object>>(configDict, adsArrayKey, out adsDict)
							&& MathsExtentionScript.TryGetValue<List<object>>(adsDict, adsFile, out adsArray))
						{
							ParseAdFile(adsArray);
							CheckAdsForDownloadedImages();
							StartAdDownloading();
						}

						foreach (Dictionary<string, object> product in allProductsDict.Values)
						{
							if (product != thisProductDict)
							{
								object returnValue;
								if (product.TryGetValue(tokenMultiplierKey, out returnValue))
								{
									tokenSpecialsInOtherGames++;
								}
								else if (product.TryGetValue(bannerInfoTextKey, out returnValue) && !product.ContainsKey(appInstalledKey))
								{
									notificationInOtherGames++;
								}
							}
						}
						return true;
					}
				}
			}
		}
		else
		{
			FlurryControllerScript.instance.LogEvent("ConfigFileFail");
		}
		return false;
	}

	// ////////////////////////////////////////////////////////////////////////
	// * Downloads and loads all game banners that aren't available locally yet; each banner is only queued once per call.
	private void LoadAllGameBanners()
	{
		foreach (Dictionary<string, object> product in allProductsDict.Values)
		{
			string banner;
			if (MathsExtentionScript.TryGetValue<string>(product, bannerImageKey, out banner) && !BackgroundLoadManagerScript.instance.LoadFile(banner, null))
			{
				DownloadManagerScript.instance.AddToQueue(banner, OnBannerDownload, 60, false);
			}
		}
	}

	// ////////////////////////////////////////////////////////////////////////
	public void CheckForInstalled()
	{
		if (allProductsDict == null) { return; }
		foreach (Dictionary<string, object> product in allProductsDict.Values)
		{
			if (IsProductInstalled(product))
			{
				if (!product.ContainsKey(appInstalledKey))
				{
					product.Add(appInstalledKey, true);
				}
			}
			else
			{
				if (product.ContainsKey(appInstalledKey))
				{
					product.Remove(appInstalledKey);
				}
			}
		}
	}

	//////////////////////////////////////////////////////////////////////////
	private void OnBannerDownload(string file, bool success)
	{
		if (success)
		{
			// Load banner into background to make sure it's ready to display
			BackgroundLoadManagerScript.instance.LoadFile(file, null);
		}
	}

	//////////////////////////////////////////////////////////////////////////
	public bool IsConfigFileInDate()
	{
		if (DateTime.Now.Date.CompareTo(lastConfigDownloadTime.Date) != 0)
		{
			return false;
		}
		return true;
	}

	//////////////////////////////////////////////////////////////////////////
	private void CheckAdsForDownloadedImages()
	{
		foreach (Dictionary<string, object> ad in ads)
		{
			string adImage;
			if (MathsExtentionScript.TryGetValue<string>(ad, adImageKey, out adImage) && !ad.ContainsKey(downloadedKey) && File.Exists(localStorageDir + adImage))
			{
				ad.Add(downloadedKey, true);
			}
		}
	}

	//////////////////////////////////////////////////////////////////////////
	private void DeleteLocalUnusedAds()
	{
		string[] files = Directory.GetFiles(localStorageDir + startupAdsLocation + "/", "*.*", SearchOption.TopDirectoryOnly);
		string dlUrl = DownloadManagerScript.instance.CurrentlyDownloading();

		foreach (string file in files)
		{
			bool fileUsed = false;
			foreach (Dictionary<string, object> product in allProductsDict.Values)
			{
				string remoteFileURI;
				if (MathsExtentionScript.TryGetValue<string>(product, adImageKey, out remoteFileURI))
				{
					if (dlUrl != null && dlUrl.CompareTo(remoteFileURI) == 0)
					{
						continue; // Skip if currently downloading.
					}
					if (Path.GetFileName(remoteFileURI).CompareTo(Path.GetFileName(file)) == 0)
					{
						fileUsed = true;
					}
				}
			}
			if (!fileUsed)
			{
				if (Debug.isDebugBuild && debugOutput)
				{
					Debug.Log("DramemexConfig:DeleteLocalUnusedAds: deleting local file: " + file);
				}
				File.Delete(file);
			}
		}
	}

	//////////////////////////////////////////////////////////////////////////
	private void DeleteLocalUnusedBadges()
	{
		string[] files = Directory.GetFiles(localStorageDir + badgesLocation + "/", "*.*", SearchOption.TopDirectoryOnly);
		string dlUrl = DownloadManagerScript.instance.CurrentlyDownloading();

		foreach (string file in files)
		{
			bool fileUsed = false;
			foreach (Dictionary<string, object> product in allProductsDict.Values)
			{
				string remoteFileURI;
				if (MathsExtentionScript.TryGetValue<string>(product, dramemexBadgeKey, out remoteFileURI))
				{
					if (dlUrl != null && dlUrl.CompareTo(remoteFileURI) == 0)
					{
						continue; // Skip if currently downloading.
					}
					if (Path.GetFileName(remoteFileURI).CompareTo(Path.GetFileName(file)) == 0)
					{
						fileUsed = true;
					}
				}
			}
			if (!fileUsed)
			{
				if (Debug.isDebugBuild && debugOutput)
				{
					Debug.Log("DramemexConfig:DeleteLocalUnusedBadges: deleting local file: " + file);
				}
				File.Delete(file);
			}
		}
	}

	//////////////////////////////////////////////////////////////////////////
	private void DeleteLocalUnusedBanners()
	{
		string[] files = Directory.GetFiles(localStorageDir + bannerAdsLocation + "/", "*.*", SearchOption.TopDirectoryOnly);
		string dlUrl = DownloadManagerScript.instance.CurrentlyDownloading();

		foreach (string file in files)
		{
			bool fileUsed = false;
			foreach (Dictionary<string, object> product in allProductsDict.Values)
			{
				string remoteFileURI;
				if (MathsExtentionScript.TryGetValue<string>(product, bannerImageKey, out remoteFileURI))
				{
					if (dlUrl != null && dlUrl.CompareTo(remoteFileURI) == 0)
					{
						continue; // Skip if currently downloading.
					}
					if (Path.GetFileName(remoteFileURI).CompareTo(Path.GetFileName(file)) == 0)
					{
						fileUsed = true;
					}
				}
			}
			if (!fileUsed)
			{
				if (Debug.isDebugBuild && debugOutput)
				{
					Debug.Log("DramemexConfig:DeleteLocalUnusedBanners: deleting local file: " + file);
				}
				File.Delete(file);
			}
		}
	}

	//////////////////////////////////////////////////////////////////////////
	//  Allows us to support multiple ads at the same time and cycle between them!
	private void ParseAdFile(List<object> adsArray)
	{
		adProduct = null;
		ads.Clear();
		foreach (object ad in adsArray)
		{
			string adString = Convert.ToString(ad);
			Dictionary<string, object> product;
			if (adString.CompareTo(appID) != 0
				&& MathsExtentionScript.TryGetValue<Dictionary<string, object>>(allProductsDict, adString, out product)
				&& !product.ContainsKey(appInstalledKey))
			{
				ads.Add(product);
				string imageURI, url;
				if (MathsExtentionScript.TryGetValue<string>(product, adImageKey, out imageURI) && MathsExtentionScript.TryGetValue<string>(product, adURLKey, out url))
				{
					if (Debug.isDebugBuild && debugOutput)
					{
						Debug.Log("DramemexConfig:ParseAdFile: Ad image: " + imageURI + ", URL: " + url);
					}
				}
				else
				{
					if (Debug.isDebugBuild && debugOutput)
					{
						Debug.Log("DramemexConfig:ParseAdFile: Invalid ad!");
					}
				}
			}
		}
	}

	//////////////////////////////////////////////////////////////////////////
	private void PrepareAd()
	{
		if (ads.Count <= 0)
		{
			return;
		}
		if (loadingAdImage || adImage != null || SaveDataScript.instance.GetIAPPurchaseItem(EIAPProducts.NoAds))
		{
			return;
		}
		int adIndex = Mathf.Clamp(PlayerPrefs.GetInt("StartupAdIndex", 0), 0, ads.Count - 1);
		object returnValue;
		bool foundAd = false;
		for (int i = 0; i < ads.Count; i++)
		{
			if (ads[adIndex].TryGetValue(downloadedKey, out returnValue) && ads[adIndex] != thisProductDict)
			{
				foundAd = true;
				break;
			}
			adIndex++;
			if (adIndex >= ads.Count)
			{
				adIndex = 0;
			}
		}
		if (!foundAd)
		{
			return;
		}
		PlayerPrefs.SetInt("StartupAdIndex", adIndex);
		string imageUrl;
		if (MathsExtentionScript.TryGetValue<string>(ads[adIndex], adImageKey, out imageUrl))
		{
			adProduct = ads[adIndex];
			if (GameControllerScript.instance != null && GameControllerScript.instance.globalPanelScript != null)
			{
				GameControllerScript.instance.globalPanelScript.NewAdChosen(adProduct);
			}
			loadingAdImage = true;
			string adUrl;
			MathsExtentionScript.TryGetValue<string>(ads[adIndex], adURLKey, out adUrl);
			adURL = adUrl;
			string infoText = null;
			MathsExtentionScript.TryGetValue<string>(ads[adIndex], startupInfoTextKey, out infoText);
			adInfoText = infoText;
			BackgroundLoadManagerScript.instance.UnloadFile(imageUrl);
			BackgroundLoadManagerScript.instance.LoadFile(imageUrl, OnAdImageLoaded);
		}
	}

	//////////////////////////////////////////////////////////////////////////
	private void StartAdDownloading()
	{
		if (hasDownloadedAdThisSession || SaveDataScript.instance.GetIAPPurchaseItem(EIAPProducts.NoAds))
		{
			return;
		}
		foreach (Dictionary<string, object> ad in ads)
		{
			string newAdUrl;
			if (MathsExtentionScript.TryGetValue<string>(ad, adImageKey, out newAdUrl))
			{
				object value;
				if (!ad.TryGetValue(downloadedKey, out value) && !ad.TryGetValue(downloadFailedKey, out value))
				{
					DownloadManagerScript.instance.AddToQueue(newAdUrl, OnAdImageDownload, 60, false);
					hasDownloadedAdThisSession = true;
					break;
				}
			}
		}
	}

	//////////////////////////////////////////////////////////////////////////
	public void OnAdImageDownload(string file, bool success)
	{
		if (success)
		{
			foreach (Dictionary<string, object> ad in ads)
			{
				string imageUrl;
				if (MathsExtentionScript.TryGetValue<string>(ad, adImageKey, out imageUrl) && imageUrl.CompareTo(file) == 0)
				{
					if (!ad.ContainsKey(downloadedKey))
					{
						ad.Add(downloadedKey, true);
					}
				}
			}
		}
		else
		{
			foreach (Dictionary<string, object> ad in ads)
			{
				string imageUrl;
				if (MathsExtentionScript.TryGetValue<string>(ad, adImageKey, out imageUrl) && imageUrl.CompareTo(file) == 0)
				{
					if (!ad.ContainsKey(downloadFailedKey))
					{
						ad.Add(downloadFailedKey, true);
					}
				}
			}
			DownloadManagerScript.instance.RemoveFromQueue(file);
		}
	}

	//////////////////////////////////////////////////////////////////////////
	private void OnAdImageLoaded(string file, bool success)
	{
		loadingAdImage = false;
		if (success)
		{
			DateTime date;
			WWW www = BackgroundLoadManagerScript.instance.GetFileData(file, out date);
			adImage = www.texture;
		}
	}

	////////////////////////////////////////////////////////////////////////////
	public bool AdReadyToDisplay()
	{
		return adImage != null && !SaveDataScript.instance.GetIAPPurchaseItem(EIAPProducts.NoAds);
	}

	////////////////////////////////////////////////////////////////////////////
	public void AdvanceAd()
	{
		int index = PlayerPrefs.GetInt("StartupAdIndex", 0) + 1;
		if (index >= ads.Count)
		{
			index = 0;
		}
		PlayerPrefs.SetInt("StartupAdIndex", index);
	}
	////////////////////////////////////////////////////////////////////////////
	public bool BannerAdsEnabled()
	{
		object value;
		if (thisProductDict != null && MathsExtentionScript.TryGetValue<object>(thisProductDict, disableBannerAdsKey, out value))
		{
			return !Convert.ToBoolean(value);
		}
		return true;
	}
	////////////////////////////////////////////////////////////////////////////
	public int AdInterval()
	{
		object value;
		if (thisProductDict != null && MathsExtentionScript.TryGetValue<object>(thisProductDict, adIntervalKey, out value))
		{
			return Convert.ToInt32(value);
		}
		return defaultAdInterval;
	}
	////////////////////////////////////////////////////////////////////////////
	public bool VideoAdsEnabled()
	{
		object value;
		if (thisProductDict != null && MathsExtentionScript.TryGetValue<object>(thisProductDict, disableVideoAdsKey, out value))
		{
			return !Convert.ToBoolean(value);
		}
		return true;
	}
	////////////////////////////////////////////////////////////////////////////
	public bool InterstitialAdsEnabled()
	{
		object value;
		if (thisProductDict != null && MathsExtentionScript.TryGetValue<object>(thisProductDict, disableInterstitialAdsKey, out value))
		{
			return !Convert.ToBoolean(value);
		}
		return true;
	}
	////////////////////////////////////////////////////////////////////////////
	public bool ChristmasCountdownSupport()
	{
		object value;
		if (thisProductDict != null && MathsExtentionScript.TryGetValue<object>(thisProductDict, supportChristmasCountdownKey, out value))
		{
			return Convert.ToBoolean(value);
		}
		if (ConfigCommonScript.instance != null)
		{
			return ConfigCommonScript.instance.supportChristmasCountdown;
		}
		return false;
	}
	////////////////////////////////////////////////////////////////////////////
	public int TokenMultiplier()
	{
		if (!IsConfigFileInDate())
		{
			return 1;
		}
		object value;
		if (thisProductDict != null && MathsExtentionScript.TryGetValue<object>(thisProductDict, tokenMultiplierKey, out value))
		{
			return Convert.ToInt32(value);
		}
		return 1;
	}
	////////////////////////////////////////////////////////////////////////////
	public int VideoReward()
	{
		object value;
		if (thisProductDict != null && MathsExtentionScript.TryGetValue<object>(thisProductDict, videoRewardKey, out value))
		{
			return Convert.ToInt32(value);
		}
		return AdControllerScript.instance.rewardForVideoAd;
	}

	//////////////////////////////////////////////////////////////////////////
	// Checks to see if a product is installed - Must be done on the main thread due to Unity limitations
	public bool IsProductInstalled(Dictionary<string, object> product)
	{
		bool productIsInstalled = false;
		string bundleID;
		if (MathsExtentionScript.TryGetValue<string>(product, bundleIDKey, out bundleID))
		{
			if (!String.IsNullOrEmpty(bundleID))
			{
#if UNITY_ANDROID
					AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
					AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
					AndroidJavaClass myAndroidJavaClass = new AndroidJavaClass("com.dramemexltd.unityandroidnativelib.UnityAndroidNativeLib");
					productIsInstalled = myAndroidJavaClass.CallStatic<bool>("IsPackageInstalled", new object[] {bundleID, currentActivity });
					unityPlayer.Dispose();
					currentActivity.Dispose();
					myAndroidJavaClass.Dispose();
#endif
			}
		}
		return productIsInstalled;
	}

	//////////////////////////////////////////////////////////////////////////
	public void LaunchProduct(Dictionary<string, object> product)
	{
		if (IsProductInstalled(product))
		{
			string bundleID;
			if (MathsExtentionScript.TryGetValue<string>(product, bundleIDKey, out bundleID))
			{
				if (!String.IsNullOrEmpty(bundleID))
				{
#if UNITY_ANDROID
					AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
					AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
					AndroidJavaClass myAndroidJavaClass = new AndroidJavaClass("com.dramemexltd.unityandroidnativelib.UnityAndroidNativeLib");
					myAndroidJavaClass.CallStatic<bool>("LaunchPackage", new object[] {bundleID, currentActivity });
					unityPlayer.Dispose();
					currentActivity.Dispose();
					myAndroidJavaClass.Dispose();
#endif
				}
			}
		}
		else
		{
			string url;
			if (MathsExtentionScript.TryGetValue<string>(product, urlKey, out url))
			{
				Application.OpenURL(url);
				FlurryControllerScript.instance.LogEventWithParameters("BannerLink", "URL", url);
			}
		}
	}
	
	//////////////////////////////////////////////////////////////////////////
	public Dictionary<string, object> GetAllProducts()
	{
		return allProductsDict;
	}
	
	//////////////////////////////////////////////////////////////////////////
	public int AnyTokenSpecialsInOtherGames()
	{
		if (!IsConfigFileInDate())
		{
			return 0;
		}
		return tokenSpecialsInOtherGames;
	}
	//////////////////////////////////////////////////////////////////////////
	public int AnyNotificationsInOtherGames()
	{
		if (!IsConfigFileInDate())
		{
			return 0;
		}
		return notificationInOtherGames;
	}

	//////////////////////////////////////////////////////////////////////////
	public Dictionary<string, object> GetCurrentAdProduct()
	{
		return adProduct;
	}
}
