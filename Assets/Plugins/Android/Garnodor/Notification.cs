/*
 * Schedules and cancels local notifications through an Android Java class. The delay is in
 * seconds. scheduleNotification returns whatever int the Java side reports, and cancelNotification
 * takes an int id.
 */
using UnityEngine;

namespace CyraRex
{
	public static class Notification
	{
		static Notification()
		{
			pluginClass = new AndroidJavaClass ("mobi.garnodor.notification.Notification");
		}

		private static AndroidJavaClass pluginClass;

		public static int scheduleNotification(long delaySeconds, string title, string message, string ticker, string tag, string icon, string extra)
		{
			return pluginClass.CallStatic<int> ("scheduleNotification", delaySeconds, title, message, ticker, tag, icon, extra);
		}

		public static void cancelNotification(int id)
		{
			pluginClass.CallStatic ("cancelNotification", id);
		}
	}
}
