/*
 * Same capture tool as Studio but for tire models, loaded from Resources/Tires/<name>/model and
 * polled in Update. Each capture renders the main camera at twice the screen size. It writes the
 * PNG as icon.png in that tire's own folder, overwriting any earlier icon there.
 */
using UnityEngine;
using System.IO;

public class TireStudio : MonoBehaviour {
		
	public string[] cars;
	public int current;
	
	GameObject carGO;
	bool takeScreen;
	
	void Start(){
		show ();
	}
	
	void show(){
		if(carGO != null){
			Destroy(carGO);
		}
		
		carGO = Instantiate (Resources.Load ("Tires/"+ cars[current] + "/model") as GameObject) as GameObject;
		carGO.transform.SetParent (GameObject.Find ("carPos").transform);
		carGO.transform.localPosition = Vector3.zero;
		carGO.transform.localEulerAngles = Vector3.zero;
	}
	
	void Update(){
		if (Input.GetKeyUp (KeyCode.Space)) {
			takeScreenShot();
		}
		if(Input.GetKeyUp(KeyCode.RightArrow)){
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
		// ReadPixels reads from the active render texture, so it must stay this one until the
		// pixels are copied.
		RenderTexture.active = rt;
		Camera.main.Render();
		
		screenShot = new Texture2D(Screen.width * 2, Screen.height * 2, TextureFormat.RGBA32, false);
		screenShot.ReadPixels(new Rect(0, 0, Screen.width * 2, Screen.height * 2), 0, 0, false);
		RenderTexture.active = null;
		
		Camera.main.targetTexture = null;
		Destroy(rt);
		byte[] bytes = screenShot.EncodeToPNG();
		Destroy(screenShot);
		File.WriteAllBytes("Assets/Resources/Tires/" + cars[current] + "/icon.png", bytes);
	}
	
	void OnPostRender(){
		if (takeScreen) {
			takeScreen =false;
			takeScreenShot();
		}
	}
}
