/*
 * Turns touch UI, keyboard, gamepad and device tilt into shared static driving state (a steering
 * angle in -1..1 plus gas and brake flags), and passes UI button presses on as static events that
 * other controllers handle. Awake copies the control mode, acceleration mode and sensitivity from
 * DataController. Start and later DataController change events call
 * enableSelectedControlGameObject, which shows the matching ControlModeMapping layout and hides
 * the others. UI callbacks set pressed flags, and Update reads them each frame for the current
 * control mode to ease the steering angle and, in AUTO acceleration, hold gas. The file also shows
 * or hides the pause, exit, camera, nitro and front-lift buttons and fills the nitro bar.
 */
using UnityEngine;

using System;

using System.Collections;

using UnityEngine.UI;

using UnityEngine.EventSystems;



public class InputController : MonoBehaviour

{

	public Transform carContainerTransform;

	public Transform carBodyTransform;

	public ControlMode controlMode;

	public AccelerationMode accelerationMode;

	/// <summary>
	/// Searched by enableSelectedControlGameObject for an entry whose control and acceleration
	/// modes both match. Every other entry's rootGO is deactivated. If several entries match, each
	/// one is activated and the last one becomes currentMapping.
	/// </summary>
	public ControlModeMapping[] controlModeMappings;

	/// <summary>
	/// gasPressed and gasReleased use its gasSprite with no null check, while the brake methods
	/// accept a null brakeSprite.
	/// </summary>
	public ControlModeMapping currentMapping;

	public Color barFullColor = new Color(72f, 157f, 36f);

	public Color barHalfColor = new Color(72f, 157f, 36f);

	public Color barEmptyColor = new Color(72f, 157f, 36f);

	/// <summary>
	/// Static, so it is read without an instance. It stays within -1..1 because of the clamps in
	/// steerDragged and the gyroscope path, and because the other modes only ease it toward targets
	/// in that range.
	/// </summary>
	public static float steeringAngle;

	/// <summary>
	/// Intermediate target used only in BUTTONS mode. Update moves it toward -1 or 1 while a side
	/// is held and back toward 0 at five times that rate once released; steeringAngle then lerps
	/// toward it.
	/// </summary>
	public static float steeringTemp;

	/// <summary>
	/// Overwritten in Awake and by sensitivityChanged. It scales drag steering, the joystick and
	/// gyroscope easing, and the button steering rate.
	/// </summary>
	private float sensitivity = 6.0f;

	public static bool isGasPressed;

	public static bool isBrakePressed;

	private static bool isSteerPressed;

	private static bool isSteerLeftPressed;

	private static bool isSteerRightPressed;

	public GameObject frontLiftButtonGO;

	public GameObject nitroButtonGO;

	public GameObject cameraButtonGO;

	public GameObject pauseButtonGO;

	public GameObject exitButtonGO;

	public GameObject exitButtonConfirmationGO;

	public Image nitroBar;

	private static InputController _instance;

	/// <summary>
	/// Lazy lookup: if Awake has not yet stored an instance, FindObjectOfType searches the scene
	/// and returns null when there is none. Awake replaces the stored value with itself.
	/// </summary>
	public static InputController instance

	{
        get
        {
            if (_instance == null)
            {
                _instance = (InputController)(FindObjectOfType(typeof(InputController)));
            }
            
            return _instance;
        }

    }

	/// <summary>
	/// Static events, so subscribers are not tied to an InputController instance. Every raise site
	/// checks for null first, so having no subscriber is allowed.
	/// </summary>
	public static event frontLiftPressedHandler frontLiftPressed;

	public static event frontLiftReleasedHandler frontLiftReleased;

	public static event nitroPressedHandler nitroPressed;

	public static event nitroReleasedHandler nitroReleased;

	public static event pausePressedHandler pausePressed;

	public static event resumePressedHandler resumePressed;

	public static event nextPressedHandler nextPressed;

	public static event settingsPressedHandler settingsPressed;

	public static event restartPressedHandler restartPressed;

	public static event homePressedHandler homePressed;

	public static event highScoresPressedHandler highScoresPressed;

	public static event garagePressedHandler garagePressed;

