// Stand-in for the plugin's Android push class mobi.garnodor.push.Push (no push service here: no token ever comes).
namespace mobi.garnodor.push {
	public static class Push {
		public static void init() {
		}
	}
}
