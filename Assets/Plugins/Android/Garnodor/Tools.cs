/*
 * Turns the Android side's connection monitor on or off through a Java class handle created on
 * first use.
 */
using UnityEngine;

namespace CyraRex
{
	public static class Tools
	{
		static Tools()
		{
			pluginClass = new AndroidJavaClass ("mobi.garnodor.tools.Tools");
		}

		private static AndroidJavaClass pluginClass;

		public static void enableConnectionMonitor()
		{
			pluginClass.CallStatic ("enableConnectionMonitor");
		}

		public static void disableConnectionMonitor()
		{
			pluginClass.CallStatic ("disableConnectionMonitor");
		}
	}
}
