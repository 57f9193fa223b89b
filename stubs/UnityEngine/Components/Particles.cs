// Stand-in for Unity's ParticleSystem (engine not available here).
namespace UnityEngine {
	public class ParticleSystem : Component {
		public float startSpeed = 5f, emissionRate = 10f;

		public void Play(bool withChildren = true) { }
		public void Stop(bool withChildren = true) { }
	}
}
