// Stand-in for Unity's UnityEngine.GUI: records each OnGUI pass's controls and answers typed clicks (engine not available here).
using System.Collections.Generic;

namespace UnityEngine {
	public class GUI {
		public static List<string> recorded = new List<string>();
		public static Matrix4x4 matrix;
		static string pendingClick;

		public static void BeginFrame() { recorded.Clear(); }

		public static void Click(string label) { pendingClick = label; }

		internal static bool Record(string kind, string text) {
			recorded.Add(kind + " " + text);
			if (kind != "Button" || text != pendingClick) return false;
			pendingClick = null;
			return true;
		}
	}
}
