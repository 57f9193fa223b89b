// Stand-in for Unity's Animator and Animation (engine not available here).
namespace UnityEngine {
	public class Animator : Behaviour {
		public string state;
		public void Play(string stateName) { state = stateName; }
	}

	public class Animation : Behaviour {
		public string state;
		public bool Play(string animation) {
			state = animation;
			return true;
		}
	}
}
