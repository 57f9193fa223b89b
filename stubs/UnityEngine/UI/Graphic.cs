// Stand-in for Unity's UnityEngine.UI graphics: Graphic, UIVertex, Text, Image, RawImage, Shadow (engine not available here).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public struct UIVertex { }

	public abstract class Graphic : UIBehaviour {
		public Color color = Color.white;
		public Material material;

		public RectTransform rectTransform { get { return (RectTransform)transform; } }

		protected virtual void OnFillVBO(List<UIVertex> vbo) { }
	}

	public class Text : Graphic {
		public string text = "";
	}

	public class Image : Graphic {
		public Sprite sprite;
		public float fillAmount = 1f;

		/// <summary>
		/// Empty in this stub, whereas Unity's version resizes the rect to the sprite's native
		/// pixel size.
		/// </summary>
		public void SetNativeSize() { }
	}

	public class RawImage : Graphic {
		public Texture texture;
	}

	public class Shadow : UIBehaviour {
		public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
	}
}
