/*
 * Scene tool that shows one car prefab at a time under the object named carPos and saves
 * screenshots. Space captures the main camera at twice the screen size, and the right arrow
 * advances to the next name in cars, wrapping to the first.
 */
using UnityEngine;
using System.IO;

public class Studio : MonoBehaviour {

	public string[] cars;
	public int current;

	GameObject carGO;
	bool takeScreen;

	void Start(){
		show ();
	}

	void show(){
		if (carGO != null) {
			Destroy (carGO);
		}

		// Loaded from Resources/Cars, then given the first available color, decal folder "0" and a
		// default tire, with its game shadow hidden.
		carGO = Instantiate (Resources.Load ("Cars/" + cars [current]) as GameObject) as GameObject;
		CarController cc = carGO.GetComponent<CarController> ();
		CarDecal cd = new CarDecal ();
		cd.folder = "0";
		CarTire ct = new CarTire ();
		cc.setColor (cc.carData.availableColors [0]);
		cc.setDecal (cd);
		cc.setTires (ct);
		cc.shadowGameTransform.gameObject.SetActive (false);
		carGO.transform.SetParent (GameObject.Find ("carPos").transform);
		carGO.transform.localPosition = Vector3.zero;
		carGO.transform.localEulerAngles = Vector3.zero;
	}

	void LateUpdate(){
		if (Input.GetKeyUp (KeyCode.Space)) {
			takeScreenShot ();
		}
		if (Input.GetKeyUp (KeyCode.RightArrow)) {
			// Wraps around: with three cars, current 2 becomes 0.
			current = (current + 1) % cars.Length;
			show ();
		}
	}

	void takeScreenShot(){
		RenderTexture rt;
		Texture2D screenShot;

		rt = new RenderTexture(Screen.width * 2, Screen.height * 2, 32);
		rt.antiAliasing = 8;

		Camera.main.targetTexture = rt;
		Camera.main.Render();

		RenderTexture.active = rt;

		screenShot = new Texture2D(Screen.width * 2, Screen.height * 2, TextureFormat.RGBA32, false);
		screenShot.ReadPixels(new Rect(0, 0, Screen.width * 2, Screen.height * 2), 0, 0, false);
		screenShot.Apply();

		RenderTexture.active = null;

		Camera.main.targetTexture = null;
		Destroy(rt);
		
		byte[] bytes = screenShot.EncodeToPNG();
		Destroy(screenShot);
		// A relative path, resolved against the process working directory.
		File.WriteAllBytes("ScreenShot.png", bytes);

		Debug.Log ("ScreenShot saved to Project folder (ScreenShot.png)");
	}
	
	void OnPostRender(){
		if (takeScreen) {
			takeScreen =false;
			takeScreenShot();
		}
	}
}
