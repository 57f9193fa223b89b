// Stand-in for Unity's Screen, SleepTimeout, QualitySettings, SystemInfo, TouchScreenKeyboard and iPhoneGeneration (engine not available here).
using System;

namespace UnityEngine {
	public enum iPhoneGeneration { }

	public static class Screen {
		/// <summary>
		/// These are fixed sizes that scripts can assign here; in Unity both are read-only and
		/// report the actual screen.
		/// </summary>
		public static int width = 1280, height = 720;
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout {
		public const int NeverSleep = -1, SystemSetting = -2;
	}

	public static class QualitySettings {
		static int level;
		public static void SetQualityLevel(int index) { level = index; }
	}

	public static class SystemInfo {
		public static bool supportsAccelerometer => true;
		public static int processorCount => Environment.ProcessorCount;
		public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
	}

	public class TouchScreenKeyboard { }
}
