// Stand-in for Unity's UnityEngine.Rect (engine not available here).
using System;

namespace UnityEngine {
	[Serializable]
	public struct Rect {
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public Vector2 min => new Vector2(x, y);
		public Vector2 max => new Vector2(x + width, y + height);
		public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);

		public bool Overlaps(Rect other) => other.max.x > x && other.x < max.x && other.max.y > y && other.y < max.y;
	}
}
