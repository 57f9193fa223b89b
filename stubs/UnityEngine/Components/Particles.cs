// Stand-in for Unity's ParticleSystem (engine not available here).
namespace UnityEngine {
	public class ParticleSystem : Component {
		public float startSpeed = 5f, emissionRate = 10f;
		public bool isPlaying { get; private set; }

		public void Play(bool withChildren = true) { playing(withChildren, true); }
		public void Stop(bool withChildren = true) { playing(withChildren, false); }

		void playing(bool withChildren, bool value) {
			foreach (ParticleSystem p in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }) p.isPlaying = value;
		}
	}
}
