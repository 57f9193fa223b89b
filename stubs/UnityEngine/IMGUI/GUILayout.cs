// Stand-in for Unity's UnityEngine.GUILayout and GUILayoutOption (engine not available here).
namespace UnityEngine {
	public sealed class GUILayoutOption { }

	public class GUILayout {
		/// <summary>
		/// Does nothing here; Unity confines layout to this rectangle.
		/// </summary>
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }

		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Record("Button", text); }
		public static string TextField(string text, params GUILayoutOption[] options) { GUI.Record("TextField", text); return text; }

		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
	}
}
