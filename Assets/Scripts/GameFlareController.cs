/*
 * Parents one instance of the flare prefab under each configured container and, while switched on,
 * keeps it a short way from the container toward the main camera, turned to match the camera.
 * prepare fills each entry's flare and renderer and must run before toggle or Update, which read
 * them.
 */
using UnityEngine;

[System.Serializable]
public class GameStopFlare
{
	public Transform container;
	public Transform flare;
	public MeshRenderer renderer;
}

public class GameFlareController : MonoBehaviour {

	public GameStopFlare[] flares;
	public GameObject flarePrefab;
	
	private bool _isOn = false;

	/// <summary>
	/// Creates one flare per entry, parented to that entry's container and starting hidden.
	/// </summary>
	public void prepare ()
	{
		for (int i = 0; i < flares.Length; i++) {
			GameObject flareGO = Instantiate (flarePrefab) as GameObject;

			flares [i].flare = flareGO.transform;
			flares [i].renderer = flareGO.GetComponent<MeshRenderer> ();

			flareGO.transform.SetParent (flares [i].container);
			flares [i].renderer.enabled = false;
		}
	}

	public void toggle (bool isOn)
	{
		// The renderers are updated only when the requested state differs from the current one.
		if (_isOn != isOn) {
			_isOn = isOn;

			foreach (GameStopFlare item in flares) {
				item.renderer.enabled = isOn;
			}
		}
	}

	// Update is called once per frame
	void Update () {
		if (_isOn) {
			foreach (GameStopFlare item in flares) {
				// The flare sits 0.45 units from the container along the direction toward the main
				// camera.
				item.flare.position = item.container.position + ((Camera.main.transform.position - item.container.position).normalized * 0.45f);
				// Pitch and yaw are copied from the camera, and its roll is negated.
				item.flare.eulerAngles = new Vector3 (Camera.main.transform.eulerAngles.x, Camera.main.transform.eulerAngles.y, -Camera.main.transform.eulerAngles.z);
			}
		}
	}
}
