// Stand-in for the plugin's Android tools class mobi.garnodor.tools.Tools (the connection monitor: always connected).
using com.unity3d.player;

namespace mobi.garnodor.tools {
	public static class Tools {
		public static void enableConnectionMonitor() {
			UnityPlayer.UnitySendMessage("GarnodorManager", "connectivityChanged", "1");
		}

		public static void disableConnectionMonitor() {
		}
	}
}
