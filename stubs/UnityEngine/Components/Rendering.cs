// Stand-in for Unity's renderers, materials, shaders, meshes, cameras, GL, Gizmos and TextMesh (engine not available here).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Renderer : Component {
		public bool enabled = true;
		public Material[] sharedMaterials = { new Material() };
		bool instanced;

		/// <summary>
		/// Unity reports whether any camera sees the renderer; here this is true for any enabled
		/// renderer on an active object.
		/// </summary>
		public bool isVisible => enabled && gameObject.activeInHierarchy;
		public Material sharedMaterial => sharedMaterials[0];
		public Material material => materials[0];
		public Material[] materials {
			get {
				if (!instanced) {
					sharedMaterials = Array.ConvertAll(sharedMaterials, m => new Material(m) { name = m.name + " (Instance)" });
					instanced = true;
				}
				return sharedMaterials;
			}
		}
	}

	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }

	public class TrailRenderer : Renderer {
		public float time = 5f;
	}

	public class Material : Object {
		public Shader shader = new Shader();
		public int renderQueue = 2000;
		Dictionary<int, object> values = new Dictionary<int, object>();

		internal Material() { }
		public Material(Material source) {
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			values = new Dictionary<int, object>(source.values);
		}

		public Color color { get => values.TryGetValue(Shader.PropertyToID("_Color"), out object c) ? (Color)c : Color.white; set => SetColor("_Color", value); }
		public Texture mainTexture { get => values.TryGetValue(Shader.PropertyToID("_MainTex"), out object t) ? (Texture)t : null; set => SetTexture("_MainTex", value); }
		public void SetColor(string property, Color value) { values[Shader.PropertyToID(property)] = value; }
		public void SetFloat(string property, float value) { SetFloat(Shader.PropertyToID(property), value); }
		public void SetFloat(int id, float value) { values[id] = value; }
		public void SetTexture(string property, Texture value) { values[Shader.PropertyToID(property)] = value; }
	}

	public class Shader : Object {
		static Dictionary<string, int> ids = new Dictionary<string, int>();
		static Dictionary<int, object> globals = new Dictionary<int, object>();
		public static int globalMaximumLOD = int.MaxValue;

		/// <summary>
		/// Any name yields a new Shader here, while Unity returns null when no shader of that name
		/// exists.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
		public static int PropertyToID(string name) {
			if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
			return id;
		}
		public static void SetGlobalFloat(string name, float value) { SetGlobalFloat(PropertyToID(name), value); }
		public static void SetGlobalFloat(int id, float value) { globals[id] = value; }
		public static void SetGlobalTexture(string name, Texture value) { globals[PropertyToID(name)] = value; }
		public static void WarmupAllShaders() { }
	}

	public struct Bounds {
		public Vector3 size;
	}

	public class Mesh : Object {
		public Bounds bounds;
	}

	public class MeshFilter : Component {
		public Mesh sharedMesh = new Mesh();
	}

	public class Camera : Behaviour {
		public float fieldOfView = 60f, farClipPlane = 1000f;
		public Color backgroundColor;
		public int eventMask = -1;
		public RenderTexture targetTexture { get; set; }

		public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

		/// <summary>
		/// Draws nothing here; in Unity this renders the camera's view, into targetTexture when one
		/// is set.
		/// </summary>
		public void Render() { }

		float height(float depth) => depth * Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
		float aspect => (float)Screen.width / Screen.height;

		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = height(p.z);
			return new Vector3(p.x / (h * aspect) / 2f + 0.5f, p.y / h / 2f + 0.5f, p.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position) {
			float h = height(position.z);
			return transform.position + transform.rotation * new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
	}

	public static class GL {
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
	}

	public static class Gizmos {
		public static Color color;
		public static Matrix4x4 matrix;
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public class TextMesh : Component {
		public string text;
	}
}
