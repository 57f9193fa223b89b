// Stand-in for Unity's UnityEngine.iOS.Device (engine not available here).
namespace UnityEngine.iOS {
	public static class Device { }
}
