using UnityEngine;
using System.Collections;

public class IntroController : MonoBehaviour 
{
	public GameObject loading;

	public IntroController() {}

	void Start () 
	{	
		GGAnalytics.instance.SendDesignEvent("Screen:Intro", 1);
		// Advances to the main menu automatically after 15 seconds if Skip is never called.
		StartCoroutine(SkipIntro (15));
	}

	void Update () 
	{
	}

	public void Skip() {
		// A zero delay makes the coroutine advance on the next frame.
		StartCoroutine(SkipIntro (0));
	}

    IEnumerator SkipIntro(float time){
		yield return new WaitForSeconds (time);
		// Clears the flag and shows the loading object before the main menu scene loads.
		DataController.shouldDisplayScenarioVideo = false;
		loading.SetActive(true);
		GGAnalytics.instance.SendDesignEvent("Screen:LoadingGame", 1);
		Application.LoadLevel("mainmenu");
	}
}
