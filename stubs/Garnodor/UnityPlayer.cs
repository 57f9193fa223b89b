// Stand-in for Unity's Android class com.unity3d.player.UnityPlayer, through which the plugin answers (UnitySendMessage).
using UnityEngine;

namespace com.unity3d.player {
	public static class UnityPlayer {
		public static AndroidJavaObject currentActivity = new AndroidJavaObject("android.app.Activity");

		public static void UnitySendMessage(string objectName, string methodName, string message) {
			GameObject target = GameObject.Find(objectName);
			if (target != null) target.SendMessage(methodName, message);
		}
	}
}