	/// <summary>
	/// Settings are read here so the modes are already set when Start calls
	/// enableSelectedControlGameObject.
	/// </summary>
	private void Awake()
	{
        _instance = this;
		controlMode = DataController.instance.controlMode;
		accelerationMode = DataController.instance.accelerationMode;
		this.sensitivity = DataController.instance.sensitivity;
	}

	private void Start()
	{
        enableSelectedControlGameObject();
		// In multiplayer the pause button is swapped for the exit button; pauseClicked then treats
		// taps as exit requests.
		if (ApplicationController.currentGameType == GameType.Multiplayer)
		{
            pauseButtonGO.SetActive(false);
            exitButtonGO.SetActive(true);
		}
	}

	/// <summary>
	/// Each subscription has a matching removal in OnDisable, so a disabled controller stops
	/// reacting to the settings, tutorial and timer events.
	/// </summary>
	private void OnEnable()
	{
		DataController.controlChanged += controlOrAccelerationChanged;
		DataController.accelerationChanged += controlOrAccelerationChanged;
		DataController.sensitivityChanged += sensitivityChanged;
		TutorialController.tutorialVisibilityChanged += tutorialVisibilityChanged;
		InGameController.screenTimerBegan += screenTimerBegan;
		InGameController.screenTimerEnded += screenTimerEnded;
	}

	private void OnDisable()
	{
		DataController.controlChanged -= controlOrAccelerationChanged;
		DataController.accelerationChanged -= controlOrAccelerationChanged;
		DataController.sensitivityChanged -= sensitivityChanged;
		TutorialController.tutorialVisibilityChanged -= tutorialVisibilityChanged;
		InGameController.screenTimerBegan -= screenTimerBegan;
		InGameController.screenTimerEnded -= screenTimerEnded;
	}

	/// <summary>
	/// Cycles BACK, HOOD, FRONT, TOP, then back to BACK; any other camera mode also falls through
	/// to BACK.
	/// </summary>
	public void toggleCamera()
	{
		if (DataController.instance.cameraMode == CameraMode.BACK)
		{
			DataController.instance.cameraMode = CameraMode.HOOD;
		}
		else if (DataController.instance.cameraMode == CameraMode.HOOD)
		{
			DataController.instance.cameraMode = CameraMode.FRONT;
		}
		else if (DataController.instance.cameraMode == CameraMode.FRONT)
		{
			DataController.instance.cameraMode = CameraMode.TOP;
		}
		else
		{
			DataController.instance.cameraMode = CameraMode.BACK;
		}
	}

	private void controlOrAccelerationChanged()
	{
		controlMode = DataController.instance.controlMode;
		accelerationMode = DataController.instance.accelerationMode;
		this.enableSelectedControlGameObject();
	}

	private void sensitivityChanged(float newSensitivity)
	{
		sensitivity = newSensitivity;
	}

	private void enableSelectedControlGameObject()
	{
		// Both flags are cleared before switching layouts so a gas or brake held on the old layout
		// does not stay latched.
		InputController.isGasPressed = false;
		InputController.isBrakePressed = false;
		foreach (ControlModeMapping mapping in controlModeMappings)
		{
			if (controlMode == mapping.controlMode && accelerationMode == mapping.accelerationMode)
			{
				currentMapping = mapping;
				if (mapping.rootGO != null)
				{
					mapping.rootGO.SetActive(true);
				}
			}
			else if (mapping.rootGO != null)
			{
				mapping.rootGO.SetActive(false);
			}
		}
		// Both helpers show their button only when the player's car has upgradedNitro above zero.
		showNitroButton(true);
		showFrontLiftButton(true);
	}

	public void gasPressed()
	{
		InputController.isGasPressed = true;
		// Pressing dims the gas image to 40% opacity; releasing restores full opacity.
		currentMapping.gasSprite.color = new Color(1f, 1f, 1f, 0.4f);
	}

	public void gasReleased()
	{
		InputController.isGasPressed = false;
		currentMapping.gasSprite.color = new Color(1f, 1f, 1f, 1f);
	}

	public void brakePressed()
	{
		InputController.isBrakePressed = true;
		if (currentMapping.brakeSprite != null)
		{
			currentMapping.brakeSprite.color = new Color(1f, 1f, 1f, 0.4f);
		}
	}

