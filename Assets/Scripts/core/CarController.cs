/*
 * Runs one car in the race scene, either the local player or a multiplayer opponent. The static
 * factories instantiate a car prefab and then call prepareForGame, which derives the gear speed
 * thresholds, spawns muzzle and exhaust effects and attaches an IK-driven rider. Each frame,
 * Update sends a player car through UpdatePlayer, which turns input into speed, gear, RPM, body
 * tilt and position. An opponent car goes through UpdateOpponent, which interpolates between
 * received position samples. Both paths end in setDrivingDinamics, and the collision callbacks
 * from AI cars and road edges change carStatus and currentSpeed, which gate the following frames.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// The prefab must assign bodyTransform, steeringTransform, shadowGameTransform, stoplight and at
/// least two tires, because the setup and update code uses them without null checks. Player cars
/// also need pivotOrbit. headlight, mirrors and dashboardTransform are checked for null before use.
/// </summary>
public class CarController : MonoBehaviour {

    #region Enums

    #endregion

    /// <summary>
    /// Converts speed units into world movement: a car advances currentSpeed * 0.4 * deltaTime
    /// along z each frame. UpdateOpponent divides observed z motion by the same factor to get
    /// currentSpeed back, so both directions depend on this one value.
    /// </summary>
    private const float speedFactor = 0.4f;

    #region Variables | Public
    /// <summary>
    /// Key passed to ApplicationController.getCarWithModel by both lazy getters and by the editor
    /// gizmo. It must be set before carData or cachedCarData is first read, because both getters
    /// keep their first result.
    /// </summary>
    public string model = "";
    public CarType carType = CarType.PLAYER;

    public Shader bodyShader;
    public Shader bodyWithDecalShader;
    public AnimationCurve frontLiftCurve;
    public AnimationCurve frontLiftDownCurve;

    public Material bodyColorMat;
    public Material tireColorMat;

    public GameObject headlight;
    public GameObject stoplight;
    public GameObject mirrors;

    public Transform pivotOrbit;
    public Transform camPivot;
    public Transform headPivot;

    public Transform[] muzzleContainers;
    public Transform[] tires;

    public ParticleSystem[] muzzleParticleSystems;

    public ExhaustController[] exhaustControllers;
    /// <summary>
    /// Overwritten from carData.hasExtraLife in prepareForGame and again in resetCar, so the
    /// initializer value does not last.
    /// </summary>
    [System.NonSerialized]
    public bool hasExtraLife = true;

    public Transform carTransform;
    public Transform bodyTransform;
    public Transform steeringTransform;
    public Transform dashboardTransform;
    public Transform shadowGameTransform;
    /// <summary>
    /// Half of carData.size.x here and half of size.y below, set in this class only by
    /// SetCarProperties. They feed the road-edge limit, crash particle offsets, the rect property
    /// and the front-hit push-back.
    /// </summary>
    [System.NonSerialized]
    public float halfWidth;
    [System.NonSerialized]
    public float halfLength;
    [System.NonSerialized]
    public float maxRPM = 3000f;
    [System.NonSerialized]
    public float currentSpeed = 0f;
    [System.NonSerialized]
    public float acceleration = 0f;
    [System.NonSerialized]
    public float frontLiftAngle = 0f;
    [System.NonSerialized]
    public int currentGear = 1;
    [System.NonSerialized]
    public float currentRPM = 0;
    [System.NonSerialized]
    public float totalDistance = 0f;
    [System.NonSerialized]
    public float totalGasDuration = 0f;
    [System.NonSerialized]
    public float maxGasDuration = 0f;
    [System.NonSerialized]
    public float currentStrafeSpeed = 0;
    #endregion

    #region Variables | Private
    /// <summary>
    /// Divisor in the tire spin formula of setDrivingDinamics: a larger value gives fewer degrees
    /// of rotation per unit travelled.
    /// </summary>
    private float originalTireHeight = 0.287f;
    /// <summary>
    /// Mesh renderers captured once in prepareForGame, before the rider exists, so blinking must
    /// toggle the rider's renderers separately.
    /// </summary>
    private MeshRenderer[] renderers;
    private bool inGame = false;
    /// <summary>
    /// Blink timers: visibility flips whenever currentBlinkDuration passes 0.1 s, and the blink
    /// ends once totalBlinkDuration reaches 1 s, which gives roughly nine or ten flips.
    /// </summary>
    private float currentBlinkDuration = 0f;
    private float singleblinkDuration = 0.1f;
    private float totalBlinkDuration = 0f;
    private float invulnerableDuration = 1f;
    private SoundController soundController;
    private RiderController riderController;
    [System.NonSerialized]
    public float steeringAngle = 0;
    /// <summary>
    /// True while a GearUp or GearDown coroutine has not finished. While it is set, the gas adds no
    /// speed and the 5 per second drag above baseSpeed is skipped.
    /// </summary>
    private bool isChangingGear = false;
    /// <summary>
    /// Largest allowed absolute x, which is roadWidth minus halfWidth. For example, 6 - 1 = 5, so a
    /// car with halfWidth 1 is held within -5..5.
    /// </summary>
    private float availableRoadWidth = 0f;
    private float yRotationAngle = 0f;
    private float zRotationAngle = 0f;
    private float xRotationFactor = 0f;
    [System.NonSerialized]
    public bool frontLifting = false;
    [System.NonSerialized]
    public bool frontLiftDowning = false;
    /// <summary>
    /// Starting speed and the floor for braking and low-speed road knocks. prepareForGame replaces
    /// it with speedAtGears[1] except in Multiplayer, where it stays 20.
    /// </summary>
    private float baseSpeed = 20f;
    /// <summary>
    /// Latch that lets a road-edge hit fire once per contact. It re-arms only after the car returns
    /// at least 0.2 inside the limit.
    /// </summary>
    private bool canHitRoadSide = true;
    private float roadWidth = 6f;
    public CarStatus carStatus = CarStatus.NORMAL;
    /// <summary>
    /// Speed thresholds per gear, sized maxEngineGear + 2 so that speedAtGears[currentGear + 1]
    /// exists for the top gear.
    /// </summary>
    private float[] speedAtGears;
    private Quaternion targetRotation;
    [System.NonSerialized]
    public float frontLiftDuration = 0f;
    /// <summary>
    /// Index into TrafficController.lanePositions that realignPosition snaps the car to.
    /// prepareForGame chooses it.
    /// </summary>
    private int startLaneIndex = 2;
    [System.NonSerialized]
    public int currentLaneIndex;
    /// <summary>
    /// Set when a lift reaches full duration and cleared by frontLift, frontLiftDown and resetCar.
    /// While set, the nose holds its angle instead of following acceleration.
    /// </summary>
    private bool frontLifted = false;

    /// <summary>
    /// Backing fields for the lazy getters below; they stay null until the first access.
    /// </summary>
    private CarData _carData;
    private CachedCarData _cachedCarData;



    #endregion

    #region Getter-Setters
    /// <summary>
    /// Looks the car up by model on the first read and keeps the result, so later changes to model
    /// are not picked up. Only a non-null result is kept; a null lookup is repeated on the next
    /// read.
    /// </summary>
    public CarData carData
    {
        get
        {
            if (_carData != null)
            {
                return _carData;
            }

            _carData = ApplicationController.getCarWithModel(model);
            return _carData;
        }
    }

    /// <summary>
    /// Built once from its own getCarWithModel lookup and then reused. The driving code takes
    /// speed, acceleration, braking and gear values from here, while handling, rotation factor,
    /// sound and visual data come from carData.
    /// </summary>
    public CachedCarData cachedCarData
    {
        get
        {
            if (_cachedCarData != null)
            {
                return _cachedCarData;
            }

            CarData data = ApplicationController.getCarWithModel(model);
            _cachedCarData = new CachedCarData(data);
            return _cachedCarData;
        }
    }
    #endregion

    #region Init
    /// <summary>
    /// Loads Cars/&lt;model&gt; from Resources, scales it by 1.1 and marks it as an opponent before
    /// prepareForGame, so no engine sound starts. It does not call SetCarProperties, so halfWidth
    /// and halfLength are not set here. colorID, decalID and tireID index the carData lists and
    /// must be in range.
    /// </summary>
    public static CarController InstantiateOpponent(string model, int colorID, int decalID, int tireID)
    {
        GameObject carGameObject = GameObject.Instantiate(Resources.Load("Cars/" + model)) as GameObject;
        carGameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);

        CarController carController = carGameObject.GetComponent<CarController>();


        carController.carType = CarType.OPPONENT;
        // prepareForGame runs before the shader swap, so the rider it attaches is already among
        // the skinned renderers that receive Opponent shaders.
        carController.prepareForGame();
        carController.SetOpponentShaders(carController.carData.availableColors[colorID], carController.carData.availableDecals[decalID], carController.carData.availableTires[tireID]);
        

        return carController;
    }

    /// <summary>
    /// Clones the given prefab at the same 1.1 scale as opponents. SetCarProperties then applies
    /// the stored look and runs prepareForGame.
    /// </summary>
    public static CarController InstantiatePlayer(GameObject carResource)
    {
        GameObject carGameObject = GameObject.Instantiate(carResource) as GameObject;
        carGameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);

        CarController carController = carGameObject.GetComponent<CarController>();
        SetCarProperties(carController);

        return carController;
    }

    /// <summary>
    /// Overload that loads the prefab from Resources under Cars/ by model name.
    /// </summary>
    public static CarController InstantiatePlayer(string model)
    {
        return InstantiatePlayer(Resources.Load("Cars/" + model) as GameObject);
    }

    /// <summary>
    /// Order matters here: halfWidth must be set before prepareForGame, which derives
    /// availableRoadWidth from it. The last selected color, decal and tire are written into
    /// bodyColorMat and tireColorMat first.
    /// </summary>
    private static void SetCarProperties(CarController carController)
    {
        carController.halfWidth = carController.carData.size.x / 2;
        carController.halfLength = carController.carData.size.y / 2;
        carController.carType = CarType.PLAYER;
        carController.setColor(carController.carData.lastSelectedColor);
        carController.setDecal(carController.carData.lastSelectedDecal);
        carController.setTires(carController.carData.lastSelectedTire);

        carController.prepareForGame();
    }

    /// <summary>
    /// Property ID for _OpponentOpacity, filled in by SetOpponentShaders. UpdateOpponent then
    /// passes opacity through it every frame.
    /// </summary>
    int opponentOpacityShaderID;

    /// <summary>
    /// Uses a global shader float, so the value reaches every material whose shader reads
    /// _OpponentOpacity, not only this car's materials.
    /// </summary>
    public void SetOpacity(float opacity)
    {
        Shader.SetGlobalFloat(opponentOpacityShaderID, opacity);
    }

    /// <summary>
    /// Switches every material on the car's mesh and skinned renderers to the shader whose name has
    /// Car replaced by Opponent. Reading renderer.materials returns per-renderer instances, which
    /// is why the body and tire copies are matched by Unity's " (Instance)" name suffix.
    /// </summary>
    public void SetOpponentShaders(CarColor color, CarDecal decal, CarTire tire)
    {
        MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();

        for (int i = 0, m = meshRenderers.Length; i < m; i++)
        {
            foreach (Material mat in meshRenderers[i].materials)
            {
                mat.shader = Shader.Find(mat.shader.name.Replace("Car", "Opponent"));

                if (mat.name == "color (Instance)")
                {

                    mat.color = color.mainColor;
                    mat.SetColor("_SpecColor", color.specColor);
                    mat.SetFloat("_Reflection", color.reflection);
                    mat.SetFloat("_Gloss", 0.5f + color.reflection * 0.5f);

                    // Decal folder "0" selects the plain body shader. Both branches assign the Car
                    // shader first and then look up its Opponent counterpart by name, so
                    // bodyShader and bodyWithDecalShader each need a shader whose name differs
                    // only in that word.
                    if (decal.folder == "0")
                    {
                        mat.shader = bodyShader;
                        mat.shader = Shader.Find(mat.shader.name.Replace("Car", "Opponent"));
                    }
                    else
                    {

                        mat.shader = bodyWithDecalShader;
                        mat.SetTexture("_DecalTex", Resources.Load("Decals/" + decal.folder + "/decal") as Texture2D);
                        mat.SetColor("_DecalColor", decal.color);
                        mat.shader = Shader.Find(mat.shader.name.Replace("Car", "Opponent"));
                    }

                }

                if (mat.name == "tire (Instance)")
                {
                    mat.color = tire.mainColor;
                    mat.SetColor("_SpecColor", tire.specColor);
                    mat.SetFloat("_Reflection", tire.reflection);
                    mat.SetFloat("_Gloss", 0.5f + tire.reflection * 0.5f);
                }
            }
        }

        SkinnedMeshRenderer[] skinnedMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
        
        for (int i = 0, m = skinnedMeshRenderers.Length; i < m; i++)
        {
            foreach (Material mat in skinnedMeshRenderers[i].materials)
            {
                mat.shader = Shader.Find(mat.shader.name.Replace("Car", "Opponent"));
            }
        }

        // The ID is cached once so that SetOpacity can run every frame. The car starts fully
        // opaque.
        opponentOpacityShaderID = Shader.PropertyToID("_OpponentOpacity");
        SetOpacity(1);
    }

    /// <summary>
    /// Folder "0" selects the plain body shader and leaves any earlier decal texture on the
    /// material. Any other folder loads Decals/&lt;folder&gt;/decal as the decal texture and
    /// applies the decal tint.
    /// </summary>
    public void setDecal(CarDecal decal)
    {
        if (decal.folder.CompareTo("0") == 0)
        {
            bodyColorMat.shader = bodyShader;
        }
        else
        {
            bodyColorMat.shader = bodyWithDecalShader;
            bodyColorMat.SetTexture("_DecalTex", Resources.Load("Decals/" + decal.folder + "/decal") as Texture2D);
            bodyColorMat.SetColor("_DecalColor", decal.color);
        }
    }

    /// <summary>
    /// Gloss follows reflection linearly: reflection 0 gives 0.5, 0.5 gives 0.75 and 1 gives 1.0.
    /// setTires and SetOpponentShaders use the same mapping.
    /// </summary>
    public void setColor(CarColor color)
    {
        bodyColorMat.color = color.mainColor;
        bodyColorMat.SetColor("_SpecColor", color.specColor);
        bodyColorMat.SetFloat("_Reflection", color.reflection);
        bodyColorMat.SetFloat("_Gloss", 0.5f + color.reflection * 0.5f);
    }

    public void setTires(CarTire tire)
    {
        tireColorMat.color = tire.mainColor;
        tireColorMat.SetColor("_SpecColor", tire.specColor);
        tireColorMat.SetFloat("_Reflection", tire.reflection);
        tireColorMat.SetFloat("_Gloss", 0.5f + tire.reflection * 0.5f);
    }
    #endregion
    
    #region editor
    /// <summary>
    /// Editor-only gizmo that draws the collision rect as a 1.5-high yellow box in the car's local
    /// space. The rect's world x center is made relative by subtracting the position, and the depth
    /// is the model's size.y, looked up on every draw.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.matrix = this.transform.localToWorldMatrix;

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(new Vector3(rect.center.x - this.transform.position.x, 0.75f, 0f), new Vector3(rect.width, 1.5f, ApplicationController.getCarWithModel(model).size.y));
    }

    #endregion

    #region main events
    /// <summary>
    /// Paired with the unsubscribe in OnDisable, so a disabled or destroyed car stops receiving
    /// quality changes.
    /// </summary>
    void OnEnable()
    {

        DataController.qualityChanged += qualityChanged;
    }

    void OnDisable()
    {
        DataController.qualityChanged -= qualityChanged;
    }

    /// <summary>
    /// Mirrors are shown only on the player car at quality level 2 or higher, and opponents always
    /// hide them. The handler does nothing while GameController.instance is null.
    /// </summary>
    void qualityChanged(int level)
    {
        if (GameController.instance != null)
        {
            if (carType == CarType.PLAYER)
            {
                SetMirrors(level > 1);
            }
            else
            {
                SetMirrors(false);
            }
        }
    }

    /// <summary>
    /// One-time setup that must run before Update, because it fills renderers, soundController,
    /// speedAtGears and the effect arrays that the frame code reads. It also sets inGame, which the
    /// stop-light toggles check.
    /// </summary>
    void prepareForGame()
    {
        inGame = true;

        carTransform = this.transform;
        hasExtraLife = carData.hasExtraLife;

        


        // In Challenge the start lane follows traffic direction (lane 2 when traffic runs right,
        // lane 1 otherwise). Every other mode starts in lane 2.
        if (ApplicationController.currentGameType == GameType.Challenge)
        {
            startLaneIndex = DataController.instance.trafficDirRight ? 2 : 1;
        }
        else
        {
            startLaneIndex = 2;
        }

        xRotationFactor = carData.xRotationFactor;
        currentStrafeSpeed = carData.upgradedHandling;
        availableRoadWidth = roadWidth - halfWidth;
        renderers = GetComponentsInChildren<MeshRenderer>();
        soundController = SoundController.instance;

        // Only the player car drives the engine sound. Opponents leave the shared sound controller
        // alone.
        if (carType == CarType.PLAYER)
        {
            soundController.setCarEngineSound(carData.engineSoundID,transform);
            soundController.startCarEngineSound();
            soundController.fadeInCarEngineVolume();
        }


        // Example: with maxEngineGear 4 and upgradedMaxSpeed 200, the step is 200 / 5 = 40 and the
        // thresholds are 0, 40, 80, 120, 160, 200. Gear 1 then shifts up above 80.
        speedAtGears = new float[cachedCarData.maxEngineGear + 2];
        if (cachedCarData.maxEngineGear > 1)
        {
            for (int i = 0; i < speedAtGears.Length; i++)
            {
                speedAtGears[i] = i * (cachedCarData.upgradedMaxSpeed / (cachedCarData.maxEngineGear + 1));
            }
        }
        else
        {
            speedAtGears[1] = 20;
            speedAtGears[2] = cachedCarData.upgradedMaxSpeed;
        }

        // Outside Multiplayer the car starts at the first gear threshold, which is 40 in the
        // four-gear example above.
        if (ApplicationController.currentGameType != GameType.Multiplayer)
        {
            baseSpeed = speedAtGears[1];
        }
        currentSpeed = baseSpeed;

        // Replaces any inspector-assigned arrays with one muzzle particle system and one exhaust
        // controller per muzzle container, parented at the container origin.
        muzzleParticleSystems = new ParticleSystem[muzzleContainers.Length];
        exhaustControllers = new ExhaustController[muzzleContainers.Length];

        for (int i = 0; i < muzzleContainers.Length; i++)
        {
            GameObject muzzle = GameObject.Instantiate(Resources.Load("Effects/muzzle")) as GameObject;
            muzzle.transform.SetParent(muzzleContainers[i]);
            muzzle.transform.localPosition = Vector3.zero;
            muzzle.transform.localRotation = Quaternion.identity;
            muzzleParticleSystems[i] = muzzle.GetComponent<ParticleSystem>();

            GameObject exhaust = GameObject.Instantiate(Resources.Load("Effects/exhaust")) as GameObject;
            exhaust.transform.SetParent(muzzleContainers[i]);
            exhaust.transform.localPosition = Vector3.zero;
            exhaust.transform.localRotation = Quaternion.identity;
            exhaustControllers[i] = exhaust.GetComponent<ExhaustController>();
        }

        // Headlights follow night weather, and the current quality is applied once here because
        // the event fires only when quality changes.
        SetLights(ApplicationController.currentWeatherType == WeatherType.Night);
        qualityChanged(DataController.instance.qualityLevel);
        // The rider is attached last, after carTransform is set, because its IK targets are found
        // under carTransform.
        SetRider();

    }

    /// <summary>
    /// Toggles only the Light component on headlight; the object itself stays active.
    /// </summary>
    public void SetLights(bool state)
    {
        if (headlight != null)
        {
            headlight.GetComponent<Light>().enabled = state;
        }
    }

    public void SetMirrors(bool state)
    {
        if (mirrors != null)
        {
            mirrors.SetActive(state);
        }
    }

    /// <summary>
    /// Instantiates Driver/&lt;carData.rider&gt; under bodyTransform so it tilts with the body,
    /// then points its BipedIK solvers at named target transforms. FindChild looks only at direct
    /// children, so spineIK and lookIK must sit directly under the car root, the hand targets under
    /// steeringTransform, and the foot targets and pelvisPos under bodyTransform.
    /// </summary>
    public RiderController SetRider()
    {
        GameObject riderObject = GameObject.Instantiate(Resources.Load("Driver/" + carData.rider)) as GameObject;
        riderObject.transform.SetParent(bodyTransform);
        riderObject.transform.localScale = Vector3.one;
        riderObject.transform.localPosition = Vector3.zero;
        riderObject.transform.localRotation = Quaternion.identity;

        RootMotion.FinalIK.BipedIK riderIK = riderObject.GetComponent<RootMotion.FinalIK.BipedIK>();

        riderIK.solvers.spine.target = carTransform.FindChild("spineIK");
        riderIK.solvers.spine.SetIKPositionWeight(0.3f);
        riderIK.solvers.spine.tolerance = 0.5f;
        riderIK.solvers.spine.useRotationLimits = true;

        riderIK.solvers.rightHand.target = steeringTransform.FindChild("rightHandIK");
        riderIK.solvers.rightHand.SetIKPositionWeight(1f);
        riderIK.solvers.rightHand.SetIKRotationWeight(1f);
        riderIK.solvers.rightHand.bendModifierWeight = 0.5f;
        riderIK.solvers.rightHand.bendModifier = RootMotion.FinalIK.IKSolverLimb.BendModifier.Arm;

        riderIK.solvers.leftHand.target = steeringTransform.FindChild("leftHandIK");
        riderIK.solvers.leftHand.SetIKPositionWeight(1f);
        riderIK.solvers.leftHand.SetIKRotationWeight(1f);
        riderIK.solvers.leftHand.bendModifierWeight = 0.5f;
        riderIK.solvers.leftHand.bendModifier = RootMotion.FinalIK.IKSolverLimb.BendModifier.Arm;

        riderIK.solvers.lookAt.target = carTransform.FindChild("lookIK");
        riderIK.solvers.lookAt.SetIKPositionWeight(1f);
        riderIK.solvers.lookAt.bodyWeight = 0.1f;
        riderIK.solvers.lookAt.headWeight = 1f;
        riderIK.solvers.lookAt.eyesWeight = 0.5f;

        riderIK.solvers.rightFoot.target = bodyTransform.FindChild("rightFootIK");
        riderIK.solvers.rightFoot.SetIKPositionWeight(1f);
        riderIK.solvers.rightFoot.SetIKRotationWeight(1f);
        riderIK.solvers.rightFoot.bendModifierWeight = 0.5f;
        riderIK.solvers.rightFoot.bendModifier = RootMotion.FinalIK.IKSolverLimb.BendModifier.Target;

        riderIK.solvers.leftFoot.target = bodyTransform.FindChild("leftFootIK");
        riderIK.solvers.leftFoot.SetIKPositionWeight(1f);
        riderIK.solvers.leftFoot.SetIKRotationWeight(1f);
        riderIK.solvers.leftFoot.bendModifierWeight = 0.5f;
        riderIK.solvers.leftFoot.bendModifier = RootMotion.FinalIK.IKSolverLimb.BendModifier.Target;
       
       
        // The rider script receives the same pivots as the IK targets. It must be assigned before
        // blinking or hideRider run, since both call into riderController.
        riderController = riderObject.GetComponent<RiderController>();
        riderController.carController = this;
        riderController.pelvisPivot = bodyTransform.FindChild("pelvisPos");
        riderController.spinePivot = carTransform.FindChild("spineIK");
        riderController.leftFootPivot = bodyTransform.FindChild("leftFootIK");
        riderController.rightFootPivot = bodyTransform.FindChild("rightFootIK");
        riderController.lookatPivot = carTransform.FindChild("lookIK");
        riderController.camPivot = camPivot;
        
        return riderController;
    }

    /// <summary>
    /// Works on the exhaust controllers spawned in prepareForGame, one per muzzle container.
    /// </summary>
    public void turnExhaustOn()
    {
        foreach (ExhaustController exhaustController in exhaustControllers)
        {
            exhaustController.TurnOn();
        }
    }

    public void turnExhaustOff()
    {
        foreach (ExhaustController exhaustController in exhaustControllers)
        {
            exhaustController.TurnOff();
        }
    }

    /// <summary>
    /// The inGame guard makes these stop-light calls no-ops until prepareForGame has run.
    /// </summary>
    public void turnStopsOn()
    {
        if (inGame)
        {
            stoplight.SetActive(true);
        }
    }

    public void turnStopsOff()
    {
        if (inGame)
        {
            stoplight.SetActive(false);
        }
    }
    #endregion

    #region crash
    /// <summary>
    /// Handles ongoing contact with an AI car. Side contacts restrict strafing and slow the car. A
    /// front contact while INGAME and not CRASHED or BLINKING starts a 0.5 s small hit and pins the
    /// car behind the AI.
    /// </summary>
    public void AIColliderStay(CollisionType collisionType, AIController aiController)
    {
        if (collisionType == CollisionType.RIGHT)
        {
            handleRightSideHit();

        }
        else if (collisionType == CollisionType.LEFT)
        {
            handleLeftSideHit();
        }
        else if (collisionType == CollisionType.FRONT)
        {
            if (GameController.gameStatus == GameStatus.INGAME && carStatus != CarStatus.CRASHED && carStatus != CarStatus.BLINKING)
            {
                StartCoroutine(handleFrontSideHit());
                // Example: at 90 behind an AI doing 70, speed drops to 69, and it is never set
                // below 0.
                currentSpeed = Mathf.Max(0, Mathf.Min(currentSpeed, aiController.speed - 1));
                Vector3 carPosition = carTransform.position;
                // Keeps the front bumper behind the AI's rear: with the AI at z 50, its halfLength
                // 2 and ours 2, z is capped at 46.
                carPosition.z = Mathf.Min(carPosition.z, aiController.aiTransform.position.z - aiController.halfLength - halfLength);
                carTransform.position = carPosition;
            }
        }
       
    }

    /// <summary>
    /// Restores full strafing and ends only a SMALL_HIT; CRASHED and BLINKING are left as they are.
    /// </summary>
    public void AIColliderExit()
    {
        currentStrafeSpeed = carData.upgradedHandling;

        if (carStatus == CarStatus.SMALL_HIT)
        {
            carStatus = CarStatus.NORMAL;
        }
    }

    /// <summary>
    /// Decides on first contact with an AI car between a full crash and a minor hit. The decision
    /// depends on direction, closing speed and the AI's type and state. Only a NORMAL car reacts,
    /// so BLINKING after realignCar makes the car immune.
    /// </summary>
    public void AIColliderEnter(CollisionType collisionType, AIController aiController)
    {
        float aiSpeed = aiController.speed;
        float relSpeed = currentSpeed - aiSpeed;

        // The closing speed needed for a crash falls as the car gets faster. At 120 it is (200 -
        // 120) * 0.3 = 24, at 50 it is 45, clamped to 30, and at 200 or above it is 1.
        float minCollideSpeed = Mathf.Clamp((200f - currentSpeed) * 0.3f, 1f, 30f);

        bool isFront = aiController.isSameDirection;

        if (carStatus == CarStatus.NORMAL)
        {
            if (GameController.gameStatus == GameStatus.INGAME || GameController.gameStatus == GameStatus.STARTING)
            {
                // && binds tighter than ||. An oncoming AI always causes a crash. A same-direction
                // AI causes one when it is police, or when the closing speed reaches
                // minCollideSpeed and the AI has not already crashed.
                if (!isFront || (relSpeed >= minCollideSpeed && !aiController.isCrashed || aiController.type == AIType.POLICE))
                {
                    GameController.instance.recordCrash(collisionType, aiController,true);
                    GameController.instance.playerMadeCrash(collisionType);

                    if (collisionType == CollisionType.RIGHT)
                    {
                        GameController.instance.playCrashParticleAtPos(transform.position + halfWidth * Vector3.right, true);
                    }
                    else if (collisionType == CollisionType.LEFT)
                    {
                        GameController.instance.playCrashParticleAtPos(transform.position - halfWidth * Vector3.right, true);
                    }
                    else
                    {
                        GameController.instance.playCrashParticleAtPos(transform.position + halfLength * Vector3.forward, true);
                    }

                    // Broken glass appears on the left when the AI is at a smaller x than the car,
                    // otherwise on the right.
                    if (aiController.aiTransform.position.x < carTransform.position.x)
                    {
                        
                        InGameController.instance.displayBrokenGlass(true);
                    }
                    else
                    {
                        InGameController.instance.displayBrokenGlass(false);
                    }

                    CameraController.instance.shakeCamera(currentSpeed);
                    soundController.playFromPool(AudioType.CRASH);

					
					// After a crash the car takes on the AI's speed, and the speed is negated for
					// oncoming traffic, which pushes the car backwards while it coasts in the
					// CRASHED branch of UpdatePlayer.
					if(aiController.isSameDirection)
					{
						currentSpeed = aiSpeed;
					}
					else{
						currentSpeed = -aiSpeed;
					}

                    soundController.fadeOutCarEngineVolume();
                }
                else
                {

                    // Minor hits give feedback only. In Racing, touching a SPORT AI is not
                    // recorded as a crash.
                    if (relSpeed < minCollideSpeed && collisionType == CollisionType.RIGHT)
                    {
                        
                        if (!aiController.isCrashed)
                        {
                            CameraController.instance.shakeCamera(currentSpeed);
                            soundController.playFromPool(aiController.hornType);
                            soundController.playFromPool(AudioType.HIT);

                            if (ApplicationController.currentGameType != GameType.Racing || aiController.type != AIType.SPORT)
                            {
                                GameController.instance.recordCrash(collisionType, aiController, false);
                            }
                        }
                    }
                    else if (relSpeed < minCollideSpeed && collisionType == CollisionType.LEFT)
                    {
                        if (!aiController.isCrashed)
                        {
                            soundController.playFromPool(aiController.hornType);
                            soundController.playFromPool(AudioType.HIT);
                            CameraController.instance.shakeCamera(currentSpeed);

                            if (ApplicationController.currentGameType != GameType.Racing || aiController.type != AIType.SPORT)
                            {
                                GameController.instance.recordCrash(collisionType, aiController, false);
                            }
                        }

                    }
                    else if (relSpeed < minCollideSpeed && collisionType == CollisionType.FRONT)
                    {
                        // A slow front bump caps speed below the AI's speed by half the closing
                        // speed. For example, 80 against 70 gives 70 - 5 = 65, never less than 0,
                        // and the car is pushed back as in AIColliderStay.
                        carStatus = CarStatus.SMALL_HIT;
                        Vector3 carPosition = carTransform.position;
                        carPosition.z = Mathf.Min(carPosition.z, aiController.aiTransform.position.z - aiController.halfLength - halfLength);
                        carTransform.position = carPosition;

                        if (!aiController.isCrashed)
                        {
                            currentSpeed = Mathf.Max(0, Mathf.Min(currentSpeed, aiController.speed - ((currentSpeed-aiController.speed)*0.5f)));
                            CameraController.instance.shakeCamera(currentSpeed);
                            soundController.playFromPool(aiController.hornType);
                            soundController.playFromPool(AudioType.HIT);

                            if (ApplicationController.currentGameType != GameType.Racing || aiController.type != AIType.SPORT)
                            {
                                 GameController.instance.recordCrash(collisionType, aiController, false);
                            }
                        }
                    }
                    else if (relSpeed < minCollideSpeed && collisionType == CollisionType.BACK)
                    {
                        carStatus = CarStatus.SMALL_HIT;
                        if (!aiController.isCrashed)
                        {
                            CameraController.instance.shakeCamera(currentSpeed);
                            soundController.playFromPool(aiController.hornType);
                            soundController.playFromPool(AudioType.HIT);

                            if (ApplicationController.currentGameType != GameType.Racing || aiController.type != AIType.SPORT)
                            {
                                GameController.instance.recordCrash(collisionType, aiController, false);
                                aiController.speed = Mathf.Max(0, currentSpeed - 2);
                                aiController.isCrashed = true;

								aiController.switchStops(true);

                                float xDif = carTransform.position.x - aiController.transform.position.x;

                                // Offsets beyond one unit pick a side. For example, the car at x 2
                                // and the AI at 0.5 gives 1.5, which sets yRotation to 1; offsets
                                // within ±1 give 0.
                                if (xDif > 1)
                                {
                                    aiController.yRotation = 1;
                                }
                                else if (xDif < -1)
                                {
                                    aiController.yRotation = -1;
                                }
                                else
                                {
                                    aiController.yRotation = 0;
                                }

                               

                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// With the contact on the right, strafing is kept only while steering input is negative, which
    /// moves x down and away from it. Otherwise strafing stops, and during INGAME speed falls by
    /// 1.3 per second of contact.
    /// </summary>
    void handleRightSideHit()
    {
        if (InputController.steeringAngle < 0)
        {
            currentStrafeSpeed = carData.upgradedHandling;
        }
        else
        {
            currentStrafeSpeed = 0;
        }

        if (GameController.gameStatus == GameStatus.INGAME)
            currentSpeed -= 1.3f * Time.deltaTime;
    }

    /// <summary>
    /// Mirror of handleRightSideHit: strafing is kept only while steering input is positive, moving
    /// away from a left-side contact.
    /// </summary>
    void handleLeftSideHit()
    {
        if (InputController.steeringAngle > 0)
        {
            currentStrafeSpeed = carData.upgradedHandling;
        }
        else
        {
            currentStrafeSpeed = 0;
        }

        if (GameController.gameStatus == GameStatus.INGAME)
            currentSpeed -= 1.3f * Time.deltaTime;
    }

    /// <summary>
    /// Holds SMALL_HIT for 0.5 s. The status is reset only if it is still SMALL_HIT, so a crash or
    /// blink that starts during the wait is not overwritten.
    /// </summary>
    IEnumerator handleFrontSideHit()
    {
        carStatus = CarStatus.SMALL_HIT;
        yield return new WaitForSeconds(0.5f);
        if (carStatus == CarStatus.SMALL_HIT)
        {
            carStatus = CarStatus.NORMAL;
        }
    }

    #endregion

    #region reset
    /// <summary>
    /// Snaps x to the start lane and y to 0. z is kept unless resetZ is set, in which case it goes
    /// back to 0.
    /// </summary>
    public void realignPosition(bool resetZ = false)
    {
        carTransform.position = new Vector3(TrafficController.lanePositions[startLaneIndex], 0, resetZ ? 0 : carTransform.position.z);
    }

    /// <summary>
    /// Resumes after a crash at the same z: the car becomes invulnerable for the blink period,
    /// speed and gear return to their starting values, police AIs are reset and the engine sound
    /// restarts.
    /// </summary>
    public void realignCar()
    {
        makeInvulnerable();

        realignPosition(false);
        currentSpeed = baseSpeed;
        currentStrafeSpeed = carData.upgradedHandling;
        currentGear = 1;
        isChangingGear = false;

        TrafficController.instance.resetAllPoliceAIs();
        CameraController.instance.resetCamera();
        soundController.startCarEngineSound();
    }

    /// <summary>
    /// Full restart at z 0. Stopping all coroutines ends any pending gear change or small-hit timer
    /// before the flags are cleared below.
    /// </summary>
    public void resetCar()
    {
        StopAllCoroutines();
        CancelInvoke();

        for (int i = 0, m = renderers.Length; i < m; i++)
        {
            // Named light objects are skipped so they keep their own visibility, while every other
            // mesh that blinking may have hidden is shown again.
            if (renderers[i].gameObject.name != "light_ground" &&
                renderers[i].gameObject.name != "far_lights" &&
                renderers[i].gameObject.name != "stop_left" &&
                renderers[i].gameObject.name != "stop_right" &&
                renderers[i].gameObject.name != "stop_middle")
            {
                renderers[i].enabled = true;
            }
        }
        turnStopsOff();

        realignPosition(true);
        currentSpeed = baseSpeed;
        currentStrafeSpeed = carData.upgradedHandling;
        hasExtraLife = carData.hasExtraLife;
        currentLaneIndex = startLaneIndex;

        currentGear = 1;
        steeringAngle = 0;
        currentBlinkDuration = 0;
        totalBlinkDuration = 0;
        totalDistance = 0;
        totalGasDuration = 0;
        frontLifting = false;
        frontLiftDowning = false;
        frontLifted = false;

        isChangingGear = false;
        carStatus = CarStatus.NORMAL;

        CameraController.instance.resetCamera();
        
    }
    #endregion

    #region moves

    /// <summary>
    /// While BLINKING the car ignores AIColliderEnter, and the blink timer in setDrivingDinamics or
    /// UpdateOpponent later calls makeVulnerable.
    /// </summary>
    void makeInvulnerable()
    {
        carStatus = CarStatus.BLINKING;
        turnStopsOff();
    }

    /// <summary>
    /// Also zeroes strafing, so neither input nor strafe moves the car until something restores
    /// them.
    /// </summary>
    public void stopCar()
    {
        currentSpeed = 0;
        currentStrafeSpeed = 0;
        soundController.fadeOutCarEngineVolume();
    }

    /// <summary>
    /// Ends the blink by enabling every captured renderer, including the light objects that
    /// resetCar skips, then turns the stop lights on and returns to NORMAL.
    /// </summary>
    void makeVulnerable()
    {

        for (int i = 0, m = renderers.Length; i < m; i++)
        {
            renderers[i].enabled = true;
        }

        turnStopsOn();

        currentBlinkDuration = 0;
        totalBlinkDuration = 0;

        CameraController.instance.resetCamera();
        carStatus = CarStatus.NORMAL;
    }

    /// <summary>
    /// Starts the rise. The update code advances frontLiftDuration from its current value, so a
    /// lift started mid-drop continues from the angle already reached.
    /// </summary>
    public void frontLift()
    {
        frontLifting = true;
        frontLiftDowning = false;
        frontLifted = false;
    }

    /// <summary>
    /// Starts the drop, which runs 1.3 times faster than the rise: about 0.77 s from full lift to
    /// zero.
    /// </summary>
    public void frontLiftDown()
    {
        frontLifting = false;
        frontLiftDowning = true;
        frontLifted = false;
    }

    #endregion

    #region update

    /// <summary>
    /// The car is frozen outside the in-game menu state and while paused. Otherwise the carType
    /// chosen at instantiation selects the update path.
    /// </summary>
    void Update()
    {
        if (MenuController.menuState != MenuState.INGAME || GameController.gameStatus == GameStatus.PAUSED)
        {
            return;
        }

        if (carType == CarType.PLAYER)
        {
            UpdatePlayer();
        }
        else
        {
            UpdateOpponent();
        }
    }

    /// <summary>
    /// The two multiplayer samples the opponent interpolates between. previous is a clone, so
    /// advancing next leaves it unchanged.
    /// </summary>
    CarPositionData nextCarPositionData;
    CarPositionData previousCarPositionData;

    void UpdateOpponent()
    {
        float previousSpeed = currentSpeed;
        // A crashed opponent coasts forward and loses 100 speed per second until it stops,
        // skipping the network samples.
        if (carStatus == CarStatus.CRASHED)
        {
            carTransform.Translate(new Vector3(0, 0, currentSpeed) * Time.deltaTime * speedFactor);
            currentSpeed = Mathf.Max(currentSpeed - Time.deltaTime * 100, 0);
            return;
        }

        // blink while invulnerable
        if (carStatus == CarStatus.BLINKING)
        {
            if (currentBlinkDuration > singleblinkDuration)
            {
                for (int i = 0, m = renderers.Length; i < m; i++)
                {
                    renderers[i].enabled = !(renderers[i].enabled);
                }
                currentBlinkDuration = 0;
            }

            currentBlinkDuration += Time.deltaTime;
            totalBlinkDuration += Time.deltaTime;

            if (totalBlinkDuration >= invulnerableDuration)
            {
                makeVulnerable();
            }

        }

        // Consumes samples until next lies after the current gameTime, so previous and next
        // bracket it. When the stream runs dry, the last pair is kept.
        while(MultiplayerConnection.GameData.MultiplayerData.HasPositionDataLeft && (nextCarPositionData == null || nextCarPositionData.Time < GameController.gameTime))
        {
            if(nextCarPositionData != null) previousCarPositionData = nextCarPositionData.Clone();
			nextCarPositionData = MultiplayerConnection.GameData.MultiplayerData.GetNextOppponentPosition();
        }

        // Nothing moves until two samples exist and the older one has a non-negative time.
        if (previousCarPositionData == null || previousCarPositionData.Time < 0)
        {
            return;
        }
		

		// The sample's RotationX is used as the steering value, matching the steeringAngle that
		// recordData sends as the fourth float.
		steeringAngle = nextCarPositionData.RotationX;

        // Speed change per frame is scaled by 1/(deltaTime * 100), clamped and then eased in. A
        // rise of 0.5 over a 0.02 s frame gives a raw 0.25.
        acceleration = Mathf.Lerp(acceleration, Mathf.Clamp((currentSpeed - previousSpeed) / (Time.deltaTime * 100), -1f, 1f), Time.deltaTime * 5);

        // front lift smooth
        if (frontLifting)
        {
            frontLiftDuration += Time.deltaTime;
            frontLiftAngle = frontLiftCurve.Evaluate(frontLiftDuration);

            if (frontLiftDuration >= 1f)
            {
                frontLifting = false;
                frontLifted = true;
                frontLiftDuration = 1f;
            }
        }
        else if (frontLiftDowning)
        {
            frontLiftDuration -= Time.deltaTime * 1.3f;
            frontLiftAngle = frontLiftDownCurve.Evaluate(frontLiftDuration);

            if (frontLiftDuration <= 0)
            {
                frontLiftDowning = false;
                frontLiftDuration = 0f;
            }
        }
        else if (!frontLifted)
        {
            float target = 0;
            if (acceleration > 0.3f)
            {
                target = acceleration - 0.3f;
            }
            else if (acceleration < -0.3f)
            {
                target = (acceleration + 0.3f) * 0.2f;
            }

            frontLiftAngle = Mathf.Lerp(frontLiftAngle, target, Time.deltaTime * 10);
        }

        // The same tilt and steering-wheel formulas as UpdatePlayer, fed by the remote steering
        // value.
        yRotationAngle = (steeringAngle * Mathf.Clamp(150f / currentSpeed,1f,3f) * 5f);
        zRotationAngle = -steeringAngle * xRotationFactor * Mathf.Clamp(currentSpeed / 150f, 0.5f, 1f);

        targetRotation = Quaternion.Euler(frontLiftAngle * -35, 0, zRotationAngle);
        bodyTransform.localRotation = Quaternion.Lerp(bodyTransform.localRotation, targetRotation, Time.deltaTime * 10);
        bodyTransform.localPosition = Vector3.Lerp(bodyTransform.localPosition, new Vector3(zRotationAngle * 0.01f, bodyTransform.localPosition.y, bodyTransform.localPosition.z), Time.deltaTime * 10);
        shadowGameTransform.localPosition = Vector3.Lerp(shadowGameTransform.localPosition, new Vector3(zRotationAngle * 0.0075f, 0.01f, shadowGameTransform.localPosition.z), Time.deltaTime * 10);
        steeringTransform.localRotation = Quaternion.Euler(steeringTransform.localEulerAngles.x, yRotationAngle, steeringTransform.localEulerAngles.z);

		Vector3 oldCarPosition = carTransform.position;

        // Linear interpolation between the bracketing samples. For example, times 10.0 and 10.1
        // with gameTime 10.05 give the midpoint. totalDistance, which the player's level wrap
        // copies in, moves the opponent's absolute z into the player's wrapped frame.
        carTransform.position = new Vector3(Mathf.Lerp(previousCarPositionData.PosX, nextCarPositionData.PosX, (GameController.gameTime - previousCarPositionData.Time) / (nextCarPositionData.Time - previousCarPositionData.Time)), 0, Mathf.Lerp(previousCarPositionData.PosZ, nextCarPositionData.PosZ, (GameController.gameTime - previousCarPositionData.Time) / (nextCarPositionData.Time - previousCarPositionData.Time)) - totalDistance);
		Vector3 movementDirection = (carTransform.position-oldCarPosition).normalized;
		
		// Adding Vector3.forward keeps the look direction forward even when the car has not moved,
		// and the slerp softens the heading change.
		Quaternion looktRotation = Quaternion.LookRotation(movementDirection + Vector3.forward);
		carTransform.rotation = Quaternion.Slerp(carTransform.rotation, looktRotation, Time.deltaTime * 5);
		
		// Speed is recovered from the observed z motion, which is the inverse of the speedFactor
		// movement.
		currentSpeed = ((carTransform.position.z - oldCarPosition.z)/ Time.deltaTime) / speedFactor;


        setDrivingDinamics();

        // Fades the opponent as it nears the player: at distance 1 or less opacity is 0.2, at 2 it
        // is 0.5, and from 3 on it is fully opaque.
        float opacity = Mathf.Clamp((Vector3.Distance(carTransform.position, GameController.carController.carTransform.position) - 1f) / 2f, 0.2f, 1f);
        SetOpacity(opacity);

        GameController.opponentScore = nextCarPositionData.Score;
    }

    /// <summary>
    /// Player frame order: input changes speed, then drag, RPM and gear shifts, then body tilt and
    /// movement. Tires, blinking, lanes and level wrap follow, then road-edge clamping, and finally
    /// sound, stats and the multiplayer record.
    /// </summary>
    void UpdatePlayer()
    {
        float previousSpeed = currentSpeed;
        bool canShiftGear = false;

        // Crashed, or finished in Multiplayer: the body levels out and the car coasts at its
        // current speed, losing 200 per second while positive. A negative post-crash speed keeps
        // pushing it back, and position is still recorded.
        if (carStatus == CarStatus.CRASHED || (ApplicationController.currentGameType == GameType.Multiplayer && MultiplayerConnection.GameData.SelfFinished))
        {
            totalGasDuration = 0;
            bodyTransform.localEulerAngles = Vector3.zero;
            carTransform.Translate(new Vector3(0, 0, currentSpeed) * Time.deltaTime * speedFactor);
            if (currentSpeed > 0)
            {
                currentSpeed = Mathf.Max(currentSpeed - Time.deltaTime * 200, 0);
            }
            recordData();
            return;
        }


        if (GameController.gameStatus == GameStatus.INGAME)
        {
            steeringAngle = InputController.steeringAngle;

            // Steering weakens during a lift: at full lift (duration 1) only 1 - 0.75 = 25% of the
            // input remains.
            if(frontLifting || frontLifted || frontLiftDowning)
            {
               steeringAngle*=(1 - frontLiftDuration*0.75f); 
            }

            if (InputController.isBrakePressed)
            {
                totalGasDuration = 0;
                
                // Braking never goes below baseSpeed unless the car is in a small hit, which lets
                // a front bump push it slower than cruise.
                currentSpeed = currentSpeed - cachedCarData.upgradedBraking * Time.deltaTime;
                if (carStatus != CarStatus.SMALL_HIT)
                {
                    currentSpeed = Mathf.Max(currentSpeed, baseSpeed);
                }
                turnStopsOn();
            }
            else if (InputController.isGasPressed || GameController.isNitroDown)
            {
                totalGasDuration += Time.deltaTime;
                maxGasDuration = Mathf.Max(maxGasDuration, totalGasDuration);
                // Nitro multiplies the acceleration by four and raises the cap to top speed plus
                // 50.
                float nitroFactor = GameController.isNitroActive ? 4f : 1f;

                // From third gear up, heavy steering (more than 0.3) halves the acceleration and
                // keeps the engine sound out of its shift state.
                if (currentGear >= 3 && Mathf.Abs(steeringAngle) > 0.3f)
                {
                    canShiftGear = true;
                }

                if (!isChangingGear)
                {
                    turnStopsOff();

                    if (cachedCarData.maxEngineGear == 1)
                    {
                        // Single-gear curve: the upgradedAcceleration terms cancel, leaving (max -
                        // speed + 20) / 3.5 per second. With max 200 at speed 100 that is about 34
                        // per second, falling as speed rises.
                        currentSpeed = currentSpeed + Time.deltaTime * ((cachedCarData.upgradedAcceleration / 3.5f) * ((cachedCarData.upgradedMaxSpeed - currentSpeed + 20) / cachedCarData.upgradedAcceleration)) * nitroFactor;
                    }
                    else if (currentGear == 1)
                    {
                        currentSpeed = currentSpeed + Time.deltaTime * cachedCarData.upgradedAcceleration * nitroFactor;
                    }
                    else if (currentGear > 1)
                    {
                        if (canShiftGear)
                        {
                            // currentGear / 2 is integer division, so the divisor is 3 in gear 2,
                            // 4 in gear 3 and 6 in gear 4, giving smaller gains in higher gears.
                            currentSpeed = currentSpeed + Time.deltaTime * (cachedCarData.upgradedAcceleration / (currentGear + currentGear / 2)) * 0.5f * nitroFactor;
                        }
                        else
                        {
                            currentSpeed = currentSpeed + Time.deltaTime * (cachedCarData.upgradedAcceleration / (currentGear + currentGear / 2)) * nitroFactor;
                        }
                    }

                    if (!GameController.isNitroActive)
                    {
                        // Without nitro, crossing top speed this frame clamps to it. If the car
                        // was already above top speed, for example after nitro ended, the previous
                        // speed is kept, so only the drag below brings it back down.
                        if (previousSpeed <= cachedCarData.upgradedMaxSpeed && currentSpeed > cachedCarData.upgradedMaxSpeed)
                        {
                            currentSpeed = cachedCarData.upgradedMaxSpeed;
                        }
                        else if (previousSpeed > cachedCarData.upgradedMaxSpeed)
                        {
                            currentSpeed = previousSpeed;
                        }

                    }
                    else
                    {
                        currentSpeed = Mathf.Min(currentSpeed, cachedCarData.upgradedMaxSpeed + 50);
                    }
                }
            }
            else
            {
                totalGasDuration = 0;
                turnStopsOff();
            }
        }

        // Passive drag of 5 per second above baseSpeed, suspended while a gear change is running.
        if (currentSpeed > baseSpeed && !isChangingGear)
        {
            currentSpeed -= 5f * Time.deltaTime;
        }

        currentRPM = rpmForSpeed();

        //shifting
        if (currentSpeed > speedAtGears[currentGear + 1] && currentGear < cachedCarData.maxEngineGear)
        {
            if (currentGear < cachedCarData.maxEngineGear)
            {
                currentGear++;
            }

            if (gearUpDownEnumarator != null)
            {
                StopCoroutine(gearUpDownEnumarator);
            }
            gearUpDownEnumarator = GearUp(currentRPM);
            StartCoroutine(gearUpDownEnumarator);

            playMuzzle();
        }

        // Downshift 20 below the current gear's own threshold. With thresholds 40 apart, gear 2
        // (threshold 80) drops back only below 60, which stops the gear from flipping back and
        // forth at one speed.
        if (currentSpeed < speedAtGears[currentGear] - 20 && currentGear > 1)
        {
            if (currentGear > 1)
            {
                currentGear--;
            }

            if (gearUpDownEnumarator != null)
            {
                StopCoroutine(gearUpDownEnumarator);
            }
            gearUpDownEnumarator = GearDown(currentRPM);
            StartCoroutine(gearUpDownEnumarator);
            playMuzzle();
        }

        acceleration = Mathf.Lerp(acceleration, Mathf.Clamp((currentSpeed - previousSpeed) / (Time.deltaTime * 100), -1f, 1f), Time.deltaTime * 5);

        // front lift smooth
        if (frontLifting)
        {
            frontLiftDuration += Time.deltaTime;
            frontLiftAngle = frontLiftCurve.Evaluate(frontLiftDuration);

            if (frontLiftDuration >= 1f)
            {
                frontLifting = false;
                frontLifted = true;
                frontLiftDuration = 1f;
            }
        }
        else if (frontLiftDowning)
        {
            frontLiftDuration -= Time.deltaTime * 1.3f;
            frontLiftAngle = frontLiftDownCurve.Evaluate(frontLiftDuration);

            if (frontLiftDuration <= 0)
            {
                frontLiftDowning = false;
                frontLiftDuration = 0f;
            }
        }
        else if (!frontLifted)
        {
            // Only strong acceleration tilts the nose. At 0.8 the target is 0.5, or -17.5 degrees
            // of body pitch; braking at -0.8 gives -0.1. Values within ±0.3 settle to 0.
            float target = 0;
            if (acceleration > 0.3f)
            {
                target = acceleration - 0.3f;
            }
            else if (acceleration < -0.3f)
            {
                target = (acceleration + 0.3f) * 0.2f;
            }

            frontLiftAngle = Mathf.Lerp(frontLiftAngle, target, Time.deltaTime * 10);
        }

        // The camera pivot follows the nose angle at 25 degrees per unit with fast easing, so a
        // lift also tilts the view.
        pivotOrbit.localRotation = Quaternion.Lerp(pivotOrbit.localRotation, Quaternion.Euler(frontLiftAngle * 25, 0, 0), Time.deltaTime * 30);



        // The steering wheel turns more at low speed: at 50 the factor is 150 / 50 = 3, so full
        // steering gives 15 degrees, while from 150 up it gives 5. At zero speed the infinite
        // ratio clamps to 3.
        yRotationAngle = (steeringAngle * Mathf.Clamp(150f / currentSpeed, 1f, 3f) * 5f);
        // Body roll opposes the steering and grows with speed, from half of xRotationFactor at
        // speed 75 or below to the full factor at 150 and above.
        zRotationAngle = -steeringAngle * xRotationFactor * Mathf.Clamp(currentSpeed / 150f, 0.5f, 1f);

        targetRotation = Quaternion.Euler(frontLiftAngle * -35, 0, zRotationAngle);
        bodyTransform.localRotation = Quaternion.Lerp(bodyTransform.localRotation, targetRotation, Time.deltaTime * 10);
        bodyTransform.localPosition = Vector3.Lerp(bodyTransform.localPosition, new Vector3(zRotationAngle * 0.01f, bodyTransform.localPosition.y, bodyTransform.localPosition.z), Time.deltaTime * 10);
        shadowGameTransform.localPosition = Vector3.Lerp(shadowGameTransform.localPosition, new Vector3(zRotationAngle * 0.0075f, 0.01f, shadowGameTransform.localPosition.z), Time.deltaTime * 10);
        steeringTransform.localRotation = Quaternion.Euler(steeringTransform.localEulerAngles.x, yRotationAngle, steeringTransform.localEulerAngles.z);

		
        Vector3 targetPosition = new Vector3();
        // Lateral move per second is steeringAngle * currentStrafeSpeed * 0.08. Forward move is
        // speed * 0.4, the same speedFactor conversion used everywhere.
        targetPosition.x = carTransform.position.x - (-steeringAngle) * (currentStrafeSpeed) * 0.08f * Time.deltaTime;
        targetPosition.z = carTransform.position.z + currentSpeed * speedFactor * Time.deltaTime;
		
		Vector3 movementDirection = (targetPosition-carTransform.position).normalized;
		carTransform.position = targetPosition;
		Quaternion looktRotation = Quaternion.LookRotation(movementDirection + Vector3.forward);
		carTransform.rotation = Quaternion.Slerp(carTransform.rotation, looktRotation, Time.deltaTime * 5);
		

        setDrivingDinamics();

        // Runs after movement so an edge overshoot from this frame is clamped before the position
        // is recorded.
        checkRoadCollission();

        if (GameController.gameStatus == GameStatus.INGAME)
        {
            // The engine sound is in its shift state while speeding up without heavy steering in
            // high gears, and always within 3 of top speed.
            bool isShift = !canShiftGear && previousSpeed < currentSpeed;
            if(currentSpeed>= cachedCarData.upgradedMaxSpeed-3)
            {
                isShift = true;
            }
            soundController.setCarEngineSoundPitch(currentRPM / maxRPM, currentGear, isShift);
            // Wind volume starts at speed 75 and reaches its 0.5 cap at 150.
            soundController.setWindSoundVolume(Mathf.Clamp(currentSpeed / 150f - 0.5f, 0, 0.5f));
            setDrivingValues();
            recordData();
        }
    }

    void setDrivingValues()
    {
        // Accumulates end-of-run statistics each in-game frame: time at or above 100, time in a
        // full lift, and time in the wrong lane on two-way Challenge roads.
        if (currentSpeed >= 100)
        {
            GameController.finalHighspeedDuration += Time.deltaTime;
        }

        if (frontLifted)
        {
            GameController.finalFrontliftDuration += Time.deltaTime;
        }

        if (ApplicationController.currentGameType == GameType.Challenge && ApplicationController.currentLaneType == LaneType.Twoway)
        {
            bool wrongLane = false;
            // When traffic runs right, the wrong side is x below -0.5; otherwise it is x above
            // 0.5. The band within ±0.5 never counts as wrong.
            if (DataController.instance.trafficDirRight)
            {
                if (carTransform.position.x < -0.5f)
                {
                    wrongLane = true;
                }
            }

            if (!DataController.instance.trafficDirRight)
            {
                if (carTransform.position.x > 0.5f)
                {
                    wrongLane = true;
                }
            }

            if (wrongLane)
            {
                GameController.currentOppositeLaneDuration += Time.deltaTime;
                GameController.finalWrongLaneDuration += Time.deltaTime;
            }
            else
            {
                // Only the current streak resets when the car returns to its side;
                // finalWrongLaneDuration keeps the total.
                GameController.currentOppositeLaneDuration = 0;
            }
        }

        if (currentSpeed > 60)
        {
            // Score grows with the cube of speed above 60. At 100 it adds 100³ * 0.000001 * 60 =
            // 60 points per second, and at 200 it adds 480.
            GameController.selfScore += currentSpeed * currentSpeed * currentSpeed * 0.000001f * Time.deltaTime * 60f;
        }
    }

    void setDrivingDinamics()
    {
        // Only the first two tires are spun, by distance travelled this frame divided by
        // originalTireHeight and scaled by 20 degrees.
        for (int i = 0; i < 2; i++)
        {
            float rotateAmount = currentSpeed * speedFactor * Time.deltaTime / originalTireHeight * 20;
            tires[i].Rotate(rotateAmount, 0, 0);
        }

        if (carType == CarType.PLAYER)
        {
            if (carStatus == CarStatus.BLINKING)
            {
                // Each blink flip also toggles the rider, whose renderers are not in the captured
                // array.
                if (currentBlinkDuration > singleblinkDuration)
                {
                    for (int i = 0, m = renderers.Length; i < m; i++)
                    {
                        renderers[i].enabled = !(renderers[i].enabled);
                    }
                    riderController.ToggleRenderers();
                    currentBlinkDuration = 0;
                }

                currentBlinkDuration += Time.deltaTime;
                totalBlinkDuration += Time.deltaTime;

                if (totalBlinkDuration >= invulnerableDuration)
                {
                    makeVulnerable();
                }

            }

            // The lane index becomes the first lane whose ±laneHalfWidth band contains x. If none
            // matches, the previous index is kept.
            for (int i = 0; i < TrafficController.lanePositions.Length; i++)
            {
                if (carTransform.position.x > TrafficController.lanePositions[i] - TrafficController.laneHalfWidth && carTransform.position.x < TrafficController.lanePositions[i] + TrafficController.laneHalfWidth)
                {
                    currentLaneIndex = i;
                    break;
                }
            }

            float oldLevelLength = LevelController.instance.levelLength;

            // Level wrap: once z passes levelLength + 20, the car and all traffic shift back by
            // levelLength and totalDistance grows by it. For example, with length 500, z 521
            // becomes 21.
            if (carTransform.position.z >= oldLevelLength + 20)
            {
                totalDistance += oldLevelLength;
                carTransform.position = new Vector3(carTransform.position.x, carTransform.position.y, carTransform.position.z - oldLevelLength);
                TrafficController.instance.moveTraffic(oldLevelLength);

                if (ApplicationController.currentGameType == GameType.Racing)
                {
                    if (RacingController.instance.currentRace.raceMode != RaceMode.Elimination)
                    {
                        // Outside Elimination races, the finish line is placed once the remaining
                        // race distance is less than one level length.
                        if (RacingController.instance.currentRace.distance - totalDistance < oldLevelLength)
                        {
                            GameController.instance.showFinishLine(RacingController.instance.currentRace.distance - totalDistance);
                        }
                    }
                }
                else if (ApplicationController.currentGameType == GameType.Multiplayer)
                {
                    // Gives the opponent the player's totalDistance, which UpdateOpponent
                    // subtracts to map its absolute z into this wrapped frame.
                    if (MultiplayerConnection.GameData.GameID != 0)
                    {
                        GameController.opponentController.totalDistance = totalDistance;
                    }

                    if (MultiplayerConnection.SelectedRoomType.TargetDistance * 1000f - totalDistance < oldLevelLength)
                    {
                        GameController.instance.showFinishLine(MultiplayerConnection.SelectedRoomType.TargetDistance * 1000f - totalDistance);
                    }

                }


            }
        }
    }

    /// <summary>
    /// In Multiplayer while recording, at most every 0.1 s, appends five floats: gameTime, x,
    /// absolute z (z plus totalDistance), steering and selfScore. This order is how each sample is
    /// laid out in the flat list.
    /// </summary>
    public void recordData()
    {
        if (ApplicationController.currentGameType == GameType.Multiplayer && GameController.isRecording)
        {
			if(lastPositionSend < Time.time - 0.1f)
			{
	            lastPositionSend = Time.time;
	            GameController.multiplayerDataCar.Add(GameController.gameTime);
	            GameController.multiplayerDataCar.Add(carTransform.position.x);
	            GameController.multiplayerDataCar.Add(carTransform.position.z + totalDistance);
	            GameController.multiplayerDataCar.Add(steeringAngle);
	            GameController.multiplayerDataCar.Add(GameController.selfScore);
			}
        }
    }

	/// <summary>
	/// Time.time of the last appended sample, used to throttle recordData.
	/// </summary>
	private float lastPositionSend;
	
    #endregion

    #region Getter - Setter
    public Vector3 getPosition()
    {
        return carTransform.position;
    }

    public Transform getHeadPivot()
    {
        return headPivot.transform;
    }

	private float opponentPositionTimestamp;

	private Vector3 opponentVelocity;
	private Vector3 opponentPosition;
	private Vector3 opponentRotation;
	
    public Transform getCamPivot()
    {
        return camPivot;
    }

    /// <summary>
    /// Absolute travelled z, combining the wrapped position with totalDistance, divided by 1000.
    /// </summary>
    public float getDistance()
    {
        return ((totalDistance + carTransform.position.z)) / 1000f;
    }
    /// <summary>
    /// The dashboard is shown when the rider is hidden and hidden when the rider is shown.
    /// </summary>
    public void hideRider(bool hide = true)
    {
        riderController.HideRider(hide);

        if (dashboardTransform != null)
        {
            dashboardTransform.gameObject.SetActive(hide);
        }

    }

	/// <summary>
	/// Holds the running GearUp or GearDown coroutine so that a new shift can stop it first.
	/// </summary>
	IEnumerator gearUpDownEnumarator;
    #endregion

    #region Extra
    /// <summary>
    /// Collision rectangle in the x–z plane, centered on the car. The left edge shifts by tan(body
    /// roll) * 0.3: a 10 degree roll shifts it about 0.05. Euler angles near 360 give a negative
    /// tangent, so the shift goes the other way.
    /// </summary>
    public Rect rect
    {
        get
        {
            float zRot = Mathf.Tan(bodyTransform.localRotation.eulerAngles.z * Mathf.Deg2Rad) * 0.3f;

            return new Rect(carTransform.position.x - halfWidth - zRot, carTransform.position.z - halfLength, halfWidth * 2, halfLength * 2);
        }
    }

    /// <summary>
    /// Clamps x to ±availableRoadWidth and squares the car's rotation on contact. Example: with a
    /// limit of 5, the edge hit fires once on crossing 5 and can fire again only after x returns
    /// inside ±4.8.
    /// </summary>
    void checkRoadCollission()
    {


        if (!canHitRoadSide)
        {
            if (carTransform.position.x < availableRoadWidth - 0.2f && carTransform.position.x > -availableRoadWidth + 0.2f)
            {
                canHitRoadSide = true;
            }
        }

        if (carTransform.position.x > availableRoadWidth)
        {
            carTransform.position = new Vector3(availableRoadWidth, carTransform.position.y, carTransform.position.z);
            carTransform.rotation = Quaternion.identity;

            if (canHitRoadSide)
            {
                canHitRoadSide = false;
                hitRoadSide(false);
            }
        }
        else if (carTransform.localPosition.x < -availableRoadWidth)
        {
            carTransform.position = new Vector3(-availableRoadWidth, carTransform.position.y, carTransform.position.z);
            carTransform.rotation = Quaternion.identity;

            if (canHitRoadSide)
            {
                canHitRoadSide = false;
                hitRoadSide(true);
            }
        }
    }

    void hitRoadSide(bool isLeft)
    {
        // Below speed 50, an edge hit is a knock: speed drops by 15, but not below baseSpeed. At
        // 50 or more it counts as a crash, and speed goes to zero with the crash effect on the
        // touched side.
        if (currentSpeed < 50)
        {
            CameraController.instance.shakeCamera(currentSpeed);
            totalGasDuration = 0;
            currentSpeed = Mathf.Max(baseSpeed, currentSpeed - 15);
            soundController.playFromPool(AudioType.HIT);
        }
        else
        {
            GameController.instance.playerMadeCrash(CollisionType.NONE);
            CameraController.instance.shakeCamera(currentSpeed);
            InGameController.instance.displayBrokenGlass(isLeft);

            if (isLeft)
            {
                GameController.instance.playCrashParticleAtPos(transform.position - halfWidth * Vector3.right, true);
            }
            else
            {
                GameController.instance.playCrashParticleAtPos(transform.position + halfWidth * Vector3.right, true);
            }

            currentSpeed = 0;
            soundController.playFromPool(AudioType.CRASH);
            soundController.fadeOutCarEngineVolume();
        }
    }
    #endregion

    #region gears

    /// <summary>
    /// Marks a gear change and lowers currentRPM by upgradedAcceleration * 50 per second, one step
    /// per frame end, until it is no longer above newRPM. Update also rewrites currentRPM from
    /// rpmForSpeed every frame.
    /// </summary>
    IEnumerator GearUp(float newRPM)
    {
        isChangingGear = true;
        while (currentRPM > newRPM)
        {
            currentRPM -= cachedCarData.upgradedAcceleration * Time.deltaTime * 50;
            yield return new WaitForEndOfFrame();
        }
        isChangingGear = false;
    }

    /// <summary>
    /// Counterpart of GearUp for downshifts: it raises currentRPM twice as fast until it reaches
    /// newRPM, then clears isChangingGear.
    /// </summary>
    IEnumerator GearDown(float newRPM)
    {

        isChangingGear = true;
        while (currentRPM < newRPM)
        {
            currentRPM += cachedCarData.upgradedAcceleration * Time.deltaTime * 100;
            yield return new WaitForEndOfFrame();
        }
        isChangingGear = false;
    }

    /// <summary>
    /// Muzzle flashes on shifts are skipped at the lowest quality level.
    /// </summary>
    void playMuzzle()
    {
        if (DataController.instance.qualityLevel > 0)
        {
            foreach (ParticleSystem muzzle in muzzleParticleSystems)
            {
                muzzle.Play();
            }
        }
    }

    /// <summary>
    /// Maps speed to RPM within the current gear's band: gear 1 spans about 500 to 3000 and higher
    /// gears about 2000 to 3000. Example with thresholds 40 apart: gear 1 at 60 gives 2500 * 21 /
    /// 40 + 500 = 1812.5, and gear 2 at 100 gives 1000 * 21 / 40 + 2000 = 2525.
    /// </summary>
    float rpmForSpeed()
    {
        float result;

        if (cachedCarData.upgradedMaxSpeed > 1)
        {
            if (currentGear == 1)
            {
                result = 2500f * ((currentSpeed - speedAtGears[currentGear] + 1f) / (speedAtGears[currentGear + 1] - speedAtGears[currentGear])) + 500;
            }
            else if (currentGear > 1)
            {
                result = 1000f * ((currentSpeed - speedAtGears[currentGear] + 1f) / (speedAtGears[currentGear + 1] - speedAtGears[currentGear])) + 2000f;
            }
            else
            {
                result = 0;
            }
        }
        else
        {
            // Used only when top speed is 1 or less. It scales against speedAtGears[2] alone
            // rather than the width of a gear band.
            result = 2500f * ((currentSpeed - speedAtGears[1] + 1f) / speedAtGears[2]) + 500;
        }

        return result;
    }

    #endregion

}
