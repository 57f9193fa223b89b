// Stand-in for Unity's UnityEngine.Random (engine not available here).
namespace UnityEngine {
	public static class Random {
		static int currentSeed;
		/// <summary>
		/// Seed 0 repeats each run; Unity seeds randomly.
		/// </summary>
		static System.Random generator = new System.Random(0);

		public static int seed {
			get { return currentSeed; }
			set { currentSeed = value; generator = new System.Random(value); }
		}

		public static int Range(int min, int max) => min + (int)(generator.NextDouble() * (max - min));
		public static float Range(float min, float max) => min + (max - min) * (generator.Next(0x1000001) / 16777216f);
	}
}
