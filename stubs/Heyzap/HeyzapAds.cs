// Stand-in for the Heyzap ads SDK: no ad network; an ad that is shown is printed and its listener hears "show", the
// result and "hide" at once. Interstitials are ready once the SDK is started (Heyzap fetches them itself), a rewarded
// video once it is fetched, and a banner reports "loaded" when it is shown.
using System;

namespace Heyzap
{
	public static class HeyzapAds
	{
		public const int FLAG_NO_OPTIONS = 0;

		internal static bool started = false;

		public static void Start(string publisherId, int options)
		{
			started = true;
			Console.WriteLine("[heyzap] started");
		}

		public static void HideDebugLogs()
		{
			// The stand-in has no debug log of its own
		}

		public static void HideThirdPartyDebugLogs()
		{
		}
	}

	public class HZBannerShowOptions
	{
		public string Position;
	}

	public static class HZInterstitialAd
	{
		public delegate void AdDisplayListener(string state, string tag);

		static AdDisplayListener listener;

		public static void SetDisplayListener(AdDisplayListener newListener)
		{
			listener = newListener;
		}

		public static bool IsAvailable()
		{
			return HeyzapAds.started;
		}

		public static void Show()
		{
			if (!IsAvailable())
			{
				listener?.Invoke("failed", "default");
				return;
			}
			Console.WriteLine("[heyzap] interstitial ad shown");
			listener?.Invoke("show", "default");
			listener?.Invoke("hide", "default");
		}
	}

	public static class HZIncentivizedAd
	{
		public delegate void AdDisplayListener(string state, string tag);

		static AdDisplayListener listener;
		static bool available = false;

		public static void SetDisplayListener(AdDisplayListener newListener)
		{
			listener = newListener;
		}

		public static void Fetch()
		{
			available = true;
			Console.WriteLine("[heyzap] rewarded video fetched");
			listener?.Invoke("available", "default");
		}

		public static bool IsAvailable()
		{
			return available;
		}

		public static void Show()
		{
			if (!available)
			{
				listener?.Invoke("failed", "default");
				return;
			}
			available = false;
			Console.WriteLine("[heyzap] rewarded video shown and watched to the end");
			listener?.Invoke("show", "default");
			listener?.Invoke("incentivized_result_complete", "default");
			listener?.Invoke("hide", "default");
		}
	}

	public static class HZBannerAd
	{
		public delegate void AdDisplayListener(string state, string tag);

		static AdDisplayListener listener;

		public static void SetDisplayListener(AdDisplayListener newListener)
		{
			listener = newListener;
		}

		public static void ShowWithOptions(HZBannerShowOptions options)
		{
			Console.WriteLine("[heyzap] banner ad shown at " + options.Position);
			listener?.Invoke("loaded", "default");
		}

		public static void Hide()
		{
			Console.WriteLine("[heyzap] banner ad hidden");
		}
	}
}
