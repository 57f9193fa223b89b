/*
 * On Start, hands every object in preloadObjs to GPUCacher.cache.
 */
using UnityEngine;

public class AssetGPULoader : MonoBehaviour {

	public GameObject[] preloadObjs;

	void Start () {
		foreach(GameObject obj in this.preloadObjs){
			GPUCacher.cache(obj);
		}
	}
}