	public void brakeReleased()
	{
		InputController.isBrakePressed = false;
		if (currentMapping.brakeSprite != null)
		{
			currentMapping.brakeSprite.color = new Color(1f, 1f, 1f, 1f);
		}
	}

	/// <summary>
	/// Used by STEERING_WHEEL mode: while this flag is false, Update recenters steeringAngle.
	/// </summary>
	public void steerPressed(bool isPressed)
	{
		InputController.isSteerPressed = isPressed;
	}

	public void steerLeftPressed(bool isPressed)
	{
		InputController.isSteerLeftPressed = isPressed;
	}

	public void steerRightPressed(bool isPressed)
	{
		InputController.isSteerRightPressed = isPressed;
	}

	public void steerDragged(BaseEventData pData)
	{
		// Horizontal drag is normalised by screen width. Example: on a 1000-pixel-wide screen with
		// sensitivity 6, a 50-pixel drag adds 50/1000*2*6 = 0.6, so about 83 pixels sweep the
		// angle from 0 to 1.
		InputController.steeringAngle = Mathf.Clamp(InputController.steeringAngle + ((PointerEventData)pData).delta.x / (float)Screen.width * 2f * sensitivity, -1f, 1f);
	}

	/// <summary>
	/// Outside multiplayer the pause button is hidden while a screen timer runs and shown again in
	/// screenTimerEnded.
	/// </summary>
	private void screenTimerBegan()
	{
		if (ApplicationController.currentGameType != GameType.Multiplayer)
		{
			pauseButtonGO.SetActive(false);
		}
	}

	private void screenTimerEnded()
	{
		if (ApplicationController.currentGameType != GameType.Multiplayer)
		{
			pauseButtonGO.SetActive(true);
		}
	}

    /// <summary>
    /// After 3 seconds this hides the exit confirmation and brings back the camera button. Each tap
    /// that opens the confirmation starts one of these.
    /// </summary>
    private IEnumerator disableexitButtonConfirmationGO()
    {
        yield return new WaitForSeconds(3);
        exitButtonConfirmationGO.SetActive(false);
        cameraButtonGO.SetActive(true);
    }

	/// <summary>
	/// In multiplayer the button acts as a two-tap exit. The first tap shows the confirmation and
	/// hides the camera button for 3 seconds, and a second tap while it is visible goes home.
	/// Otherwise pausing needs a visible pause button and a car that has not crashed.
	/// </summary>
	public void pauseClicked()
	{
		if (ApplicationController.currentGameType == GameType.Multiplayer)
        {
            if (exitButtonConfirmationGO.activeInHierarchy)
            {
                homeClicked();
            }
            else
            {
                exitButtonConfirmationGO.SetActive(true);
                cameraButtonGO.SetActive(false);
                StartCoroutine(disableexitButtonConfirmationGO());
            }
            return;
        }
        // Escape in Update also routes here, so a hidden pause button (tutorial, screen timer, or
        // already paused) blocks keyboard pausing too.
        if(!pauseButtonGO.activeSelf)
        {
            return;
        } 
		if (GameController.carController.carStatus == CarStatus.CRASHED)
		{
			return;
		}
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		// The button is hidden before pausePressed fires, so a repeated click or Escape press
		// stops at the activeSelf check instead of pausing twice.
		pauseButtonGO.SetActive(false);
		if (pausePressed != null)
		{
			pausePressed();
		}
	}

	/// <summary>
	/// Like the other menu handlers below, this plays the UI click sound and then raises its event
	/// if anything is subscribed.
	/// </summary>
	public void homeClicked()
	{
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		if (homePressed != null)
		{
			homePressed();
		}
	}

	public void nextClicked()
	{
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		if (nextPressed != null)
		{
			nextPressed();
		}
	}

	public void resumeClicked()
	{
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		if (resumePressed != null)
		{
			resumePressed();
		}
	}

	public void settingsClicked()
	{
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		if (settingsPressed != null)
		{
			settingsPressed();
		}
	}

	public void highScoresClicked()
	{
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		if (highScoresPressed != null)
		{
			highScoresPressed();
		}
	}

	public void garageClicked()
	{
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		if (garagePressed != null)
		{
			garagePressed();
		}
	}

	public void restartClicked()
	{
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		if (restartPressed != null)
		{
			restartPressed();
		}
	}

