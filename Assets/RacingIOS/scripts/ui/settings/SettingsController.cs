/*
 * Runs the settings panel. Awake builds lookup tables between the option strings used by the
 * select boxes and their stored values, then fills every control from DataController. display
 * reopens the panel a frame later and syncs the controls again. Each change handler writes the new
 * choice back to DataController or to the localization manager, and reset asks for confirmation
 * before clearing all data and reloading the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles all scripts related to 'Settings' menu.
/// </summary>
public class SettingsController : MonoBehaviour
{
    public GameObject container;
    public GameObject resetButton;
	public Checkbox sfxToggle;
	public Checkbox musicToggle;
    public Toggle speedUnitKMHToggle;
    public Toggle speedUnitMPHToggle;
    public Toggle trafficDirRightToggle;
    public Toggle trafficDirLeftToggle;
	public SelectBox controlList;
	public SelectBox accelerationList;
	public SelectBox qualityList;
	public SelectBox languageList;
    public Slider sensitivitySlider;

    private static SettingsController _instance;
	/// <summary>
	/// The string-to-value tables are filled by hand in Awake, and the reverse tables are built
	/// there by swapping keys and values, so every value must be unique or Add throws.
	/// </summary>
	public Dictionary<string, string> stringToLanguageCodes = new Dictionary<string, string>();
	public Dictionary<string, int> stringToQuality = new Dictionary<string, int>();
    public Dictionary<string, ControlMode> stringToControlModes = new Dictionary<string, ControlMode>();
	public Dictionary<ControlMode, string> controlModesToString = new Dictionary<ControlMode, string>();
	public Dictionary<string, AccelerationMode> stringToAccelerationModes = new Dictionary<string, AccelerationMode>();
	public Dictionary<AccelerationMode, string> accelerationModesToString = new Dictionary<AccelerationMode, string>();
	public Dictionary<string, CameraMode> stringToCameraModes = new Dictionary<string, CameraMode>();
	public Dictionary<CameraMode, string> cameraModesToString = new Dictionary<CameraMode, string>();
	public Dictionary<string, string> languageCodesToString = new Dictionary<string, string>();
	public Dictionary<int, string> qualityToString = new Dictionary<int, string>();
	
	public static SettingsController instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = GameObject.FindObjectOfType<SettingsController>(); 
			}
			return _instance;
		}
	}

	public static bool isOpen
	{
		get
		{
			// Resolves through the lazy instance, so it reports whether the panel's container is
			// active.
			return instance.container.activeSelf;
		}
	}

	void Start()
	{
		_instance = this;
        updateButtons();
    }

    private void updateButtons()
    {
        // The reset option is offered everywhere except during a race.
        if (MenuController.menuState != MenuState.INGAME)
        {
            resetButton.SetActive(true);
        }
        else
        {
            resetButton.SetActive(false);
        }
    }

    public IEnumerator displayDelayed()
	{
		// Showing the panel waits for the end of the frame. The controls are then synced again,
		// because the stored settings may have changed since Awake.
		yield return new WaitForEndOfFrame();
        updateButtons();
        container.SetActive(true);
		sfxToggle.isChecked = DataController.instance.sfxVolume > 0f;
		musicToggle.isChecked = DataController.instance.musicVolume > 0f;
        sensitivitySlider.value = DataController.instance.sensitivity;
        speedUnitKMHToggle.isOn = DataController.instance.speedUnitKMH;
        speedUnitMPHToggle.isOn = !DataController.instance.speedUnitKMH;
        trafficDirRightToggle.isOn = DataController.instance.trafficDirRight;
        trafficDirLeftToggle.isOn = !DataController.instance.trafficDirRight;
        // Each lookup throws if the stored value has no entry in its reverse table.
        controlList.setValue(controlModesToString[DataController.instance.controlMode]);
		accelerationList.setValue(accelerationModesToString[DataController.instance.accelerationMode]);
		languageList.setValue(languageCodesToString[LocalizationManager.CurrentLanguage]);
		qualityList.setValue(qualityToString[DataController.instance.qualityLevel]);
	}

	public static void display()
	{
		// Static, so callers without a reference can open the panel; the coroutine runs on the
		// instance.
		instance.StartCoroutine(instance.displayDelayed());
	}

	public void buttonCloseClicked()
	{
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		hide();
	}

	public void hide()
	{
		container.SetActive(false);
		// Also closes every open dropdown, so none stays expanded behind a hidden panel.
		controlList.close();
		accelerationList.close();
		qualityList.close();
		languageList.close();
	}

	/// <summary>
	/// Sfxs the changed.
	/// </summary>
	/// <param name="isChecked">If set to <c>true</c> is checked.</param>
	public void sfxChanged(bool isChecked)
	{
        // The toggles store only full or muted volume, and any value above 0 shows as checked.
        DataController.instance.sfxVolume = (isChecked == true) ? 1f : 0f;
	}
	
	/// <summary>
	/// Musics the changed.
	/// </summary>
	/// <param name="isChecked">If set to <c>true</c> is checked.</param>
	public void musicChanged(bool isChecked)
	{
        DataController.instance.musicVolume = (isChecked == true) ? 1f : 0f;
	}

    /// <summary>
    /// Sensitivity level change.
    /// </summary>
    /// <param name="newSensitivity">New sensitivity value</param>
    public void sensitivityChanged(float newSensitivity)
    {
        DataController.instance.sensitivity = newSensitivity;
    }
	
	/// <summary>
	/// Languages the changed.
	/// </summary>
	/// <param name="newLanguage">New language.</param>
	public void languageChanged(string newLanguage)
	{
        // Language names map to themselves, so the chosen option is used directly as the language.
        LocalizationManager.CurrentLanguage = stringToLanguageCodes[newLanguage];
	}

    /// <summary>
    /// Speed unit change
    /// </summary>
    /// <param name="newUnit">New unit</param>
    public void speedUnitChanged(bool newUnit)
    {
        // true stores km/h and false stores mph, the same reading displayDelayed uses to set the
        // two toggles.
        DataController.instance.speedUnitKMH = newUnit;
    }

    /// <summary>
    /// Traffic direction change.
    /// </summary>
    /// <param name="newDir">New direction</param>
    public void trafficDirChanged(bool newDir)
    {
        DataController.instance.trafficDirRight = newDir;
    }

    /// <summary>
    /// Qualities the changed.
    /// </summary>
    /// <param name="newQuality">New quality.</param>
    public void qualityChanged(string newQuality)
	{
        // Acts only when the choice differs from the stored level. The same index is passed to
        // Unity's quality settings, so their order must match low 0 to ultra 3.
        if (DataController.instance.qualityLevel != stringToQuality[newQuality])
        {
            DataController.instance.qualityLevel = stringToQuality[newQuality];
            QualitySettings.SetQualityLevel(stringToQuality[newQuality]);

            // The shader LOD cap is 200 for low, 250 for medium and 500 for high or ultra.
            if (stringToQuality[newQuality] == 0)
            {
                Shader.globalMaximumLOD = 200;
            }
            else if (stringToQuality[newQuality] == 1)
            {
                Shader.globalMaximumLOD = 250;
            }
            else
            {
                Shader.globalMaximumLOD = 500;
            }
        }
	}

	/// <summary>
	/// Controls the changed.
	/// </summary>
	/// <param name="newControl">New control.</param>
	public void controlChanged(string newControl)
	{
        DataController.instance.controlMode = stringToControlModes[newControl];
	}
	
	/// <summary>
	/// Cameras the changed.
	/// </summary>
	/// <param name="newCamera">New camera.</param>
	public void cameraChanged(string newCamera)
	{
        // The option string "helmet" maps to CameraMode.FRONT.
        DataController.instance.cameraMode = stringToCameraModes[newCamera];
	}
	
	/// <summary>
	/// Accelerations the changed.
	/// </summary>
	/// <param name="newAcceleration">New acceleration.</param>
	public void accelerationChanged(string newAcceleration)
	{
        DataController.instance.accelerationMode = stringToAccelerationModes[newAcceleration];
	}

	/// <summary>
	/// Handler for reset button click.
	/// </summary>
	public void buttonResetGameClicked()
	{
        // The menu music stops before the confirmation appears. Cancel has no action; the reset
        // button clears all saved data and reloads the "scenario" scene.
        MenuSoundController.stopMenuMusic();
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		PopupController.display(ScriptLocalization.warning, ScriptLocalization.everythingwillbedeleted);
		PopupController.addButton(ScriptLocalization.cancel, null, PopupButtonColor.GRAY);
		PopupController.addButton(ScriptLocalization.reset, delegate{
			DataController.instance.clearAll();
            Application.LoadLevel("scenario");
        }, PopupButtonColor.YELLOW);
	}
	
	void Awake()
	{
        // These tables must exist before display or any change handler runs, because those look
        // values up here.
        stringToControlModes.Add("gyro", ControlMode.GYROSCOPE);
        stringToControlModes.Add("buttons", ControlMode.BUTTONS);
        stringToControlModes.Add("wheel", ControlMode.STEERING_WHEEL);
        stringToControlModes.Add("joystick", ControlMode.JOYSTICK);
        
        stringToAccelerationModes.Add("manuel", AccelerationMode.MANUEL);
        stringToAccelerationModes.Add("auto", AccelerationMode.AUTO);

        stringToCameraModes.Add("top", CameraMode.TOP);
		stringToCameraModes.Add("helmet", CameraMode.FRONT);
		stringToCameraModes.Add("hood", CameraMode.HOOD);
		stringToCameraModes.Add("back", CameraMode.BACK);

		// The language table is filled before sorting, and the sort only affects the order the
		// options appear in.
		List<string> languages = LocalizationManager.GetAllLanguages();
        foreach (string language in languages)
        {
            stringToLanguageCodes.Add(language, language);
        }
        languages.Sort();
		languageList.options = languages;
		
		stringToQuality.Add("low", 0);
        stringToQuality.Add("medium", 1);
        stringToQuality.Add("high", 2);
        stringToQuality.Add("ultra", 3);

        // Reverse tables let the saved enum or int be shown as its option string.
        foreach (KeyValuePair<string, ControlMode> pair in stringToControlModes)
        {
            controlModesToString.Add(pair.Value, pair.Key);
        }
		
		foreach (KeyValuePair<string, AccelerationMode> pair in stringToAccelerationModes)
		{
			accelerationModesToString.Add(pair.Value, pair.Key);
		}
		
		foreach (KeyValuePair<string, CameraMode> pair in stringToCameraModes)
		{
			cameraModesToString.Add(pair.Value, pair.Key);
		}
		
		foreach (KeyValuePair<string, string> pair in stringToLanguageCodes)
		{
			languageCodesToString.Add(pair.Value, pair.Key);
		}
		
		foreach (KeyValuePair<string, int> pair in stringToQuality)
		{
			qualityToString.Add(pair.Value, pair.Key);
		}
		
		// First sync of the controls with stored settings; displayDelayed repeats this each time
		// the panel opens.
		sfxToggle.isChecked = DataController.instance.sfxVolume > 0f;
		musicToggle.isChecked = DataController.instance.musicVolume > 0f;
        sensitivitySlider.value = DataController.instance.sensitivity;
        controlList.setValue(controlModesToString[DataController.instance.controlMode]);
        accelerationList.setValue(accelerationModesToString[DataController.instance.accelerationMode]);
        languageList.setValue(languageCodesToString[LocalizationManager.CurrentLanguage]);
		qualityList.setValue(qualityToString[DataController.instance.qualityLevel]);
        speedUnitKMHToggle.isOn = DataController.instance.speedUnitKMH;
        speedUnitMPHToggle.isOn = !DataController.instance.speedUnitKMH;
        trafficDirRightToggle.isOn = DataController.instance.trafficDirRight;
        trafficDirLeftToggle.isOn = !DataController.instance.trafficDirRight;
	}
}
