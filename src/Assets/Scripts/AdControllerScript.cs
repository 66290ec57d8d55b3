using System;
using UnityEngine;

/// <summary>
/// Persistent singleton that wraps Heyzap banner, interstitial and rewarded video ads. The No Ads
/// flag and DramemexConfigControllerScript settings gate every show call.
/// </summary>
public class AdControllerScript : MonoBehaviour
{
	public bool debugOutput = false;
	
	public static AdControllerScript instance { get; private set; }     //Singleton access

	//Is the banner ad currently enabled?
	private bool bannerAdsEnabled = false;

	//Is this game allowed to show any adverts at all
	private bool suspendAllAdvertising = false;

	//Is a fullscreen ad currently being displayed?
	private bool fullscreenAdDisplaying = false;
	//Is an incentivised ad currently being displayed?
	private bool incentivisedAdDisplaying = false;

	//Are we busy fetching an incentivised ad?
	private bool fetchingIncentivisedAd = false;

	//How many credits to reward the player for watching a video ad
	public int rewardForVideoAd = 20;

	//Default preferences for banner ads
	private Heyzap.HZBannerShowOptions bannerShowOptions = new Heyzap.HZBannerShowOptions();

	// Use this for initialization
	private void Awake()
	{
		// A second copy destroys itself, so the ad flags and listeners live in one instance only.
		if (AdControllerScript.instance != null)
		{
			Destroy(gameObject);
		}
		else
		{
			AdControllerScript.instance = this;

			if (ConfigCommonScript.instance != null)
			{
				// The config value overrides the inspector value only if the config instance
				// already exists at Awake. The reward actually granted comes from VideoReward(),
				// not from this field.
				rewardForVideoAd = ConfigCommonScript.instance.rewardForVideoAd;
			}
			
			DontDestroyOnLoad(gameObject);
		}
	}

	// Use this for initialization
	private void Start()
	{
		Heyzap.HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", Heyzap.HeyzapAds.FLAG_NO_OPTIONS);

		bannerShowOptions.Position = "bottom";

		//Possibly set no ads
		this.SuspendAllAdvertising(SaveDataScript.instance.GetIAPPurchaseItem(EIAPProducts.NoAds));

		///Interstitial ad
		Heyzap.HZInterstitialAd.AdDisplayListener interstitialAdListener = delegate(string adState, string adTag) {
			if (adState.Equals("show")) { fullscreenAdDisplaying = true; }
			if (adState.Equals("hide")) { fullscreenAdDisplaying = false; }

			if (adState.Equals("click")) { FlurryControllerScript.instance.LogEvent("ClickedInterstitialAd"); }
			if (adState.Equals("failed")) { }

			if (adState.Equals("available")) { }
			if (adState.Equals("fetch_failed")) { }
			// Game audio is paused while the ad plays sound and resumed when it ends. Both
			// fullscreen listeners keep this pair.
			if (adState.Equals("audio_starting")) { AudioListener.pause = true; }
			if (adState.Equals("audio_finished")) { AudioListener.pause = false; }
		};
		Heyzap.HZInterstitialAd.SetDisplayListener(interstitialAdListener);

		///Incentivised ad
		Heyzap.HZIncentivizedAd.AdDisplayListener incentivisedAdListener = delegate(string adState, string adTag) {
			if (adState.Equals("show")) { fullscreenAdDisplaying = true; incentivisedAdDisplaying = true;}
			if (adState.Equals("hide")) { fullscreenAdDisplaying = false; incentivisedAdDisplaying = false;}

			// A finished video grants the reward and then prefetches the next one. An incomplete
			// one only prefetches.
			if (adState.Equals("incentivized_result_complete"))
			{
                RewardVideoAd();
				FetchIncentivisedAd();
			}
			if (adState.Equals("incentivized_result_incomplete"))
			{
				FetchIncentivisedAd();
			}

			if (adState.Equals("click")) { FlurryControllerScript.instance.LogEvent("ClickedVideoAd"); }
			if (adState.Equals("failed")) { }

			// Either outcome of a fetch clears the flag. Otherwise FetchIncentivisedAd would never
			// request again.
			if (adState.Equals("available")) { fetchingIncentivisedAd = false; }
			if (adState.Equals("fetch_failed")) { fetchingIncentivisedAd = false; }
			if (adState.Equals("audio_starting")) { AudioListener.pause = true; }
			if (adState.Equals("audio_finished")) { AudioListener.pause = false; }
		};
		Heyzap.HZIncentivizedAd.SetDisplayListener(incentivisedAdListener);
		
		///Banner ad
		Heyzap.HZBannerAd.AdDisplayListener bannerAdListener = delegate(string adState, string adTag) {
			if ("loaded".Equals(adState))
			{
				//If we don't have permission to display banner, hide it right away
				if (suspendAllAdvertising || !DramemexConfigControllerScript.instance.BannerAdsEnabled())
				{
					Heyzap.HZBannerAd.Hide();
				}
			}

			// An error marks the banner as off, so the next EnableBannerAds(true) is not skipped
			// by the unchanged-state check.
			if ("error".Equals(adState)) { bannerAdsEnabled = false; }

			if (adState == "click") { FlurryControllerScript.instance.LogEvent("ClickedBannerAd"); }
		};
		Heyzap.HZBannerAd.SetDisplayListener(bannerAdListener);

		//Disable heyzap logging on live builds
		if (!Debug.isDebugBuild)
		{
			Heyzap.HeyzapAds.HideDebugLogs();
			Heyzap.HeyzapAds.HideThirdPartyDebugLogs();
		}

		// Prefetch only when ads are on at all (AdInterval non-zero) and video ads are enabled.
		if (DramemexConfigControllerScript.instance.AdInterval() != 0 && DramemexConfigControllerScript.instance.VideoAdsEnabled())
		{
			//Grab first rewarded video ad
			FetchIncentivisedAd();
		}
	}
	
