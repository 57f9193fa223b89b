/*
 * Drives the race camera every frame. It follows the car, tilts with steering, adds shake and
 * changes field of view with nitro and throttle. changeCamera picks the settings entry matching
 * DataController's camera mode. For FRONT and HOOD it parents the camera to a car pivot, and for
 * other modes it leaves the camera free in the world. It also applies the current weather's fog
 * colour and skybox. Update fills targetPosition, targetRotation and shakePosition, which the
 * intro coroutine (animateCarZ) and shakeCameraAnim also write into. Start needs
 * GameController.carController and LevelController.instance to exist already.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;

public class CameraController : MonoBehaviour {
	#region reference variables
	public AnimationCurve starterAnimationCurve;

	public Camera cam;
	
	[NonSerialized]
	public CameraSettings currentCameraSettings;
	public CameraSettings[] cameraSettings;

    Transform camTransform;
	
	public GameObject skyboxGO;
	#endregion
	

	#region private variables
	/// <summary>
	/// Length of the blend window after an animated camera change; Update's lerp factor (Time.time
	/// - animationStart) / 0.01 reaches 1 after ten milliseconds.
	/// </summary>
	const float animationDuration = 0.01f;

	public float cameraHeight = 9.6f;
	public float cameraAngle = 28f;
	
	// shaking animation
	private Vector3 shakePosition;
	private Vector3 shakeRotation;
    /// <summary>
    /// Added to the z target in BACK, BIRDS and crash framing; animateCarZ eases it from 10 to 0 at
    /// the start of a run.
    /// </summary>
    private float animationZOffset;
    public AnimationCurve cameraShakeCurveX;
    /// <summary>
    /// Replaced in Start by the level's road curve and sampled by the fraction of the level
    /// travelled.
    /// </summary>
    public AnimationCurve cameraShakeCurveY;
    /// <summary>
    /// Cycles from 0 to 1 every ten seconds (0.1 per second) to sample cameraShakeCurveX.
    /// </summary>
    private float shakeAnimationTime;

    /// <summary>
    /// Nonzero only during an animated camera change; Update clears it once animationEnd has
    /// passed.
    /// </summary>
    private float animationStart;
	float animationEnd;

	/// <summary>
	/// Car speed along z, measured from frame to frame; after a crash it keeps the camera coasting
	/// forward.
	/// </summary>
	float cameraSpeed;
	
	CarController carController;
	
	Vector3 oldCarPosition;
	Vector3 carPosition;
	
	Vector3 startingPosition;

    Vector3 targetPosition;
	
	Quaternion targetRotation;
	
	bool cameraAnimated = false;
	
	private float shakeIntensity;
	private float camFieldofView;
	/// <summary>
	/// Smoothed value between -1 and 0.5; it pitches the FRONT and HOOD views and shifts the BACK
	/// and BIRDS views along z.
	/// </summary>
	private float acceleration;
	
	public GameObject waterDrops;
	public GameObject snowDrops;
	public GameObject lightning;

	IEnumerator cameraEnumerator;

    private float totalRoadLenght;
	#endregion
	
	#region singleton
	private static CameraController _instance;
	
	/// <summary>
	/// Found lazily if accessed before Start has assigned it.
	/// </summary>
	public static CameraController instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<CameraController>();
			}
			return _instance;
		}
	}
	#endregion
    private void Start() {
        _instance = this;

        carController = GameController.carController;
        if (DataController.instance.qualityLevel == 0) {
            cam.farClipPlane = 201;
        }
        else {
            cam.farClipPlane = 400;
        }
        cameraShakeCurveY = LevelController.instance.roadCurve;
        totalRoadLenght = LevelController.instance.levelLength;

		changeCamera(false);
		
		// A zero mask means this camera sends mouse events to no layer.
		cam.eventMask = 0;
		
		camTransform = transform;
		startingPosition = camTransform.position;
	}

	/// <summary>
	/// Removing the handlers in OnDisable stops the static events from calling into a disabled
	/// controller.
	/// </summary>
	void OnEnable() {
		InGameController.screenTimerBegan+= screenTimerBegan;
		GameController.gameRestarted += gameRestarted;
		
		DataController.cameraChanged += cameraSettingsChanged;
		DataController.qualityChanged += qualityChanged;
    }

	void OnDisable() {
		InGameController.screenTimerBegan-= screenTimerBegan;
		GameController.gameRestarted -= gameRestarted;
		DataController.cameraChanged -= cameraSettingsChanged;
		DataController.qualityChanged -= qualityChanged;
    }

	/// <summary>
	/// Clearing cameraAnimated lets the next screenTimerBegan play the intro again; a running intro
	/// is stopped.
	/// </summary>
	void gameRestarted() {
		cameraAnimated = false;
		if(cameraEnumerator != null) {
			StopCoroutine(cameraEnumerator);
			cameraEnumerator = null;
		}
	}
	
	public void showLightning(bool state) {
		lightning.SetActive(state);
	}
	
	public void showWaterDrops(bool state) {
		waterDrops.SetActive(state);
	}
	
	public void showSnowDrops(bool state) {
		snowDrops.SetActive(state);
	}
	
	public void cameraSettingsChanged() {
		changeCamera(false);
	}

	public void qualityChanged(int newQuality) {
        if (newQuality == 0) {
            cam.farClipPlane = 201;
        }
        else {
            cam.farClipPlane = 400;
        }
	}
	

	/// <summary>
	/// The loop has no break, so with duplicate modes the last matching entry wins; if none
	/// matches, the previous selection stays.
	/// </summary>
	void changeCamera(bool animate) {
		camTransform = transform;
		
		//changing camera settings to current one from data controller
		foreach(CameraSettings camsett in cameraSettings) {
			if(camsett.mode == DataController.instance.cameraMode) {
				currentCameraSettings = camsett;
			}
		}

		// FRONT and HOOD hide the rider because the camera sits on the car; Update then drives
		// only local position and rotation.
		if(currentCameraSettings.mode == CameraMode.FRONT) {
			camTransform.SetParent(carController.getHeadPivot());
			camTransform.localPosition = new Vector3(0f, -0.18f, -0.2f);
			camTransform.localRotation = Quaternion.identity;
			
			carController.hideRider(true);
		}
		else if(currentCameraSettings.mode == CameraMode.HOOD) {
			camTransform.SetParent(carController.getCamPivot());
			camTransform.localPosition = Vector3.zero;
			camTransform.localRotation = Quaternion.identity;
			
			carController.hideRider(true);
		}
		else if(currentCameraSettings.mode == CameraMode.BACK) {
			camTransform.SetParent(null);
			carController.hideRider(false);
		}
		else {
			camTransform.SetParent(null);
			carController.hideRider(false);
		}
		
		// setting correct fog based on the weather
		WeatherData cWeather = LevelController.instance.getWeatherForType(ApplicationController.currentWeatherType);
		cam.backgroundColor = cWeather.fogColor;
		cWeather.skyLight.parent = skyboxGO.transform;
        cWeather.skyLight.gameObject.SetActive(cWeather.isLightsOpen);

        if (cWeather.skyboxTexture != null) {
            skyboxGO.SetActive(true);
            skyboxGO.GetComponent<MeshRenderer>().material.mainTexture = cWeather.skyboxTexture;
        }
        else {
            skyboxGO.SetActive(false);
        }
        // With animate set, Update blends toward the new view; otherwise the base field of view
        // applies at once.
        if(animate) {
			animationStart = Time.time;
			animationEnd = animationStart + animationDuration;
		}
		else {
			cam.fieldOfView = currentCameraSettings.fov;
		}
	}
	
	/// <summary>
	/// The intro runs once per run and never in multiplayer.
	/// </summary>
	void screenTimerBegan() {
		if(!cameraAnimated && ApplicationController.currentGameType != GameType.Multiplayer) {
			cameraEnumerator = animateCarZ();
			StartCoroutine(cameraEnumerator);
			
			cameraAnimated = true;
		}
	}
	
	IEnumerator animateCarZ() {
		float begin = Time.time;
		
		while(Time.time < begin + 3) {
			
			// The curve eases the 0 to 1 progress over three seconds; a curve value of 0.5 gives
			// an offset of 5.
			float zOffsetEaser = starterAnimationCurve.Evaluate((Time.time-begin)/3);
			animationZOffset = Mathf.Lerp(10,0,zOffsetEaser);
			
			yield return null;
		}
		
		animationZOffset = 0;
		
		cameraEnumerator = null;
	}

    public void shakeCamera(float carSpeed) {
        // Both values scale with speed / 160: at 80 that gives 0.5, so intensity is 0.5 and
        // duration is clamped to 0.4 s.
        var intensity = Mathf.Clamp(carSpeed / 160, 0.1f, 1);
        var duration = Mathf.Clamp(carSpeed / 160, 0.2f, 0.4f);
        StartCoroutine(shakeCameraAnim(intensity, duration));
    }

    /// <summary>
    /// Every 0.04 s it picks a random point within ±0.2 × intensity and slides shakePosition there,
    /// on top of Update's own easing of the same field.
    /// </summary>
    public IEnumerator shakeCameraAnim(float intensity, float duration)
    {
        float endTime = Time.time + duration;
        while(Time.time < endTime)
        {
            Vector3 startPos = shakePosition;
            Vector3 endPos = new Vector3((UnityEngine.Random.Range(-0.2f, 0.2f)) * intensity, (UnityEngine.Random.Range(-0.2f, 0.2f)) * intensity, 0);
            
            float innerEndTime = Time.time + 0.04f;
            while (Time.time < innerEndTime) {
                // The factor rises from 0 to 1 across each 0.04 s window.
                shakePosition = Vector3.Lerp(startPos, endPos, 1f - (innerEndTime - Time.time) / 0.04f);

                yield return new WaitForEndOfFrame();
            }
        }
        shakePosition = Vector3.zero;
    }

	public void resetCamera() {
		camTransform.position = startingPosition;
		animationZOffset = 0;
		changeCamera(false);
	}
	
	void Update() {

        // Wrapping keeps the sample inside the curve's 0 to 1 range.
        shakeAnimationTime += Time.deltaTime * 0.1f;
        if (shakeAnimationTime > 1)
            shakeAnimationTime = 0;

        // Each branch moves acceleration toward a target: nitro toward -1 at twice the rate, gas
        // toward -0.5, brake toward 0.5, and neither toward 0.
        if (GameController.isNitroActive) {
            acceleration = Mathf.Lerp(acceleration, -1, Time.deltaTime * 2);
        }
        else if (InputController.isGasPressed) {
            acceleration = Mathf.Lerp(acceleration, -0.5f, Time.deltaTime);
        }
        else if (InputController.isBrakePressed) {
            acceleration = Mathf.Lerp(acceleration, 0.5f, Time.deltaTime);
        }
        else {
            acceleration = Mathf.Lerp(acceleration, 0, Time.deltaTime);
        }

        if (GameController.isNitroActive) {

            if(currentCameraSettings.mode == CameraMode.FRONT || currentCameraSettings.mode == CameraMode.HOOD) {
                // With nitro at speed 200 in BACK view, intensity is 200 × 0.0003 = 0.06; cockpit
                // views use a third of that.
                shakeIntensity = carController.currentSpeed * 0.0001f;
            }
            else {
                shakeIntensity = carController.currentSpeed * 0.0003f;
            }
			
			camFieldofView = currentCameraSettings.fov + 5;
        }else if (acceleration > 0.5f) {
            shakeIntensity = carController.currentSpeed * 0.0002f;
			
			camFieldofView = currentCameraSettings.fov - 5;
		}
		else {
            shakeIntensity = carController.currentSpeed * 0.0001f;
			
			camFieldofView = currentCameraSettings.fov;
		}
		
		if(carController.carStatus != CarStatus.CRASHED) {
			carPosition = carController.getPosition();
			
			// oldCarPosition comes from the end of the previous Update.
			cameraSpeed = (carPosition.z - oldCarPosition.z) / Time.deltaTime;

			if (currentCameraSettings.mode == CameraMode.FRONT) {
				targetPosition = Vector3.zero;
				
				targetRotation = Quaternion.Euler(acceleration * 5, carController.steeringAngle * 7, carController.steeringAngle * carController.carData.xRotationFactor * 0.5f);
			} else if (currentCameraSettings.mode == CameraMode.HOOD) {
                targetPosition = new Vector3(carController.steeringAngle * 0.1f, 0, 0);
				
				targetRotation = Quaternion.Euler(acceleration * 5, carController.steeringAngle * 7, carController.steeringAngle * carController.carData.xRotationFactor * 0.8f);
			}
            else if (currentCameraSettings.mode == CameraMode.BACK) {
				targetPosition.x = carPosition.x + carController.steeringAngle * 0.1f;
				targetPosition.y = 2;
				// Car z 100, no intro offset, acceleration -0.5 and no lift give 100 - 0.5 - 3 =
				// 96.5, behind the car.
				targetPosition.z = carPosition.z + animationZOffset + acceleration - 3f - carController.frontLiftAngle * 0.5f;
				
				targetRotation = Quaternion.Euler(10 - carController.frontLiftAngle, 0, carController.steeringAngle * -3f);
			}
			else if(currentCameraSettings.mode == CameraMode.BIRDS) {
				targetPosition.x = carPosition.x + carController.steeringAngle * 0.3f;
				targetPosition.y = 3;
				targetPosition.z = carPosition.z + animationZOffset + acceleration - 5f - carController.frontLiftAngle * 0.5f;
				
				// Pitch drops with speed: 19° at 100, down to the 10° floor from 1000.
				targetRotation = Quaternion.Euler(Mathf.Clamp(20 - carController.currentSpeed / 100, 10, 50), 0, carController.steeringAngle * -3f);
			}
		}
		else { // if car is crashed
			if(camTransform.parent != null) {
				camTransform.SetParent(null);
			}
			
			// The camera coasts on the last measured speed, which drops by 30 per second; 60 comes
			// to rest after two seconds.
			carPosition += cameraSpeed * Time.deltaTime * Vector3.forward;
			
			cameraSpeed = Mathf.Max(cameraSpeed - Time.deltaTime * 30, 0);
			
			float addition = 0;
			if(currentCameraSettings.mode == CameraMode.BACK) {
				addition = -3;
			}
			
			if(currentCameraSettings.mode == CameraMode.BIRDS) {
				addition = -5f;
			}
			
			// Height keeps the camera's current value, limited to 0.3–3.
			targetPosition.y = Mathf.Clamp(camTransform.position.y, 0.3f, 3);
			targetPosition.x = carPosition.x;
			targetPosition.z = carPosition.z + animationZOffset + addition;
		}

        // Vertical jitter range is three times the horizontal range.
        shakePosition = Vector3.Lerp(shakePosition, new Vector3((UnityEngine.Random.Range(-shakeIntensity, shakeIntensity)), (UnityEngine.Random.Range(-shakeIntensity * 3, shakeIntensity * 3)), 0), Time.deltaTime * 20);
        // Scaling by timeScale stops the rotation jitter while time is frozen.
        shakeRotation = new Vector3((UnityEngine.Random.Range(-shakeIntensity, shakeIntensity)), (UnityEngine.Random.Range(-shakeIntensity * 0.3f, shakeIntensity * 0.3f)), 0) * Time.timeScale;

        // x comes from the looping curve; y follows the road curve at the car's fraction of the
        // level length, halved.
        Vector3 cameraShake = new Vector3(this.cameraShakeCurveX.Evaluate(shakeAnimationTime), this.cameraShakeCurveY.Evaluate(carController.getPosition().z / totalRoadLenght) * 0.5f, 0) * Time.timeScale;

		// During a blend window, cockpit views only take the shake rotation, and free views lerp
		// toward the targets.
		if(animationStart != 0) {
            if (currentCameraSettings.mode == CameraMode.FRONT || currentCameraSettings.mode == CameraMode.HOOD) {
                camTransform.localEulerAngles = shakeRotation;
            }
            else {
                camTransform.position = Vector3.Lerp(camTransform.position, targetPosition, (Time.time - animationStart) / animationDuration);
                camTransform.rotation = Quaternion.Lerp(camTransform.rotation, targetRotation, (Time.time - animationStart) / animationDuration);
            }
			cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, camFieldofView, (Time.time - animationStart) / animationDuration);

        } else {
            if (currentCameraSettings.mode == CameraMode.FRONT || currentCameraSettings.mode == CameraMode.HOOD) {
                // Cockpit views use a tenth of the shake and free views half.
                camTransform.localPosition = targetPosition + shakePosition * 0.1f + cameraShake;
                camTransform.localRotation = Quaternion.Lerp(camTransform.localRotation, targetRotation, Time.deltaTime * 5);

                camTransform.localEulerAngles += shakeRotation;
            }
            else {
                camTransform.position = targetPosition + shakePosition * 0.5f + cameraShake;
                camTransform.localRotation = Quaternion.Lerp(camTransform.localRotation, targetRotation, Time.deltaTime * 5);

                camTransform.localEulerAngles += shakeRotation * 0.5f;
            }

			cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, camFieldofView, Time.deltaTime * 2);
        }
        
        // Outside a window animationEnd is 0, so both fields are simply set to 0 again.
        if (animationEnd < Time.time) {
            animationStart = 0;
            animationEnd = 0;
        }

        // Stored for the next frame's speed measurement.
        oldCarPosition = carController.getPosition();
        
        // The skybox follows the camera along z, with a different offset for quality 0, which also
        // has the shorter far clip.
        if(DataController.instance.qualityLevel == 0) {
            skyboxGO.transform.position = new Vector3(0, 0, camTransform.position.z - 47);
        }
        else {
            skyboxGO.transform.position = new Vector3(0, 0, camTransform.position.z + 145);
        }
	}


} // class
