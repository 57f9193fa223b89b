// Stand-in for the plugin's Android ad-mediation class mobi.garnodor.ads.Mediation (no ad networks here: no interstitial ever loads, banners show nothing).
using com.unity3d.player;

namespace mobi.garnodor.ads {
	public static class Mediation {
		public static void init() {
		}

		public static void createBanner(int placement) {
		}

		public static void destroyBanner() {
		}

		public static void requestInterstitial() {
			UnityPlayer.UnitySendMessage("GarnodorManager", "mediationInterstitialFailed", "");
		}

		public static bool isInterstitialReady() {
			return false;
		}

		public static string loadedInterstitialNetwork() {
			return "";
		}

		public static void displayInterstitial() {
		}
	}
}