	/// <summary>
	/// The front-lift and nitro handlers play no sound. In JOYSTICK mode Update also calls them for
	/// keyboard and gamepad buttons.
	/// </summary>
	public void frontLiftPointerDown()
	{
		if (frontLiftPressed != null)
		{
			frontLiftPressed();
		}
	}

	public void frontLiftPointerUp()
	{
		if (frontLiftReleased != null)
		{
			frontLiftReleased();
		}
	}

	public void nitroPointerDown()
	{
		if (nitroPressed != null)
		{
			nitroPressed();
		}
	}

	public void nitroPointerUp()
	{
		if (nitroReleased != null)
		{
			nitroReleased();
		}
	}

	/// <summary>
	/// EMPTY restores the pause button. The FRONTLIFT step hides pause and leaves the front-lift
	/// button as it is. Every other step hides pause and asks for the front-lift button.
	/// </summary>
	private void tutorialVisibilityChanged(TutorialStep step)
    {
        if(step == TutorialStep.EMPTY)
		{
            pauseButtonGO.SetActive(true);
            showFrontLiftButton(true);
        }
        else if (step == TutorialStep.FRONTLIFT)
		{
            pauseButtonGO.SetActive(false);
        }
        else
		{
            pauseButtonGO.SetActive(false);
            showFrontLiftButton(true);
        }
	}
    
    /// <summary>
    /// Visibility is gated on the car's upgradedNitro, the same value as the nitro button. With it
    /// at 0 the button is hidden whatever state is passed.
    /// </summary>
    void showFrontLiftButton(bool state)
    {
        CarData currentCar = ApplicationController.getCarWithModel(ApplicationController.playerCar);
        if (currentCar.upgradedNitro > 0f)
        {
            frontLiftButtonGO.SetActive(state);
        }
        else
        {
            frontLiftButtonGO.SetActive(false);
        }
    }
    
    void showNitroButton(bool state)
    {
        CarData currentCar = ApplicationController.getCarWithModel(ApplicationController.playerCar);
        if (currentCar.upgradedNitro > 0f)
        {
            nitroButtonGO.SetActive(state);
        }
        else
        {
            nitroButtonGO.SetActive(false);
        }
    }

