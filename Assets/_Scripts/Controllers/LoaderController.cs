/*
 * Startup loader. It keeps the screen awake, applies the saved quality level and a shader LOD cap
 * (200 for level 0, 250 for level 1, 500 otherwise), and waits one second. It then loads either
 * the scenario video scene or the main menu, and sends an analytics event naming the chosen one.
 */
using System.Collections;
using UnityEngine;


public class LoaderController : MonoBehaviour

{

	private IEnumerator Start()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
        QualitySettings.SetQualityLevel(DataController.instance.qualityLevel);
        
        if (DataController.instance.qualityLevel == 0)
        {
            Shader.globalMaximumLOD = 200;
        }
        else
        if (DataController.instance.qualityLevel == 1)
        {
            Shader.globalMaximumLOD = 250;
        }
        else
        {
            Shader.globalMaximumLOD = 500;
        }

        yield return new WaitForSeconds(1f);
       
       
        if(DataController.shouldDisplayScenarioVideo)
        {
            GGAnalytics.instance.SendDesignEvent("Screen:LoadingVideo", 1f);
            Application.LoadLevel("scenario");
        }
        else
        {
            GGAnalytics.instance.SendDesignEvent("Screen:LoadingGame", 1f);
            Application.LoadLevel("mainmenu");
        }
       
    }

}
