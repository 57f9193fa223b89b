/*
 * Shows the first entry of syncedData.exitApps on an in-world billboard, with its image on the
 * renderer's second material and its name, cut to 25 characters, on a TextMesh. updateTexture runs
 * at Start and whenever SyncedData raises settingsReady or exitAppsChanged. With no entries it
 * hides the billboard and disables its collider. A click opens the entry's URL only in CARSELECT,
 * with the store closed and the camera's yaw strictly between 107 and 247 degrees.
 */
using CyraRex;
using UnityEngine;

public class BillboardController : MonoBehaviour
{
	public GameObject billboard;
	public BoxCollider boxCollider;
	static Texture2D texture;
	static string textureHash = string.Empty;
	public MeshRenderer meshRenderer;
	public TextMesh textMesh;

	void Start()
	{
		updateTexture();
	}

	void OnEnable()
	{
		SyncedData.settingsReady += updateTexture;
		SyncedData.exitAppsChanged += updateTexture;
    }

	void OnDisable(){
		SyncedData.settingsReady -= updateTexture;
		SyncedData.exitAppsChanged -= updateTexture;
	}

	void updateTexture(){
		if (ApplicationController.instance.syncedData.exitApps.Count > 0) {
			// Uses the non-short-circuit |, so both fields are read, and either being null leaves
			// the billboard as it was.
			if (ApplicationController.instance.syncedData.exitApps [0].image == null | ApplicationController.instance.syncedData.exitApps [0].name == null) {
				return;
			}

			if (textureHash != Utilities.md5(ApplicationController.instance.syncedData.exitApps [0].image)) {
				Utilities.loadImageWithCache (ApplicationController.instance.syncedData.exitApps [0].image, this, delegate(Texture2D tex) {
					if (tex != null) {
						meshRenderer.materials [1].mainTexture = tex;
						meshRenderer.materials [1].mainTexture.anisoLevel = 5;
						billboard.SetActive (true);
						boxCollider.enabled = true;
					}
				});
			} else{
				if(texture != null){
					meshRenderer.materials[1].mainTexture = texture;
					billboard.SetActive(true);
					boxCollider.enabled = true;
				}else{
					return;
				}
			}

			// The name is set at once, even while the image is still loading through the callback.
			textMesh.text = ApplicationController.instance.syncedData.exitApps [0].name.Substring (0, Mathf.Min (25, ApplicationController.instance.syncedData.exitApps [0].name.Length));
		} else {
			billboard.SetActive (false);
			boxCollider.enabled = false;
		}
	}
	
	void OnMouseDown()
	{
		if (MenuController.menuState == MenuState.CARSELECT)
		{
			if ((Camera.main.transform.eulerAngles.y > 107.0f) && (Camera.main.transform.eulerAngles.y < 247.0f) && (!StoreController.isOpen))
			{
				Application.OpenURL (ApplicationController.instance.syncedData.exitApps[0].url);
			}
		}
	}
}
