// Stand-in for Unity's Animator and Animation (engine not available here): a state's clip only switches on the objects its data names.
namespace UnityEngine {
	public class Animator : Behaviour {
		public string state;
		public System.Collections.Generic.Dictionary<string, string[]> shows = new System.Collections.Generic.Dictionary<string, string[]>();
		public void Play(string stateName) {
			state = stateName;
			string[] paths;
			if (shows.TryGetValue(stateName, out paths))
				foreach (string path in paths) transform.Find(path).gameObject.SetActive(true);
		}
	}

	public class Animation : Behaviour {
		public string state;
		public bool Play(string animation) {
			state = animation;
			return true;
		}
	}
}
