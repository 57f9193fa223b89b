/*
 * Android bridge that checks whether an app is installed, launches an app by package name, and
 * shares by email or Twitter. Each method forwards its arguments to a Java static method of the
 * same name. It uses a handle created in the static constructor.
 */
using UnityEngine;

namespace CyraRex
{
	public static class Sharing
	{
		static Sharing()
		{
			pluginClass = new AndroidJavaClass ("mobi.garnodor.sharing.Sharing");
		}

		private static AndroidJavaClass pluginClass;

		public static bool IsAppInstalled(string packageName)
		{
			return pluginClass.CallStatic<bool> ("isAppInstalled", packageName);
		}

		public static void LaunchApp(string packageName)
		{
			pluginClass.CallStatic ("launchApp", packageName);
		}

		public static void EmailInvite(string subject, string text)
		{
			pluginClass.CallStatic ("emailInvite", subject, text);
		}

		public static void TwitterShare(string text, string url)
		{
			pluginClass.CallStatic ("twitterShare", text, url);
		}
	}
}
