// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredInt and ObscuredFloat (values kept plain).
using System;

namespace CodeStage.AntiCheat.ObscuredTypes {
	[Serializable]
	public struct ObscuredInt {
		/// <summary>
		/// Held plainly here; the real type keeps it encrypted.
		/// </summary>
		private int value;

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt { value = value }; }
		public static implicit operator int(ObscuredInt obscured) { return obscured.value; }
	}

	[Serializable]
	public struct ObscuredFloat {
		private float value;

		public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat { value = value }; }
		public static implicit operator float(ObscuredFloat obscured) { return obscured.value; }
	}
}
