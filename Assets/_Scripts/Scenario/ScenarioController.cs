/*
 * Runs a cutscene: Start sets shader globals, plays the first animation with music and fades in
 * from black. Escape or endScenario triggers, only once, a second animation 0.2 seconds later with
 * another fade-in. The fades are coroutines that move the black overlay's alpha and the car audio
 * volume in opposite directions. goToMenu shows a loading object and loads the main menu.
 */
using UnityEngine;
using System.Collections;

public class ScenarioController : MonoBehaviour 
{
	public GameObject sceneContainer;
	public GameObject loadingGO;

	public GameObject cinematicTop;
	public GameObject cinematicBottom;

	public UnityEngine.UI.Image blackScreen;

	public Animation anim;
	public AudioSource carAudio;
	public AudioSource music;

	public Cubemap ambientReflection;

    private bool scenarioEnded;

    /// <summary>
    /// Found by search if accessed before Awake assigns it.
    /// </summary>
    private static ScenarioController _instance;
    
    public static ScenarioController instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<ScenarioController>();

            return _instance;
        }
    }

    void Awake()
    {
        _instance = this;
        QualitySettings.SetQualityLevel(DataController.instance.qualityLevel);
    }

	void Start () 
	{
		Shader.SetGlobalTexture("_ReflectionTex", ambientReflection);

		Shader.SetGlobalFloat("_Lights", 1.0f);
		Shader.SetGlobalFloat("_TrafficLights", 1.0f);
        
		DataController.shouldDisplayScenarioVideo = false;

		// Starts fully black so the first frame of openScreen fades from opaque.
		blackScreen.color = new Color(0f, 0f, 0f, 1f);

        startScenario();

        GGAnalytics.instance.SendDesignEvent("Screen:Video", 1f);
	}
    
	void Update () 
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            endScenario();
        }
	}

	public void startScenario()
	{
		sceneContainer.SetActive(true);

		anim.Play("scenario_1");

		music.Play();

		openScreen(1f);
	}

	public void openScreen(float duration)
	{
		StartCoroutine(openScreenCoroutine(duration));
	}

	/// <summary>
	/// Alpha goes from 1 to 0 over duration while car audio rises to 0.6; halfway, alpha is 0.5 and
	/// volume 0.3. A duration of 0 or less skips the loop and sets the end state at once.
	/// </summary>
	IEnumerator openScreenCoroutine(float duration)
	{
		float timer = duration;

		while (timer > 0)
		{
			yield return new WaitForEndOfFrame();

			float value = timer / duration;
			
			blackScreen.color = new Color(0f, 0f, 0f, value);
			carAudio.volume = (1 - value) * 0.6f;

			timer -= Time.deltaTime;
		}

		blackScreen.color = new Color(0f, 0f, 0f, 0f);
		carAudio.volume = 0.6f;
	}

	public void hideScreen(float duration)
	{
		StartCoroutine(hideScreenCoroutine(false, duration));
	}

	/// <summary>
	/// Reverse of the fade-in: alpha rises to 1 and volume falls to 0, and isBusted also shows the
	/// cinematic bars at the end.
	/// </summary>
	IEnumerator hideScreenCoroutine(bool isBusted, float duration)
	{
		float timer = duration;
		
		while (timer > 0)
		{
			yield return new WaitForEndOfFrame();
			
			float value = (duration - timer) / duration;

			blackScreen.color = new Color(0f, 0f, 0f, value);
			carAudio.volume = (1 - value) * 0.6f;

			timer -= Time.deltaTime;
		}

		blackScreen.color = new Color(0f, 0f, 0f, 1f);
		carAudio.volume = 0f;

        if (isBusted)
        {
            cinematicTop.SetActive(true);
            cinematicBottom.SetActive(true);
        }
	}

	public void endScenario()
	{
        // The guard makes repeated Escape presses trigger the ending only once.
        if (!scenarioEnded)
        {
            scenarioEnded = true;
		    Invoke("playerBusted", 0.2f);
        }
	}

	void playerBusted()
	{
		anim.Play("scenario_2");
        
		openScreen(1f);
	}
	
	public void goToMenu()
	{
		loadingGO.SetActive(true);
		Application.LoadLevel("mainmenu");	
	}
}
