// Stand-in for the plugin's Android local-notification class mobi.garnodor.notification.Notification (kept by id for the run, never shown).
using System.Collections.Generic;
using UnityEngine;

namespace mobi.garnodor.notification {
	public static class Notification {
		static int lastID;
		static Dictionary<int, string> scheduled = new Dictionary<int, string>();

		public static int scheduleNotification(long delaySeconds, string title, string message, string ticker, string tag, string icon, string extra) {
			lastID++;
			scheduled[lastID] = message;
			Debug.Log("Notification " + lastID + " (" + tag + ") scheduled in " + delaySeconds + " s: " + message);
			return lastID;
		}

		public static void cancelNotification(int id) {
			scheduled.Remove(id);
		}
	}
}
