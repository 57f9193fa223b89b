// Stand-in for Unity's Light, RenderSettings and lightmap settings (engine not available here).
namespace UnityEngine {
	public enum FogMode { ExponentialSquared = 3 }
	public enum LightmapsMode { Single }

	public class Light : Behaviour { }
	public class LightProbes : Object { }

	public class LightmapData {
		public Texture2D lightmapFar;
	}

	public static class RenderSettings {
		public static bool fog;
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f);
		public static FogMode fogMode = FogMode.ExponentialSquared;
		public static float fogDensity = 0.01f;
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f);
	}

	public static class LightmapSettings {
		public static LightProbes lightProbes;
		public static LightmapsMode lightmapsMode;
		public static LightmapData[] lightmaps = new LightmapData[0];
	}
}
