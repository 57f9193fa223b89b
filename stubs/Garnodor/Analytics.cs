// Stand-in for the plugin's Android tracking class mobi.garnodor.tracking.Analytics (no Android here; logs instead of sending).
using UnityEngine;

namespace mobi.garnodor.tracking {
	public static class Analytics {
		public static void init() {
			Debug.Log("Analytics: init");
		}

		public static string getAdvertisingID() {
			return "38400000-8cf0-11bd-b23e-10b96e40000d";
		}

		public static bool isOnline() {
			return true;
		}

		public static void logScreen(string screenName) {
			Debug.Log("Analytics: screen " + screenName);
		}

		public static void logEvent(string category, string action, string label) {
			Debug.Log("Analytics: event " + category + " / " + action + " / " + label);
		}

		public static void logTransaction(string orderID, string storeName, double revenue, string currencyCode, string itemName, string sku) {
			Debug.Log("Analytics: transaction " + orderID + " " + sku + " " + revenue + " " + currencyCode);
		}

		public static void trackPurchase(string sku, double price, string currency) {
			Debug.Log("Analytics: purchase " + sku + " " + price + " " + currency);
		}

		public static void setDimension(object dimension, object value) {
			Debug.Log("Analytics: dimension " + dimension + " = " + value);
		}

		public static void submitDimension() {
			Debug.Log("Analytics: dimensions submitted");
		}
	}
}
