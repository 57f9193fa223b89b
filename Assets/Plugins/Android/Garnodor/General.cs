/*
 * Puts text on the Android clipboard through the native tools class, disposing the Java handle
 * after each call.
 */
using UnityEngine;

namespace CyraRex
{
	public class General
	{
		public General ()
		{
		}

		public static void setClipboard(string text)
		{
			using (AndroidJavaClass pluginClass = new AndroidJavaClass ("mobi.garnodor.tools.General"))
			{
				pluginClass.CallStatic ("setClipboard", text);
			}
		}
	}
}
