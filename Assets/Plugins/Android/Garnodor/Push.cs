/*
 * Calls init on the Android push class, disposing the class handle straight after.
 */
using UnityEngine;

namespace CyraRex
{
	public static class Push
	{
		public static void init()
		{
			using (AndroidJavaClass pluginClass = new AndroidJavaClass ("mobi.garnodor.push.Push"))
			{
				pluginClass.CallStatic ("init");
			}
		}
	}
}
