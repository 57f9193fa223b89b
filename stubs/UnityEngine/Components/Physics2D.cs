// Stand-in for Unity's 2D colliders: box triggers report OnTriggerEnter2D/OnTriggerExit2D when their world boxes start or stop overlapping (engine not available here).
namespace UnityEngine {
	public class BoxCollider2D : Behaviour {
		public bool isTrigger;
		public Vector2 offset;
		public Vector2 size = new Vector2(1, 1);

		internal Rect box {
			get {
				Vector3 c = transform.TransformPoint(new Vector3(offset.x, offset.y, 0));
				Vector3 s = transform.lossyScale;
				float w = Mathf.Abs(size.x * s.x), h = Mathf.Abs(size.y * s.y);
				return new Rect(c.x - w / 2, c.y - h / 2, w, h);
			}
		}
	}
}
