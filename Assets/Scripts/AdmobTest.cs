/*
 * Test screen whose buttons drive CyraRex.Mediation ad calls and which logs the network an
 * interstitial click came from. The click listener is added in OnEnable and removed in OnDisable,
 * so a disabled object stops receiving the static event.
 */
using CyraRex;
using UnityEngine;

public class AdmobTest : MonoBehaviour
{
	void OnEnable() {
		GarnodorManager.mediationInterstitialClickedEvent += GarnodorManagerOnMediationInterstitialClickedEvent;
	}

	void OnDisable() {
		GarnodorManager.mediationInterstitialClickedEvent -= GarnodorManagerOnMediationInterstitialClickedEvent;
	}

	private void GarnodorManagerOnMediationInterstitialClickedEvent (string networkName)
	{
		Debug.Log ("Clicked: " + networkName);
	}

	void OnGUI() {
		// Scales a 480×400 virtual layout to fill the screen; on a 960×800 screen, for example,
		// both factors are 2.
		Matrix4x4 matrix = Matrix4x4.Scale(new Vector3(Screen.width/480f,Screen.height/400f, 1f));
		GUI.matrix = matrix;

		
		GUILayout.BeginArea(new Rect(48, 40, 384, 400));
		if(GUILayout.Button("Init", GUILayout.ExpandWidth(true))) {
			CyraRex.Mediation.Init();
		}
		
		if(GUILayout.Button("Create banner")) {
			CyraRex.Mediation.CreateBanner(AdPlacement.BottomCenter);
		}
		if(GUILayout.Button("Destroy Banner")) {
			CyraRex.Mediation.DestroyBanner();
		}
		
		
		
		if(GUILayout.Button("Request Interstitial")) {
			CyraRex.Mediation.RequestInterstitial();
		}
		if(GUILayout.Button("Display Interstitial")) {
			CyraRex.Mediation.DisplayInterstitial();
		}
		GUILayout.EndArea();
}
}
