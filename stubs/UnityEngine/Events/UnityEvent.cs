// Stand-in for Unity's UnityEngine.Events.UnityEvent and UnityAction (engine not available here).
using System;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public class UnityEvent {
		/// <summary>
		/// Runtime listeners only; Unity also invokes persistent calls set in the Inspector.
		/// </summary>
		UnityAction calls;

		public void AddListener(UnityAction call) { calls += call; }
		public void RemoveAllListeners() { calls = null; }
		public void Invoke() { if (calls != null) calls(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> {
		UnityAction<T0> calls;

		public void AddListener(UnityAction<T0> call) { calls += call; }
		public void Invoke(T0 arg0) { if (calls != null) calls(arg0); }
	}
}