	private void Update()
	{
        // Escape or gamepad button 9 acts on the first open overlay in this order: tutorial,
        // racing UI, settings, game over (goes home), pause (resumes). When none is open it tries
        // to pause.
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.JoystickButton9))
		{
			if (TutorialController.isOpen)
			{
				TutorialController.closeActiveTutorial();

            }
			else if (RacingUIController.isOpen)
			{
				RacingUIController.instance.buttonContinueClicked();
			}
			else if (SettingsController.isOpen)
			{
				SettingsController.instance.hide();
			}
			else if (GameOverController.isOpen)
			{
				homeClicked();
			}
            else if (PauseController.isOpen)
            {
                resumeClicked();
            }
            else
			{
				pauseClicked();
			}
		}
		if (controlMode == ControlMode.JOYSTICK)
		{
			// JOYSTICK mode covers keyboard and gamepad. Steering eases toward the Horizontal axis
			// by 2*sensitivity*deltaTime per frame, e.g. 0.2 of the remaining gap per frame at
			// sensitivity 6 and 60 fps.
			InputController.steeringAngle = Mathf.Lerp(InputController.steeringAngle, Input.GetAxis("Horizontal"), 2f * this.sensitivity * Time.deltaTime);
			if (Input.GetKeyDown(KeyCode.C) || Input.GetKeyDown(KeyCode.JoystickButton8))
			{
				toggleCamera();
			}
			if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.JoystickButton0))
			{
				frontLiftPointerDown();
			}
			if (Input.GetKeyUp(KeyCode.Space) || Input.GetKeyUp(KeyCode.JoystickButton0))
			{
				frontLiftPointerUp();
			}
			if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift) || Input.GetKeyDown(KeyCode.JoystickButton2))
			{
				nitroPointerDown();
			}
			if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift) || Input.GetKeyUp(KeyCode.JoystickButton2))
			{
				nitroPointerUp();
			}
			// Gas and brake are rewritten every frame here. AUTO keeps gas on; otherwise they
			// follow the Up and Down arrows or gamepad buttons 3 and 1.
			if (this.accelerationMode == AccelerationMode.AUTO || Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.JoystickButton3))
			{
				InputController.isGasPressed = true;
			}
			else
			{
				InputController.isGasPressed = false;
			}
			if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.JoystickButton1))
			{
				InputController.isBrakePressed = true;
			}
			else
			{
				InputController.isBrakePressed = false;
			}
		}
		else if (controlMode == ControlMode.GYROSCOPE)
		{
			// Tilt is scaled by sensitivity*0.6 and clamped. At sensitivity 6 a sideways reading
			// of about 0.28 g already gives full lock; the angle then closes 20*deltaTime of the
			// gap per frame.
			float targetAngle = Mathf.Clamp(Input.acceleration.x * this.sensitivity * 0.6f, -1f, 1f);
			steeringAngle = Mathf.Lerp(steeringAngle, targetAngle, Time.deltaTime * 20f);
			// In the touch and tilt modes AUTO only sets gas; it is never cleared here, so manual
			// gas depends on gasPressed and gasReleased.
			if (accelerationMode == AccelerationMode.AUTO)
			{
				isGasPressed = true;
			}
		}
		else if (controlMode == ControlMode.BUTTONS)
		{
			// Left wins if both sides are held.
			if (isSteerLeftPressed)
			{
				steeringTemp = Mathf.MoveTowards(steeringTemp, -1f, sensitivity * Time.deltaTime);
			}
			else if (isSteerRightPressed)
			{
				steeringTemp = Mathf.MoveTowards(steeringTemp, 1f, sensitivity * Time.deltaTime);
			}
			else
			{
				// Recentering is five times faster than steering out. At sensitivity 6, going from
				// 0 to full lock takes 1/6 s, while returning from 1 to 0 takes about 0.03 s.
				steeringTemp = Mathf.MoveTowards(steeringTemp, 0f, sensitivity * Time.deltaTime * 5f);
			}
			steeringAngle = Mathf.Lerp(steeringAngle, steeringTemp, sensitivity * Time.deltaTime);
			if (accelerationMode == AccelerationMode.AUTO)
			{
				isGasPressed = true;
			}
		}
		else if (controlMode == ControlMode.STEERING_WHEEL)
		{
			// The wheel sets the angle through steerDragged. When released it recenters at a fixed
			// 5 units per second, reaching 0 from 1 in 0.2 s whatever the sensitivity.
			if (!isSteerPressed)
			{
				steeringAngle = Mathf.MoveTowards(steeringAngle, 0f, 5f * Time.deltaTime);
			}
			if (accelerationMode == AccelerationMode.AUTO)
			{
				isGasPressed = true;
			}
		}
		if (nitroBar != null)
		{
			// Treats 8 as a full nitro time. The color parameter nitroTimeLeft*2/8-1 stays at or
			// below 0 up to 4 (half color) and reaches 1 at 8 (full color); Color.Lerp clamps it.
			nitroBar.fillAmount = GameController.nitroTimeLeft / 8f;
			nitroBar.color = Color.Lerp(barHalfColor, barFullColor, GameController.nitroTimeLeft * 2f / 8f - 1f);
		}
	}



	

	/// <summary>
	/// Parameterless handler types for the static events declared above.
	/// </summary>
	public delegate void frontLiftPressedHandler();



	public delegate void frontLiftReleasedHandler();



	public delegate void garagePressedHandler();



	public delegate void highScoresPressedHandler();



	public delegate void homePressedHandler();



	public delegate void nextPressedHandler();



	public delegate void nitroPressedHandler();



	public delegate void nitroReleasedHandler();



	public delegate void pausePressedHandler();



	public delegate void restartPressedHandler();



	public delegate void resumePressedHandler();



	public delegate void settingsPressedHandler();

}

/// <summary>
/// Inspector entry that links a control and acceleration mode pair to the UI root to show and to
/// the gas and brake images that press tinting changes. brakeSprite may be left empty.
/// </summary>
[Serializable]

public class ControlModeMapping
{
	public string id;

	public ControlMode controlMode;

	public GameObject rootGO;

	public AccelerationMode accelerationMode;

	public Image gasSprite;

	public Image brakeSprite;
}
