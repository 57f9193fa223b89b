/*
 * Static bridge to an Android ad mediation Java class for banners and interstitials. Each method
 * forwards one static call by name, using a handle that the static constructor creates on first
 * use. A typical interstitial flow requests one, checks IsInterstitialReady, then displays it.
 */
using UnityEngine;

namespace CyraRex
{
	public static class Mediation
	{
		static Mediation()
		{
			pluginClass = new AndroidJavaClass ("mobi.garnodor.ads.Mediation");
		}

		private static AndroidJavaClass pluginClass;

		public static void Init()
		{
			pluginClass.CallStatic ("init");
		}

		public static void CreateBanner(AdPlacement placement)
		{
			// Sends the enum's integer (BottomCenter 0, ShopBanner 1), so the Java side depends on
			// this order.
			pluginClass.CallStatic ("createBanner", (int)placement);
		}

		public static void DestroyBanner()
		{
			pluginClass.CallStatic ("destroyBanner");
		}

		public static void RequestInterstitial()
		{
			pluginClass.CallStatic ("requestInterstitial");
		}

		public static bool IsInterstitialReady()
		{
			return pluginClass.CallStatic<bool> ("isInterstitialReady");
		}

		public static string LoadedInterstitialNetwork()
		{
			return pluginClass.CallStatic<string> ("loadedInterstitialNetwork");
		}

		public static void DisplayInterstitial()
		{
			pluginClass.CallStatic ("displayInterstitial");
		}
	}
}
