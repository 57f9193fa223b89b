// Stand-in for Unity's Rigidbody and colliders (engine not available here).
namespace UnityEngine {
	public class Rigidbody : Component { }

	public class Collider : Component {
		public bool enabled = true;
	}

	public class BoxCollider : Collider { }
}
