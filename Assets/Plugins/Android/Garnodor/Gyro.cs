/*
 * Maintains a device rotation from native gyro readings that GarnodorManager events relay. On
 * Android, the static constructor subscribes to both events, calls the native init and treats a
 * non-negative return as the starting orientation. Each reading is corrected by a fixed -90° X
 * offset and an orientation-dependent Z turn.
 */
using UnityEngine;

namespace CyraRex
{
	public static class Gyro
	{
		private static AndroidJavaClass pluginClass;
		public static Quaternion rotation;
		public static Quaternion orientationMultiplier;
		private static Quaternion initialRotation = Quaternion.Euler(new Vector3(-90, 0, 0));

		static Gyro()
		{

			if (Application.platform == RuntimePlatform.Android)
			{
				GarnodorManager.gyroChangedEvent += gyroChanged;
				GarnodorManager.gyroOrientationChangedEvent += gyroOrientationChanged;
				pluginClass = new AndroidJavaClass ("mobi.garnodor.tools.Gyro");
				int ret = pluginClass.CallStatic<int>("init");
				if(ret >= 0) gyroOrientationChanged((Orientation)ret);
				
			}
		}

		private static void gyroOrientationChanged(Orientation newOrientation)
		{
			// Rotation90 needs no Z correction, Rotation270 turns 180°, Rotation180 turns -90°,
			// and every other value turns 90°.
			switch (newOrientation)
			{
			case Orientation.Rotation90:
				orientationMultiplier = Quaternion.Euler (0f, 0f, 0f);
				break;
			case Orientation.Rotation270:
				orientationMultiplier = Quaternion.Euler (0f, 0f, 180f);
				break;
			case Orientation.Rotation180:
				orientationMultiplier = Quaternion.Euler (0f, 0f, -90f);
				break;
			default:
				orientationMultiplier = Quaternion.Euler (0f, 0f, 90f);
				break;
			}
		}

		public static bool isSuppported
		{
			get
			{
				// Returns false off Android without touching pluginClass, which is only created on
				// Android.
				if (Application.platform != RuntimePlatform.Android) return false;
				return pluginClass.CallStatic<bool> ("isSupported");
			}
		}

		private static void gyroChanged(Quaternion rot)
		{
			// For example, with Rotation90 the multiplier is identity, so rotation is the native
			// reading with the -90° X tilt undone.
			rotation = Quaternion.Inverse(initialRotation) * rot * orientationMultiplier;
		}
	}

}