	// Update is called once per frame
	private void Update()
	{
		
	}

	private void RewardVideoAd()
	{
		FlurryControllerScript.instance.LogEvent("RewardVideoAd");

		//Give thanks to the player
		GameControllerScript.instance.AwardTokens(DramemexConfigControllerScript.instance.VideoReward(), string.Empty);
	}

	//Enable or disable banner ads
	public void EnableBannerAds(bool enable)
	{
		// Repeated calls with the same value do nothing. The flag records the request even when
		// suspension or config then hides the banner.
		if (enable == bannerAdsEnabled)
		{
			return;
		}

		bannerAdsEnabled = enable;

		if (enable && !suspendAllAdvertising && DramemexConfigControllerScript.instance.BannerAdsEnabled())
		{
			Heyzap.HZBannerAd.ShowWithOptions(bannerShowOptions);
			if (Debug.isDebugBuild && debugOutput) { Debug.Log("HZBannerAd show"); }
		}
		else
		{
			Heyzap.HZBannerAd.Hide();
			if (Debug.isDebugBuild && debugOutput) { Debug.Log("HZBannerAd hide"); }
		}
	}

	//Show an interstitial ad
	public bool DisplayInterstitialAd()
	{
		//If we don't have permission to display this ad, immediately report success
		if (suspendAllAdvertising || DramemexConfigControllerScript.instance.AdInterval() == 0 || !DramemexConfigControllerScript.instance.InterstitialAdsEnabled())
		{
			return true;
		}

		if (Heyzap.HZInterstitialAd.IsAvailable())
		{
			FlurryControllerScript.instance.LogEvent("DisplayInterstitialAd");
			Heyzap.HZInterstitialAd.Show();
			return true;
		}

		// False only when ads are allowed but none is loaded yet, so the caller can try again
		// later.
		return false;
	}

	//Show a rewarded video
	public void DisplayVideoAd()
	{
		// Unlike interstitials, this ignores suspendAllAdvertising, so rewarded videos still play
		// after a No Ads purchase.
		if (DramemexConfigControllerScript.instance.AdInterval() == 0 || !DramemexConfigControllerScript.instance.VideoAdsEnabled())
		{
			return;
		}
		
		FlurryControllerScript.instance.LogEvent("DisplayVideoAd");
		// There is no availability check here. VideoAdReady does that and also starts a fetch.
		Heyzap.HZIncentivizedAd.Show();
	}

	//Is a rewarded video ready to be shown?
	public bool VideoAdReady()
	{
		if (DramemexConfigControllerScript.instance.AdInterval() == 0 || !DramemexConfigControllerScript.instance.VideoAdsEnabled())
		{
			return false;
		}
		// While a video is on screen this reports not ready and starts no fetch.
		if (incentivisedAdDisplaying)
		{
			return false;
		}
		var adReady = Heyzap.HZIncentivizedAd.IsAvailable();
		if (!adReady)
			FetchIncentivisedAd();
		return adReady;
	}

	//Cause a rewarded video to be prefetched
	private void FetchIncentivisedAd()
	{
		// Only one fetch is outstanding at a time. The "available" or "fetch_failed" callback
		// clears the flag.
		if (fetchingIncentivisedAd)
		{
			return;
		}
		fetchingIncentivisedAd = true;
		Heyzap.HZIncentivizedAd.Fetch();
	}

	//Suspend all advertising - used for no-ads IAP
	public void SuspendAllAdvertising(bool suspend)
	{
		// Un-suspending is refused while the No Ads purchase is saved.
		if (!suspend && SaveDataScript.instance.GetIAPPurchaseItem(EIAPProducts.NoAds))
		{
			return;
		}

		suspendAllAdvertising = suspend;

		if (suspendAllAdvertising)
		{
			// bannerAdsEnabled stays true here, so the banner comes back when suspension is
			// lifted.
			if (bannerAdsEnabled)
			{
				Heyzap.HZBannerAd.Hide();
				if (Debug.isDebugBuild && debugOutput) { Debug.Log("HZBannerAd hide"); }
			}
		}
		else
		{
			if (bannerAdsEnabled && DramemexConfigControllerScript.instance.BannerAdsEnabled())
			{
				Heyzap.HZBannerAd.ShowWithOptions(bannerShowOptions);
				if (Debug.isDebugBuild && debugOutput) { Debug.Log("HZBannerAd show"); }
			}
		}
	}

	//Is a fullscreen ad currently being displayed?
	public bool IsDisplayingFullscreenAd()
	{
		return fullscreenAdDisplaying;
	}

}
