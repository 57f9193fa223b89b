// Stand-in for the plugin's Android sharing class mobi.garnodor.sharing.Sharing (no other apps installed here).
namespace mobi.garnodor.sharing {
	public static class Sharing {
		public static bool isAppInstalled(string packageName) {
			return false;
		}

		public static void launchApp(string packageName) {
		}

		public static void emailInvite(string subject, string text) {
		}

		public static void twitterShare(string text, string url) {
		}
	}
}
