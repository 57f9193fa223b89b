/*
 * Wraps a native Android analytics class, reached through AndroidJavaClass, for screens, events,
 * transactions, purchases and custom dimensions. The static constructor binds the class and calls
 * its init once, before any member is first used. Most logging calls first read the PlayerPrefs
 * key firstlaunch_check_version and do nothing while it is missing, because the default "-" is
 * treated as unset.
 */
using UnityEngine;
using System.Collections;

namespace CyraRex
{
	public static class Analytics
	{
		static Analytics()
		{
			pluginClass = new AndroidJavaClass ("mobi.garnodor.tracking.Analytics");
			pluginClass.CallStatic ("init");
		}

		private static AndroidJavaClass pluginClass;

		/// <summary>
		/// Each read rebinds pluginClass to a fresh handle on the same native class, and later
		/// logging calls then use that handle.
		/// </summary>
		public static string AdvertisingID {
			get {
				pluginClass = new AndroidJavaClass ("mobi.garnodor.tracking.Analytics");
				return pluginClass.CallStatic<string> ("getAdvertisingID");
			}
		}

		public static bool IsOnline
		{
			get {
				pluginClass = new AndroidJavaClass ("mobi.garnodor.tracking.Analytics");
				return pluginClass.CallStatic<bool> ("isOnline");
			}
		}

		public static void LogScreen(string screenName)
		{
			string activated = PlayerPrefs.GetString("firstlaunch_check_version", "-");

			// A stored value of exactly "-" looks the same as no value, so it also suppresses
			// logging.
			if(activated == "-")
				return;

			pluginClass.CallStatic ("logScreen", screenName);
		}

		public static void LogEvent(string category, string action, string label)
		{
			string activated = PlayerPrefs.GetString("firstlaunch_check_version", "-");

			if(activated == "-")
				return;

			pluginClass.CallStatic ("logEvent", category, action, label);
		}

		public static void LogItem(string orderID, string storeName, double revenue, string currencyCode, string itemName, string sku)
		{
			string activated = PlayerPrefs.GetString("firstlaunch_check_version", "-");

			if(activated == "-")
				return;

			pluginClass.CallStatic ("logTransaction", orderID, storeName, revenue, currencyCode, itemName,sku);
		}

		/// <summary>
		/// Unlike the other logging calls, this one sends whatever firstlaunch_check_version holds.
		/// </summary>
		public static void trackPurchase(string sku, double price, string currency)
		{
			pluginClass.CallStatic ("trackPurchase", sku, price, currency);
		}

		public static void SetDimension(Hashtable dimensions)
		{
			string activated = PlayerPrefs.GetString("firstlaunch_check_version", "-");

			if(activated == "-")
				return;

			// Each entry becomes its own setDimension call, and one submitDimension follows them.
			// An empty table sends only the submit, and a null table throws at foreach.
			foreach(DictionaryEntry a in dimensions)
			{
				pluginClass.CallStatic ("setDimension", a.Key, a.Value);
			}

			pluginClass.CallStatic ("submitDimension");
		}

		public static void SetDimension(int dimensionID, string dimensionValue)
		{
						string activated = PlayerPrefs.GetString("firstlaunch_check_version", "-");
			
						if(activated == "-")
							return;

			pluginClass.CallStatic ("setDimension", dimensionID, dimensionValue);
			pluginClass.CallStatic ("submitDimension");
		}
	}
}
