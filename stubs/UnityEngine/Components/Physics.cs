// Stand-in for Unity's Rigidbody and colliders (engine not available here).
namespace UnityEngine {
	public class Rigidbody : Component { }

	public class BoxCollider : Component {
		public bool enabled = true;
	}
}
