// Stand-in for Unity's UnityEngine.Matrix4x4 (engine not available here).
using System;

namespace UnityEngine {
	[Serializable]
	public struct Matrix4x4 {
		/// <summary>
		/// Lacks m30, m31 and m32 of Unity's sixteen elements.
		/// </summary>
		public float m00, m10, m20, m01, m11, m21, m02, m12, m22, m03, m13, m23, m33;

		public static Matrix4x4 Scale(Vector3 v) => new Matrix4x4 { m00 = v.x, m11 = v.y, m22 = v.z, m33 = 1f };
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) {
			Vector3 c0 = q * new Vector3(s.x, 0f, 0f), c1 = q * new Vector3(0f, s.y, 0f), c2 = q * new Vector3(0f, 0f, s.z);
			return new Matrix4x4 { m00 = c0.x, m10 = c0.y, m20 = c0.z, m01 = c1.x, m11 = c1.y, m21 = c1.z, m02 = c2.x, m12 = c2.y, m22 = c2.z, m03 = pos.x, m13 = pos.y, m23 = pos.z, m33 = 1f };
		}
	}
}
