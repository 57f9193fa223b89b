// Stand-in for Unity's UnityEngine.UI.ScrollRect and LayoutElement (engine not available here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public class ScrollRect : UIBehaviour {
		public RectTransform content;
		public bool horizontal = true;
		public bool vertical = true;
		public bool inertia = true;
		public Vector2 velocity;
		public float horizontalNormalizedPosition;
		public float verticalNormalizedPosition;
	}

	public class LayoutElement : UIBehaviour {
		public float preferredWidth = -1f;
	}
}
