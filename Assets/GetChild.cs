/*
 * Finds a descendant by a chain of names, searching depth-first for each name below the previous
 * match, and returns it or one of its UI components. Object returns null as soon as a name is not
 * found. The typed helpers call GetComponent on that result directly, so their path must exist.
 */
using UnityEngine;
using UnityEngine.UI;

public static class GetChild {
	public static GameObject Object(GameObject root, params string[] path) {
		Transform current = root.transform;
		foreach (string name in path) {
			current = find(current, name);
			if (current == null) {
				return null;
			}
		}
		return current.gameObject;
	}

	public static Text Text(GameObject root, params string[] path) {
		return Object(root, path).GetComponent<Text>();
	}

	public static Image Image(GameObject root, params string[] path) {
		return Object(root, path).GetComponent<Image>();
	}

	public static RawImage RawImage(GameObject root, params string[] path) {
		return Object(root, path).GetComponent<RawImage>();
	}

	public static RectTransform RectTransform(GameObject root, params string[] path) {
		return Object(root, path).GetComponent<RectTransform>();
	}

	/// <summary>
	/// A direct child wins first. Otherwise each child's subtree is searched in hierarchy order, so
	/// when names repeat, the first match in that order is returned.
	/// </summary>
	static Transform find(Transform parent, string name) {
		Transform found = parent.Find(name);
		if (found != null) {
			return found;
		}
		foreach (Transform child in parent) {
			found = find(child, name);
			if (found != null) {
				return found;
			}
		}
		return null;
	}
}
