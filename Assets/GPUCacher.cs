/*
 * Spawns a copy of an object five units ahead of the main camera for one frame, then destroys it.
 */
using UnityEngine;

public static class GPUCacher {
	public static void cache(GameObject obj) {
		Transform cameraTransform = Camera.main.transform;
		GameObject copy = (GameObject)GameObject.Instantiate(obj, cameraTransform.position + cameraTransform.forward * 5f, cameraTransform.rotation);
		GameObject.Destroy(copy);
	}
}
