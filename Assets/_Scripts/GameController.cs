/*
 * Runs one play session of the driving game. Start reads the menu choices from DataController to
 * set the game type, lane type and weather, then loads the traffic, level and car prefabs from
 * Resources; resetProperties and carReady then switch the scene's controllers on and start the
 * countdown. During play, input and tutorial events arrive through handlers subscribed in
 * OnEnable, and Update decays the near-pass multipliers, drains nitro and tracks speed. In
 * multiplayer, Update also replays the opponent's timestamped events against gameTime while the
 * record methods queue the local player's own events. Most state is static, so other controllers
 * read it directly and Start or resetProperties must clear it for each new round; crashes,
 * pausing, game over, rematches and the scene-leaving buttons are all handled here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using I2.Loc;

/// <summary>
/// Static fields keep their values when a scene is loaded again, so anything not cleared in Start
/// or resetProperties carries over from the previous round.
/// </summary>
public class GameController : MonoBehaviour {

    /// <summary>
    /// Each event is checked for null before it is raised. gamePaused fires in pauseButtonClicked,
    /// gameResumed or gameStarted in screenTimerEnded, gameEnded in displayGameOver and
    /// displayRaceEnd, and gameRestarted in restartButtonClicked.
    /// </summary>
    public delegate void GameStatusHandler();
    public static event GameStatusHandler gamePaused, gameResumed, gameStarted, gameEnded, gameRestarted;

    public delegate void ExtraTimeStatusHandler();
    public static event ExtraTimeStatusHandler extraTimeStarted, extraTimeEnded;

    /// <summary>
    /// Starts as INGAME, but resetProperties sets STARTING and screenTimerEnded moves it to INGAME.
    /// Most input handlers act only while it is INGAME.
    /// </summary>
    public static GameStatus _gameStatus = GameStatus.INGAME;
    public static GameStatus gameStatus {
       get{ return _gameStatus; }
       set{ _gameStatus = value; }
    }

    public static bool isInExtraTime = false;
    /// <summary>
    /// Both durations are cleared by resetProperties. Update accumulates currentHighSpeedDuration
    /// while the car is at speed 100 or more and drops it to zero below that.
    /// </summary>
    public static float currentOppositeLaneDuration = 0.0f;
    public static float currentHighSpeedDuration = 0.0f;

    /// <summary>
    /// Armed in carReady from DataController for non-multiplayer games. Each flag is consumed once,
    /// by Update or playerMadeNearPass, which freezes Time.timeScale and shows the matching
    /// tutorial.
    /// </summary>
    public static bool willDisplayTutorialForHighSpeed = false;
    public static bool willDisplayTutorialForFrontLift = false;
    public static bool willDisplayTutorialForNitro = false;

    /// <summary>
    /// Incremented by playerMadeCrash and reset to zero by resetProperties.
    /// </summary>
    public static int crashCount = 0;

    /// <summary>
    /// Down means the lift button is held. Active means the lift is currently applied to the car,
    /// and it can be ended early by braking or crashing while the button is still down.
    /// </summary>
    public static bool isfrontLiftActive = false;
    public static bool isfrontLiftDown = false;

    /// <summary>
    /// isNitroDown follows the button, isNitroActive means nitro is burning, and isNitroUsed stays
    /// true for the rest of the round once nitro has fired.
    /// </summary>
    public static bool isNitroActive = false;
    public static bool isNitroDown = false;
    public static bool isNitroUsed = false;

    /// <summary>
    /// nitroTimeLeft is drained by Time.deltaTime while nitro is active, so it counts seconds of
    /// boost. nitroTotalTime caps the refills that near passes give.
    /// </summary>
    public static float nitroTimeLeft = 0.0f;
    public static float nitroTotalTime = 0.0f;

    /// <summary>
    /// The multipliers grow by one per near pass and fall back to 1 once nearPassMaximumDuration
    /// passes without another one. maxScoreMultiplier keeps the round's peak.
    /// </summary>
    public static int selfScoreMultiplier = 1;
    public static int opponentScoreMultiplier = 1;
    public static int maxScoreMultiplier = 1;

    /// <summary>
    /// A multiplier above 1 lasts 4 seconds after the last near pass, and each near pass is worth
    /// 100 times the multiplier that was current before it.
    /// </summary>
    private const float nearPassMaximumDuration = 4.0f;
    private const float nearPassScore = 100.0f;
    public static float lastSelfNearPassTime = 0.0f; 
    public static float lastOpponentNearPassTime = 0.0f; 

    /// <summary>
    /// selfScore grows only through playerMadeNearPass in this class. opponentScore is not written
    /// here.
    /// </summary>
    public static float selfScore;
    public static float opponentScore;

    public static int eliminatedPolice = 0;

    /// <summary>
    /// Set in Start when the cars are spawned, then used by most methods below. opponentController
    /// exists only in multiplayer.
    /// </summary>
    public static CarController carController;
    public static CarController opponentController;

    /// <summary>
    /// Some of these inspector references are overwritten in Awake with the components' static
    /// instances.
    /// </summary>
    public InGameController inGameController;
    public PoliceUIController policeUIController;
    public RacingUIController racingUIController;
    public MultiPlayerUIController multiplayerUIController;
    public GameOverController gameOverController;
    public LevelController levelController;
    public TrafficController trafficController;
    public RacingController racingController;
    public MultiPlayerTrafficController multiplayerTrafficController;

    public CameraController cameraController;
    public SoundController soundController;
    public ExtraLifeUIController extraLifeUIController;

    /// <summary>
    /// Holds the real time at which a multiplayer app went to the background. OnApplicationPause
    /// compares it with the time on return.
    /// </summary>
    private static float timePaused = 0.0f;

    /// <summary>
    /// Snapshot fields read by the getters at the end of the class. prepareFinalValues fills
    /// distance, score, XP and eliminated police; the duration fields are only cleared here.
    /// </summary>
    private static float finalDistance = 0.0f;
    private static int finalNearPassCount = 0;
    public static float finalMaxSpeed = 0.0f;
    public static float finalWrongLaneDuration = 0.0f;
    public static float finalHighspeedDuration = 0.0f;
    public static float finalFrontliftDuration = 0.0f;
    public static float finalScore = 0.0f;
    public static int finalXP = 0;
    public static int finalEliminatedPolice = 0;

    /// <summary>
    /// A non-racing player may continue after a crash with a ticket while ticketContinueCount is
    /// below ticketContinueLimit, which is one continue per round by default.
    /// </summary>
    public static int ticketContinueLimit = 1;
    public static int ticketContinueCount = 0;

    /// <summary>
    /// Shown when a race or multiplayer target ends, by displayFlagAnimation, and turned off by
    /// hideFlagAnimation.
    /// </summary>
    public Animator flagAnimator;
    public GameObject flagCamera;

    /// <summary>
    /// Spawned in Start for multiplayer rooms with a target distance and for non-elimination races;
    /// resetProperties positions it for each round.
    /// </summary>
    public GameObject finishLinePrefab;
    private GameObject finishLine;

    /// <summary>
    /// One crash particle is spawned in Start and reused for every crash; playCrashParticleAtPos
    /// moves it and restarts it.
    /// </summary>
    private GameObject crashParticleGO;
    private ParticleSystem crashParticle;

    /// <summary>
    /// Start picks the skybox and road shaders from these depending on whether snow or rain is
    /// active.
    /// </summary>
    public Shader roadSpecularShader;
    public Shader roadReflectiveSpecularShader;
    public Shader skyBoxShader;
    public Shader unlitTextureShader;

    [System.NonSerialized]
    public static bool customizedGame = false;

    /// <summary>
    /// gameStartTime is set by carReady and shifted on resume from background. The multiplayer
    /// finish times are measured in gameTime and compared when deciding on rematches.
    /// </summary>
    public static float gameStartTime;
    public static float multiplayerSelfFinishTime;
    public static float multiplayerOpponentFinishTime;
    public static float multiplayerRealFinishTime;

    /// <summary>
    /// Remembers what to do once sign-in succeeds; authenticationSucceeded runs it and then clears
    /// it to NONE.
    /// </summary>
    private TaskAfterSignIn taskAfterSignIn;

    /// <summary>
    /// Game-clock seconds since carReady. Because Time.time is scaled, the clock does not advance
    /// while Time.timeScale is 0.
    /// </summary>
    public static float gameTime
    {
        get
        {
            return Time.time - gameStartTime;
        }
    }
        
    /// <summary>
    /// nextIngameData holds the next opponent event waiting for its timestamp. The two lists gather
    /// the local player's data for multiplayer, and isRecording gates every record method.
    /// </summary>
    public static IngameData nextIngameData;
    public static bool isRecording = true;
    public static List<float> multiplayerDataCar = new List<float> ();
    public static List<IngameData> multiplayerDataEvents = new List<IngameData> ();

    private static GameController _instance;
    /// <summary>
    /// Searches the scene only when no instance is cached yet; Awake normally sets the cache first.
    /// </summary>
    public static GameController instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = FindObjectOfType<GameController>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Caches the other controllers' singletons and marks the menu state as in-game before any
    /// Start runs.
    /// </summary>
    void Awake()
    {
        _instance = this;

        inGameController = InGameController.instance;
        gameOverController = GameOverController.instance;
        cameraController = CameraController.instance;
        soundController = SoundController.instance;
        extraLifeUIController = ExtraLifeUIController.instance;

        MenuController.menuState = MenuState.INGAME;
    }
	/// <summary>
	/// Order matters here: the game type must be settled before the traffic, weather and level are
	/// chosen, the level must exist before its shaders are set, and the car must exist before
	/// resetProperties, which reads carController.carData.
	/// </summary>
	void Start ()
    {
        crashParticleGO = (GameObject)Instantiate(Resources.Load("Particles/crashParticle") as GameObject);
        crashParticle = crashParticleGO.GetComponent<ParticleSystem>();

        // Starts a fresh recording for this round, since these static lists would otherwise keep
        // the previous round's events.
        isRecording = true;
        multiplayerDataCar = new List<float>();
        multiplayerDataEvents = new List<IngameData>();

        bool isWeatherConditionsActive = false;

        ApplicationController.playerCar = DataController.instance.lastSelectedCarModel;
        // In customizable mode the real game type is derived: racing if so flagged, Police if the
        // police rate is above zero, otherwise Missions with the chosen lane type. Racing and
        // Police force one-way lanes.
        customizedGame = (DataController.instance.selectedGameType == GameType.Customizable);
        if(customizedGame)
        {
            if(DataController.instance.customizableModeIsRacing)
            {
                ApplicationController.currentGameType = GameType.Racing;
                ApplicationController.currentLaneType = LaneType.Oneway;

            } else if(DataController.instance.customizableModePoliceRate > 0)
            {
                ApplicationController.currentGameType = GameType.Police;
                ApplicationController.currentLaneType = LaneType.Oneway;

            } else
            {
                ApplicationController.currentGameType = GameType.Missions;
                ApplicationController.currentLaneType = DataController.instance.selectedLaneType;
            }
        } else
        {
            ApplicationController.currentGameType = DataController.instance.selectedGameType;
        }

        // Multiplayer gets its own traffic controller, and every other type gets the normal one.
        // Later code uses whichever of the two fields was set.
        if(ApplicationController.currentGameType == GameType.Multiplayer)
        {
            GameObject multiplayerTrafficControllerGO = (GameObject)Instantiate(Resources.Load("General/MultiPlayerTrafficController") as GameObject);
            multiplayerTrafficController = multiplayerTrafficControllerGO.GetComponent<MultiPlayerTrafficController>();

        } else
        {
            GameObject trafficControllerGO = (GameObject)Instantiate(Resources.Load("General/TrafficController") as GameObject);
            trafficController = trafficControllerGO.GetComponent<TrafficController>();
        }

        // Races take their weather from the current race, with snow checked before rain. Other
        // types use the selected level, where customizable games use the chosen weather string and
        // the Winter level maps Standard to snow and Night to rain.
        if(ApplicationController.currentGameType == GameType.Racing)
        {
            racingController = RacingController.instance;
            if(racingController.currentRace.snow)
            {
                GameObject snowGO = (GameObject)Instantiate(Resources.Load("Effects/Snow") as GameObject);
                snowGO.GetComponent<SnowController>().SetQuality(DataController.instance.qualityLevel);
                isWeatherConditionsActive = true;
            } else if(racingController.currentRace.rain)
            {
                GameObject rainGO = (GameObject)Instantiate(Resources.Load("Effects/Rain") as GameObject);
                rainGO.GetComponent<RainController>().SetQuality(DataController.instance.qualityLevel);
                isWeatherConditionsActive = true;
            }
        } else
        {
            ApplicationController.currentLevelType = DataController.instance.selectedLevel;
            ApplicationController.currentWeatherType = DataController.instance.getSelectedWeatherForLevel(ApplicationController.currentLevelType);

            if(ApplicationController.currentGameType == GameType.Police)
            {
                ApplicationController.currentLaneType = LaneType.Oneway;

            } else
            {
                ApplicationController.currentLaneType = DataController.instance.selectedLaneType;
            }

            if(customizedGame)
            {
                if(DataController.instance.customizableModeWeatherMode == "snow")
                {
                    GameObject snowGO = (GameObject)Instantiate(Resources.Load("Effects/Snow") as GameObject);
                    snowGO.GetComponent<SnowController>().SetQuality(DataController.instance.qualityLevel);
                    isWeatherConditionsActive = true;
                } else if(DataController.instance.customizableModeWeatherMode == "rain")
                {
                    GameObject rainGO = (GameObject)Instantiate(Resources.Load("Effects/Rain") as GameObject);
                    rainGO.GetComponent<RainController>().SetQuality(DataController.instance.qualityLevel);
                    isWeatherConditionsActive = true;
                }
            } else
            {
                if(ApplicationController.currentLevelType == LevelType.Winter)
                {
                    if(ApplicationController.currentWeatherType == WeatherType.Standard)
                    {
                        GameObject snowGO = (GameObject)Instantiate(Resources.Load("Effects/Snow") as GameObject);
                        snowGO.GetComponent<SnowController>().SetQuality(DataController.instance.qualityLevel);
                        isWeatherConditionsActive = true;

                    } else if(ApplicationController.currentWeatherType == WeatherType.Night)
                    {
                        GameObject rainGO = (GameObject)Instantiate(Resources.Load("Effects/Rain") as GameObject);
                        rainGO.GetComponent<RainController>().SetQuality(DataController.instance.qualityLevel);
                        isWeatherConditionsActive = true;
                    }
                }
            }
        }

        // The level prefab is loaded by the level type's name under Theme, for example the Winter
        // level type loads Theme/Winter.
        GameObject level = (GameObject)Instantiate(Resources.Load("Theme/" + ApplicationController.currentLevelType) as GameObject);
        levelController = level.GetComponent<LevelController>();

        // With snow or rain active, fog density is set, the skybox switches to the unlit shader
        // and the sky light is hidden. Non-winter levels also get the reflective road shader
        // instead of the plain specular one.
        if(isWeatherConditionsActive)
        {
            RenderSettings.fogDensity = 0.007f;
            cameraController.skyboxGO.GetComponent<MeshRenderer> ().material.shader = unlitTextureShader;
            levelController.hideSkyLight();
            if(ApplicationController.currentLevelType != LevelType.Winter)
            {
                levelController.roadMaterial.shader = roadReflectiveSpecularShader;
            }

        } else
        {
            cameraController.skyboxGO.GetComponent<MeshRenderer> ().material.shader = skyBoxShader;
            if(ApplicationController.currentLevelType != LevelType.Winter)
            {
                levelController.roadMaterial.shader = roadSpecularShader;
            }
        }

        // The player car is created from the car model saved in ApplicationController.playerCar at
        // the top of Start.
        carController = CarController.InstantiatePlayer(ApplicationController.playerCar);

        if(ApplicationController.currentGameType == GameType.Multiplayer)
        {
            // A finish line is spawned only for rooms with a positive target distance;
            // resetProperties places it later.
            if(MultiplayerConnection.SelectedRoomType.TargetDistance > 0)
            {
                finishLine = (GameObject)Instantiate(finishLinePrefab);
            }
            opponentController = CarController.InstantiateOpponent(MultiplayerConnection.OpponentCarData.CarModel, MultiplayerConnection.OpponentCarData.ColorID, MultiplayerConnection.OpponentCarData.DecalID, MultiplayerConnection.OpponentCarData.TireID);
            // The two players start at mirrored x positions, 1.75 and -1.75, so each client shows
            // both cars side by side without overlap.
            if(MultiplayerConnection.GameData.IsPlayer1)
            {
                carController.transform.position = new Vector3 (1.75f, 0f, 0f);
                opponentController.transform.position = new Vector3 (-1.75f, 0f, 0f);
            } else
            {
                carController.transform.position = new Vector3 (-1.75f, 0f, 0f);
                opponentController.transform.position = new Vector3 (1.75f, 0f, 0f);
            }

        } else if(ApplicationController.currentGameType == GameType.Racing)
        {

            // Elimination races get no finish line, so finishLine stays null and resetProperties
            // skips its placement.
            if(racingController.currentRace.raceMode != RaceMode.Elimination)
            {
            finishLine = (GameObject)Instantiate (finishLinePrefab); 
        }
        carController.realignPosition(true);

        } else
        {
            carController.realignPosition(true);
        }

        // Sends a design event naming the screen, either the multiplayer room or the customizable
        // settings.
        if(ApplicationController.currentGameType == GameType.Multiplayer)
        {
            GGAnalytics.instance.SendDesignEvent("Screen:MultiPlayer Game - " + MultiplayerConnection.SelectedRoomType.Name, 1f);
        } else
        {
            GGAnalytics.instance.SendDesignEvent("Screen:Customizable Settings", 1f);
        }

        // resetProperties clears the round state and sets STARTING; carReady then enables the
        // controllers and starts the countdown.
        resetProperties();
        carReady();

        Shader.WarmupAllShaders();
    }
    /// <summary>
    /// Every handler subscribed here is removed in OnDisable. Because the events are static, a
    /// missing removal would keep a destroyed controller subscribed after a scene change.
    /// </summary>
    void OnEnable()
    {
        InputController.frontLiftPressed += frontLiftPressed;
        InputController.frontLiftReleased += frontLiftReleased;
        InputController.nitroPressed += nitroPressed;
        InputController.nitroReleased += nitroReleased;
        InputController.pausePressed += pauseButtonClicked;
        InputController.resumePressed += resumeButtonClicked;
        InputController.settingsPressed += settingsButtonClicked;
        InputController.restartPressed += restartButtonClicked;
        InputController.nextPressed += nextButtonClicked;
        InputController.homePressed += homeButtonClicked;
        InputController.highScoresPressed += highScoresClicked;
        InputController.garagePressed += garageClicked;
        InGameController.screenTimerEnded += screenTimerEnded;
        TutorialController.tutorialEnded += tutorialEnded;
        TutorialController.frontLiftTutorialEnded += frontLiftTutorialEnded;
        TutorialController.nitroTutorialEnded += nitroTutorialEnded;
        TutorialController.highSpeedTutorialEnded += highSpeedTutorialEnded;
        GarnodorManager.authenticationSucceededEvent += authenticationSucceeded;
        GarnodorManager.connectivityChangedEvent += connectivityChanged;
    }
    void OnDisable()
    {
        InputController.frontLiftPressed -= frontLiftPressed;
        InputController.frontLiftReleased -= frontLiftReleased;
        InputController.nitroPressed -= nitroPressed;
        InputController.nitroReleased -= nitroReleased;
        InputController.pausePressed -= pauseButtonClicked;
        InputController.resumePressed -= resumeButtonClicked;
        InputController.settingsPressed -= settingsButtonClicked;
        InputController.restartPressed -= restartButtonClicked;
        InputController.nextPressed -= nextButtonClicked;
        InputController.homePressed -= homeButtonClicked;
        InputController.highScoresPressed -= highScoresClicked;
        InputController.garagePressed -= garageClicked;
        InGameController.screenTimerEnded -= screenTimerEnded;
        TutorialController.tutorialEnded -= tutorialEnded;
        TutorialController.frontLiftTutorialEnded -= frontLiftTutorialEnded;
        TutorialController.nitroTutorialEnded -= nitroTutorialEnded;
        TutorialController.highSpeedTutorialEnded -= highSpeedTutorialEnded;
        GarnodorManager.authenticationSucceededEvent -= authenticationSucceeded;
        GarnodorManager.connectivityChangedEvent -= connectivityChanged;
    }

    /// <summary>
    /// Single-player games pause when sent to the background, unless the game is not INGAME or the
    /// extra-life dialog is open. Multiplayer cannot pause, so it tracks how long the app was away
    /// instead.
    /// </summary>
    private void OnApplicationPause(bool isClosed)
    {
        if(ApplicationController.currentGameType != GameType.Multiplayer)
        {
            if(isClosed)
            {
                if(gameStatus == GameStatus.INGAME && !ExtraLifeUIController.isOpen)
                {
                    pauseButtonClicked();
                }
            }
        } else
        {
            if(ApplicationController.currentGameType == GameType.Multiplayer && gameStatus == GameStatus.GAMEOVER)
            {
                return;
            }

            // On going to the background, the real time is stored so the gap can be measured on
            // return.
            if(isClosed)
            {
                timePaused = Time.realtimeSinceStartup;

            } else
            {
                // An absence over 3 seconds ends the match as disconnected. Otherwise
                // gameStartTime moves back by the gap, so gameTime jumps forward; for example,
                // away 2 s at gameTime 30 resumes at 32, and opponent events stamped in between
                // fall due at once.
                if(timePaused > 0 && Time.realtimeSinceStartup - timePaused > 3)
                {
                    endMultiplayerGameWithDisconnect();

                } else
                {
                    gameStartTime -= Time.realtimeSinceStartup - timePaused;
                }
            }
        }
    }

    /// <summary>
    /// Runs the task queued before sign-in, which shows the leaderboards when it was
    /// DISPLAYLEADERBOARDS, and then resets it so a later sign-in does nothing extra.
    /// </summary>
    void authenticationSucceeded(string userId)
    {
        switch(taskAfterSignIn)
        {
            case TaskAfterSignIn.DISPLAYLEADERBOARDS:
                CyraRex.PGS.ShowLeaderboards();
                break;
        }
        taskAfterSignIn = TaskAfterSignIn.NONE;
    }

    /// <summary>
    /// Matters only in multiplayer: losing the connection starts the 4-second countdown to end the
    /// match, and reconnecting within it cancels that countdown.
    /// </summary>
    void connectivityChanged(bool nowConnected)
    {
        if(ApplicationController.currentGameType == GameType.Multiplayer)
        {
            if(nowConnected)
            {
                hideConnectionLost();
            } else
            {
                displayConnectionLostAndEndGame();
            }
        }
    }

    /// <summary>
    /// Moves the shared particle to the hit point and parents it to the car that crashed, keeping
    /// its world position, so it travels with that car. Stop followed by Play restarts it even if
    /// it is still running.
    /// </summary>
    public void playCrashParticleAtPos(Vector3 position, bool isSelf)
    {
        crashParticleGO.transform.position = position;
        crashParticle.transform.SetParent(isSelf ? carController.transform : opponentController.transform, true);
        crashParticle.Stop(true);
        crashParticle.Play(true);
    }

	/// <summary>
	/// Enables the game-type UI and the core controllers. It then starts the game clock, arms
	/// tutorials outside multiplayer and starts the on-screen countdown, and it is called from both
	/// Start and playAgain.
	/// </summary>
	public void carReady()
    {
        if(ApplicationController.currentGameType == GameType.Multiplayer)
        {
            opponentController.enabled = true;
            multiplayerUIController.enabled = true;

        } else if(ApplicationController.currentGameType == GameType.Police)
        {
            policeUIController.enabled = true;

        } else if(ApplicationController.currentGameType == GameType.Racing)
        {
            racingUIController.enabled = true;
        }

        carController.enabled = true;
        inGameController.enabled = true;
        levelController.enabled = true;
        cameraController.enabled = true;
        gameOverController.enabled = true;
        soundController.enabled = true;
        LoadingController.hide();
        // gameTime counts from here, so recorded multiplayer event times and finish times are
        // measured from the moment the car became ready.
        gameStartTime = Time.time;
        if(ApplicationController.currentGameType == GameType.Multiplayer)
        {
            multiplayerTrafficController.enabled = true;
            willDisplayTutorialForHighSpeed = false;
            willDisplayTutorialForFrontLift = false;
            willDisplayTutorialForNitro = false;

        } else
        {
            trafficController.enabled = true;
            if(DataController.instance.shouldDisplayTutorialForHighSpeed)
            {
                willDisplayTutorialForHighSpeed = true;
            }
            if(DataController.instance.shouldDisplayTutorialForFrontLift)
            {
                willDisplayTutorialForFrontLift = true;
            }
            if(DataController.instance.shouldDisplayTutorialForNitro)
            {
                willDisplayTutorialForNitro = true;
            }
        }
        InGameController.instance.startTimer();
        // Counts this round as a play, which covers both a fresh start and a restart through
        // playAgain.
        DataController.playCount++;
	}
    /// <summary>
    /// The first tutorial sets time back to normal speed and turns the traffic on again if it
    /// exists, then restarts the countdown.
    /// </summary>
    public void tutorialEnded()
    {
        Time.timeScale = 1.0f;
        if(trafficController != null)
        {
            trafficController.enabled = true;
        }
        InGameController.instance.startTimer();
    }
    /// <summary>
    /// The feature tutorials only restart the countdown. Time.timeScale is restored to 1 in
    /// screenTimerEnded, which is subscribed in OnEnable.
    /// </summary>
    public void frontLiftTutorialEnded()
    {
        InGameController.instance.startTimer();
    }
    public void nitroTutorialEnded()
    {
        InGameController.instance.startTimer();
    }
    public void highSpeedTutorialEnded()
    {
        InGameController.instance.startTimer();
    }

    /// <summary>
    /// Places the finish line on the road at the given z distance, slightly above the surface at y
    /// 0.02.
    /// </summary>
    public void showFinishLine(float distance)
    {
        finishLine.transform.position = new Vector3(0.0f, 0.02f, distance);
    }

    /// <summary>
    /// Sets status to INGAME and restores time scale. It raises gameResumed when coming out of a
    /// pause and gameStarted otherwise, and a multiplayer client that has lost its connection
    /// starts the connection-lost sequence first.
    /// </summary>
    public void screenTimerEnded()
    {
        if(ApplicationController.currentGameType == GameType.Multiplayer && !MultiplayerConnection.isConnected)
        {
            displayConnectionLostAndEndGame();
        }
        Time.timeScale = 1.0f;
        GameStatus lastGameStatus = gameStatus;
        gameStatus = GameStatus.INGAME;
        if(lastGameStatus == GameStatus.PAUSED)
        {
            if(gameResumed != null)
            {
                gameResumed();
            }
        } else
        {
            if(gameStarted != null)
            {
                gameStarted();
            }
        }
    }

    /// <summary>
    /// Restarts a round in the same scene. The car, traffic and race UI are reset before
    /// resetProperties and carReady repeat the start-up steps.
    /// </summary>
    public void playAgain()
    {
        Time.timeScale = 1.0f;
        LoadingController.display(false, false);
        carController.resetCar();
        trafficController.resetTraffic();

        if(ApplicationController.currentGameType == GameType.Racing)
        {
            racingUIController.resetRace();

        } else if(ApplicationController.currentGameType == GameType.Multiplayer)
        {
            multiplayerUIController.resetRace();
        }
        resetProperties();
        carReady();
    }

    /// <summary>
    /// Static, but it works through instance and carController, so it can run only after Start has
    /// created the car. It also stops every coroutine and pending Invoke on this object, which
    /// cancels delayed game-over or connection-lost calls from the previous round.
    /// </summary>
    public static void resetProperties()
    {
        instance.StopAllCoroutines();
        instance.CancelInvoke();
        gameStatus = GameStatus.STARTING;
        InputController.isGasPressed = false;
        InputController.isBrakePressed = false;
        carController.carStatus = CarStatus.NORMAL;

        crashCount = 0;

        selfScore = 0.0f;
        finalNearPassCount = 0;
        finalHighspeedDuration = 0.0f;
        finalFrontliftDuration = 0.0f;
        currentOppositeLaneDuration = 0.0f;
        currentHighSpeedDuration = 0.0f;
        finalWrongLaneDuration = 0.0f;
        finalMaxSpeed = 0.0f;

        isfrontLiftActive = false;

        selfScoreMultiplier = 1;
        maxScoreMultiplier = 1;
        lastSelfNearPassTime = 0.0f;

        ticketContinueCount = 0;
        multiplayerSelfFinishTime = 0;
        multiplayerOpponentFinishTime = 0;
        eliminatedPolice = 0;

        isNitroUsed = false;
        isNitroDown = false;
        isNitroActive = false;
        isfrontLiftDown = false;

        // Nitro is filled to the car's upgraded capacity, except in NoNitro races where both
        // values are zero, so nitroPressed never fires.
        if(ApplicationController.currentGameType != GameType.Racing || RacingController.instance.currentRace.raceMode != RaceMode.NoNitro)
        {
            nitroTotalTime = carController.carData.upgradedNitro;
            nitroTimeLeft = carController.carData.upgradedNitro;
        } else
        {
            nitroTotalTime = 0;
            nitroTimeLeft = 0;
        }

        // The finish line sits at the race distance or at the room target times 1000 when that
        // falls within the level length. Otherwise it is parked at z -3000; for example,
        // TargetDistance 2 gives z 2000 if the level is longer than that.
        if(instance.finishLine != null)
        {
            if(ApplicationController.currentGameType == GameType.Racing)
            {
                if(instance.racingController.currentRace.distance < instance.levelController.levelLength)
                {
                    instance.finishLine.transform.position = new Vector3 (0.0f, 0.02f, instance.racingController.currentRace.distance);
                } else
                {
                    instance.finishLine.transform.position = new Vector3 (0.0f, 0.02f, -3000.0f);
                }

            } else if(ApplicationController.currentGameType == GameType.Multiplayer)
            {
                if(MultiplayerConnection.SelectedRoomType.TargetDistance * 1000 < instance.levelController.levelLength)
                {
                    instance.finishLine.transform.position = new Vector3 (0.0f, 0.02f, MultiplayerConnection.SelectedRoomType.TargetDistance * 1000f);

                } else
                {
                    instance.finishLine.transform.position = new Vector3 (0.0f, 0.02f, -3000.0f);
                }
            }
        }
        SoundController.instance.fadeInMusicVolume();
        ApplicationController.cacheInterstitial();
    }

    /// <summary>
    /// Front lift works only while INGAME and only for cars whose carData.nitro is above zero.
    /// Pressing it records a lift-on event for multiplayer.
    /// </summary>
    private void frontLiftPressed()
    {
        if(gameStatus == GameStatus.INGAME && carController.carData.nitro > 0.0f)
        {
            isfrontLiftDown = true;
            isfrontLiftActive = true;
            carController.frontLift();
            recordLiftChanged(true);
        }

    }
    /// <summary>
    /// Clears the held flag and ends the lift under the same conditions that allowed it to start.
    /// </summary>
    private void frontLiftReleased()
    {
        if(gameStatus == GameStatus.INGAME && carController.carData.nitro > 0.0f)
        {
            isfrontLiftDown = false;
            endfrontLift();
        }
    }
    /// <summary>
    /// Guarded on isfrontLiftActive, so it runs at most once per lift whether it is ended by
    /// release, brake or crash.
    /// </summary>
    private void endfrontLift()
    {
        if (isfrontLiftActive && gameStatus == GameStatus.INGAME)
        {
            isfrontLiftActive = false;
            carController.frontLiftDown();
            recordLiftChanged(false);
        }
    }
    /// <summary>
    /// isNitroDown is set before the status check so that a button held during a refill can fire
    /// later, because playerMadeNearPass calls this again when the button is down and nitro is not
    /// active. Nothing happens while nitro is already burning or the tank is empty.
    /// </summary>
    private void nitroPressed()
    {
        isNitroDown = true;
        if (gameStatus == GameStatus.INGAME)
        {
            if(isNitroActive || nitroTimeLeft <= 0.0f)
            {
                return;
            }

            isNitroUsed = true;
            isNitroActive = true;
            recordNitroChanged(true);
            SoundController.instance.startNitroSound();
            carController.turnExhaustOn();
            // In races whose bonus depends on not using nitro, that bonus is lost the moment nitro
            // fires.
            if(ApplicationController.currentGameType == GameType.Racing)
            {
                if(racingController.currentRace.bonusType == RaceBonusType.WhenNotUseNitro)
                {
                    racingUIController.setRaceBonus(false);
                }
            }
        }
    }
    /// <summary>
    /// The held flag is cleared only while INGAME, so releasing during a pause leaves isNitroDown
    /// set.
    /// </summary>
    private void nitroReleased()
    {
        if (gameStatus == GameStatus.INGAME)
        {
            isNitroDown = false;
            endNitro();
        }
    }
    /// <summary>
    /// Returns early if nitro is not active, so crashes, releases and an empty tank can all call it
    /// safely in any order.
    /// </summary>
    private void endNitro()
    {
        if(!isNitroActive)
        {
            return;
        }

        isNitroActive = false;
        recordNitroChanged(false);
        SoundController.instance.stopNitroSound();
        carController.turnExhaustOff();
    }


	// Update is called once per frame
	void Update ()
    {
        // The multiplier resets once 4 seconds pass with no near pass; for example, a last pass at
        // t=10 keeps a multiplier above 1 until t passes 14.
        if(selfScoreMultiplier > 1 && (nearPassMaximumDuration + lastSelfNearPassTime) < Time.time)
        {
            selfScoreMultiplier = 1;
        }
        if(opponentScoreMultiplier > 1 && (nearPassMaximumDuration + lastOpponentNearPassTime) < Time.time)
        {
            opponentScoreMultiplier = 1;
        }

        if(carController.currentSpeed > finalMaxSpeed)
        {
            finalMaxSpeed = carController.currentSpeed;
        }
        // Braking cancels an active front lift even while the lift button is held.
        if(isfrontLiftActive && InputController.isBrakePressed)
        {
            endfrontLift();
        }

        // Nitro drains in scaled seconds and stops by itself when the tank reaches zero or below.
        if(isNitroActive)
        {
            nitroTimeLeft -= Time.deltaTime;
            if(nitroTimeLeft <= 0.0f)
            {
                endNitro();
            }
        }

        // The high-speed tutorial appears the first time speed reaches 100. The front-lift
        // tutorial appears above 120 and only for cars with a positive carData.nitro; both freeze
        // time until their tutorial ends.
        if(willDisplayTutorialForHighSpeed && carController.currentSpeed >= 100.0f)
        {
            willDisplayTutorialForHighSpeed = false;
            Time.timeScale = 0.0f;
            TutorialController.displayHighSpeed();
        }
        if(carController.carData.nitro > 0.0f && willDisplayTutorialForFrontLift && carController.currentSpeed > 120.0f)
        {
            willDisplayTutorialForFrontLift = false;
            Time.timeScale = 0.0f;
            TutorialController.displayfrontLift();
        }

        // currentHighSpeedDuration counts an unbroken stretch at speed 100 or more and restarts
        // from zero whenever the car drops below it.
        if (gameStatus == GameStatus.INGAME)
        {
            if (carController.currentSpeed >= 100.0f)
            {
                currentHighSpeedDuration += Time.deltaTime;
            } else
            {
                currentHighSpeedDuration = 0.0f;
            }
        }

        if(ApplicationController.currentGameType == GameType.Multiplayer)
        {
            if(gameStatus == GameStatus.INGAME || gameStatus == GameStatus.STARTING)
            {
                // Reaching the room's target ends the round for this player only. It records the
                // finish, marks GAMEOVER and starts the rematch-offer coroutine if the opponent
                // has already finished.
                if(carController.getDistance () > MultiplayerConnection.SelectedRoomType.TargetDistance)
                {
                    recordTargetFinished();
                    MultiplayerConnection.GameData.SelfFinished = true;
                    inGameController.hideUI();
                    displayFlagAnimation();
                    multiplayerRealFinishTime = Time.realtimeSinceStartup;
                    soundController.fadeOutCarEngineVolume();
                    gameStatus = GameStatus.GAMEOVER;
                    if(multiplayerOpponentFinishTime > 0)
                    {
                        StartCoroutine(ShouldOpponentAskRematch());
                    }
                }

            }

            //Multiplayer Input Data From Opponent
                if(MultiplayerConnection.GameData.MultiplayerData.HasIngameDataLeft && nextIngameData == null)
                {
                    // At most one opponent event is pulled per frame and held until its Time is
                    // not after gameTime, so the opponent's run plays back on the same clock as
                    // the local one.
                    nextIngameData = MultiplayerConnection.GameData.MultiplayerData.GetNextIngameData();
                }
                if(nextIngameData != null && nextIngameData.Time <= gameTime)
                {
                    switch(nextIngameData.DataType)
                    {
                        // Type 1 is a crash. If the opponent's car crashed and that AI car was not
                        // already crashed, the opponent is marked crashed and the particle is
                        // played on the hit side: right, left or front.
                        case 1:
                            IngameDataCrash ingameDataCrash = (IngameDataCrash)nextIngameData;

                            if(ingameDataCrash.CarCrashed && !multiplayerTrafficController.aiControllers[ingameDataCrash.AIIndex].isCrashed)
                            {
                                opponentController.carStatus = CarStatus.CRASHED;
                                opponentController.Invoke("makeInvulnerable", 1.0f);
                                if(ingameDataCrash.CollisionType == CollisionType.RIGHT)
                                {
                                    playCrashParticleAtPos(opponentController.transform.position + opponentController.halfWidth * Vector3.right, false);
                                } else if(ingameDataCrash.CollisionType == CollisionType.LEFT)
                                {
                                    playCrashParticleAtPos(opponentController.transform.position - opponentController.halfWidth * Vector3.right, false);
                                } else
                                {
                                    playCrashParticleAtPos(opponentController.transform.position + opponentController.halfLength * Vector3.forward, false);
                                }
                            }

                            // The AI car is stopped as crashed only when it is within 10 units of
                            // the opponent in z and the opponent is within 300 units of the
                            // player. Stopping it also sets isRecording to false, so later record
                            // calls add nothing.
                            if(Mathf.Abs(multiplayerTrafficController.aiControllers[ingameDataCrash.AIIndex].aiTransform.position.z - opponentController.transform.position.z) < 10.0f)
                            {
                                if(Mathf.Abs(carController.carTransform.position.z - opponentController.transform.position.z) < 300.0f)
                                {
                                    isRecording = false;
                                    if(ingameDataCrash.CollisionType == CollisionType.BACK) 
                                    {
                                        multiplayerTrafficController.aiControllers[ingameDataCrash.AIIndex].speed = opponentController.currentSpeed;
                                    }
                                    multiplayerTrafficController.aiControllers[ingameDataCrash.AIIndex].isCrashed = true;
                                    multiplayerTrafficController.aiControllers[ingameDataCrash.AIIndex].isColliderEnabled = false;
                                    multiplayerTrafficController.aiControllers[ingameDataCrash.AIIndex].switchStops(true);
                                }
                            }
                            nextIngameData = null;
                            break;
                        // Type 2 copies the opponent's new multiplier and restarts its 4-second
                        // decay window from now.
                        case 2:
                            IngameDataMultiplierChanged ingameDataMultiplierChanged = (IngameDataMultiplierChanged)nextIngameData;
                            opponentScoreMultiplier = ingameDataMultiplierChanged.Multiplier;
                            lastOpponentNearPassTime = Time.time;
                            nextIngameData = null;
                            break;
                        // Type 3 is the opponent finishing. Its finish time is stored, and the
                        // rematch-offer coroutine starts if the local player is no longer INGAME.
                        case 3:
                            multiplayerOpponentFinishTime = gameTime;
                            if(gameStatus != GameStatus.INGAME)
                            {
                                StartCoroutine(ShouldOpponentAskRematch());
                            }
                            nextIngameData = null;
                            break;
                        // Types 4 and 5 mirror the opponent's nitro exhaust and front-lift state
                        // on its car.
                        case 4:
                            IngameDataNitroChanged ingameDataNitroChanged = (IngameDataNitroChanged)nextIngameData;
                            if(ingameDataNitroChanged.isOn)
                            {
                                opponentController.turnExhaustOn();
                            } else
                            {
                                opponentController.turnExhaustOff();
                            }
                            nextIngameData = null;
                            break;
                        case 5:
                            IngameDataLiftChanged ingameDataLiftChanged = (IngameDataLiftChanged)nextIngameData;
                            if(ingameDataLiftChanged.isOn)
                            {
                                opponentController.frontLift();
                            } else
                            {
                                opponentController.frontLiftDown();
                            }
                            nextIngameData = null;
                            break;
                    }
                }
        }
    }

    /// <summary>
    /// Turns on the camera that shows the flag and plays its animation; hideFlagAnimation turns the
    /// camera off again.
    /// </summary>
    public void displayFlagAnimation()
    {
        flagCamera.SetActive(true);
        flagAnimator.Play("flagAnimation");
    }

    public void hideFlagAnimation()
    {
        flagCamera.SetActive(false);
    }

    /// <summary>
    /// Returns the fraction of the 4-second multiplier window left, or 1 when there is no
    /// multiplier; for example, a last pass at 10 read at 11 gives (14-11)/4 = 0.75.
    /// </summary>
    public static float getSelfScoreMultiplierTimeLeftPercent()
    {
        if(selfScoreMultiplier == 1)
        {
            return 1.0f;
        } else
        {
            return ((nearPassMaximumDuration + lastSelfNearPassTime) - Time.time) / nearPassMaximumDuration;
        }
    }

    public static float getOpponentScoreMultiplierTimeLeftPercent()
    {
        if(opponentScoreMultiplier == 1)
        {
            return 1.0f;
        } else
        {
            return ((nearPassMaximumDuration + lastOpponentNearPassTime) - Time.time) / nearPassMaximumDuration;
        }
    }

    /// <summary>
    /// Each record method adds a timestamped event only in multiplayer while isRecording is true.
    /// The event types match the cases replayed in Update.
    /// </summary>
    public void recordCrash(CollisionType collisionType, AIController aiController, bool carCrashed)
    {
        if(ApplicationController.currentGameType == GameType.Multiplayer && isRecording)
        {
            multiplayerDataEvents.Add(new IngameDataCrash(gameTime, aiController.multiplayerIndex, collisionType, carCrashed));
        }
    }

    public void recordMultiplierChange()
    {
        if(ApplicationController.currentGameType == GameType.Multiplayer && isRecording)
        {
            multiplayerDataEvents.Add(new IngameDataMultiplierChanged(gameTime, selfScoreMultiplier));
        }
    }

    /// <summary>
    /// The self finish time is stored in every game type, even when no event is recorded.
    /// </summary>
    public void recordTargetFinished()
    {
        multiplayerSelfFinishTime = gameTime;
        if(ApplicationController.currentGameType == GameType.Multiplayer && isRecording)
        {
            multiplayerDataEvents.Add(new IngameDataFinished(gameTime));
        }
    }

    public void recordNitroChanged(bool isOn)
    {
        if(ApplicationController.currentGameType == GameType.Multiplayer && isRecording)
        {
            multiplayerDataEvents.Add(new IngameDataNitroChanged(gameTime, isOn));
        }
    }

    public void recordLiftChanged(bool isOn)
    {
        if(ApplicationController.currentGameType == GameType.Multiplayer && isRecording)
        {
            multiplayerDataEvents.Add(new IngameDataLiftChanged(gameTime, isOn));
        }
    }

    /// <summary>
    /// A race continue costs 5 tickets and ends the race as skipped. Any other continue costs 1
    /// ticket and puts the car back on the road, and both add to ticketContinueCount.
    /// </summary>
    public void playerContinuesWithTicket(bool isRace = false)
    {
        try
        {
            ticketContinueCount++;
            if(isRace)
            {
                DataController.instance.tickets -= 5;
                displayRaceEnd(true);
                GGAnalytics.instance.SendDesignEvent("Continue With Ticket:Skip:" + ApplicationController.currentGameType.ToString(), 1f);
            } else
            {
                DataController.instance.tickets--;
                carController.realignCar();
                GGAnalytics.instance.SendDesignEvent("Continue With Ticket:Continue:" + ApplicationController.currentGameType.ToString(), 1f);
            }
        } catch(System.Exception)
        {
            
        }
    }

    /// <summary>
    /// Stops the car and shows game over after one second, giving the crash time to play out.
    /// </summary>
    public void endGame()
    {
        carController.Invoke("stopCar", 1.0f);
        Invoke("displayGameOver", 1.0f);
    }

    /// <summary>
    /// Ends lift and nitro, counts the crash and voids a no-crash race bonus. The car recovers when
    /// it has an extra life, in multiplayer, or in races other than NoCrash; otherwise non-race
    /// games offer a ticket continue if any remain, races are lost after one second, and everything
    /// else ends.
    /// </summary>
    public void playerMadeCrash(CollisionType collisionType)
    {
        if(isfrontLiftActive)
        {
            endfrontLift();
        }

        endNitro();

        crashCount++;

        if(ApplicationController.currentGameType == GameType.Racing)
        {
            if(racingController.currentRace.bonusType == RaceBonusType.WhenDoNotCrash)
            {
                racingUIController.setRaceBonus(false);
            }
        }

        carController.carStatus = CarStatus.CRASHED;
        if(carController.hasExtraLife || ApplicationController.currentGameType == GameType.Multiplayer
            || (ApplicationController.currentGameType == GameType.Racing && racingController.currentRace.raceMode != RaceMode.NoCrash))
        {
            carController.hasExtraLife = false;
            carController.Invoke("realignCar", 1.5f);

        } else if(ApplicationController.currentGameType != GameType.Racing && ticketContinueCount < ticketContinueLimit)
        {
            extraLifeUIController.display(false);
        } else if(ApplicationController.currentGameType == GameType.Racing)
        {
            racingUIController.Invoke("lostRacingDelayed", 1.0f);
        } else
        {
            endGame();
        }
    }

    /// <summary>
    /// Takes the final-value snapshot first, so the pause screen can show current results, then
    /// freezes time and raises gamePaused.
    /// </summary>
    public void pauseButtonClicked()
    {
        prepareFinalValues();

        Time.timeScale = 0.0f;
        gameStatus = GameStatus.PAUSED;
        PauseController.instance.display();
        if(gamePaused != null)
        {
            gamePaused();
        }
    }
    /// <summary>
    /// Does not change the status itself. The restarted countdown ends in screenTimerEnded, which
    /// sees PAUSED and raises gameResumed.
    /// </summary>
    public void resumeButtonClicked()
    {
        InGameController.instance.startTimer();
        PauseController.instance.hide();
    }

    private void settingsButtonClicked()
    {
        SettingsController.display();
    }

    /// <summary>
    /// Holds the running connection-lost coroutine, so only one runs at a time and
    /// hideConnectionLost can stop it.
    /// </summary>
    private static IEnumerator connectionLostEnumerator;

    public GameObject connectionLostLabel;

    /// <summary>
    /// Ignores repeat calls while the countdown is already running.
    /// </summary>
    private void displayConnectionLostAndEndGame()
    {
        if(connectionLostEnumerator != null)
        {
            return;
        }
        connectionLostEnumerator = displayConnectionLostAndEndGameEnumerator();
        StartCoroutine(connectionLostEnumerator);
    }

    /// <summary>
    /// Does nothing when no countdown is running. Otherwise it stops the coroutine, hides the label
    /// and clears the handle so a later loss can start a new one.
    /// </summary>
    private void hideConnectionLost()
    {
        if(connectionLostEnumerator == null)
        {
            return;
        }
        StopCoroutine(connectionLostEnumerator);
        connectionLostLabel.SetActive(false);
        connectionLostEnumerator = null;
    }

    /// <summary>
    /// Shows the label for 4 scaled seconds and clears the handle before ending the match as
    /// disconnected.
    /// </summary>
    private IEnumerator displayConnectionLostAndEndGameEnumerator()
    {
        connectionLostLabel.SetActive(true);
        yield return new WaitForSeconds(4);

        connectionLostLabel.SetActive(false);
        connectionLostEnumerator = null;

        endMultiplayerGameWithDisconnect();
    }


    /// <summary>
    /// Freezes the game and shows a localized popup whose only button returns home through
    /// homeButtonClicked.
    /// </summary>
    private void endMultiplayerGameWithDisconnect()
    {
        gameStatus = GameStatus.GAMEOVER;
        Time.timeScale = 0.0f;

        PopupController.display(ScriptLocalization.connectionlost, ScriptLocalization.youaredisconnected);
        PopupController.addButton(ScriptLocalization.ok, homeButtonClicked, PopupButtonColor.YELLOW);
    }

    /// <summary>
    /// A player with fewer coins than the room bet is offered the store instead. A rematch request
    /// is sent only within 10 real seconds of this player's finish, and later requests show the
    /// rejected message.
    /// </summary>
    private void requestMultiplayerRematch()
    {
        if(DataController.instance.coins < MultiplayerConnection.SelectedRoomType.Bet)
        {
            PopupController.display(ScriptLocalization.warning, ScriptLocalization.notenoughcoinsforroom);
            PopupController.addButton(ScriptLocalization.no, null, PopupButtonColor.GRAY);
            PopupController.addButton(ScriptLocalization.yes, () =>
            {
                ApplicationController.shouldForwardToStore = true;
                LoadingController.display(false, false);
                Application.LoadLevel("mainmenu");
            
            }, PopupButtonColor.YELLOW);

        } else
        {
            if(Time.realtimeSinceStartup - 10.0f < multiplayerRealFinishTime)
            {
                waitingOpponentGO.SetActive(true);
                rematchEnumerator = MultiplayerConnection.Instance.RematchOpponent(
                    delegate(bool isSuccess, GameData GameData) 
                {
                    waitingOpponentGO.SetActive(false); 
                    if(isSuccess)
                    {
                        DataController.instance.removeCoins(MultiplayerConnection.SelectedRoomType.Bet, CoinTransactionType.MULTIPLAYERBET);
                        LoadingController.display(false, false);
                        Application.LoadLevel("game");

                    } else
                    {
                        PopupController.display(ScriptLocalization.warning, ScriptLocalization.opponentrejected);
                        PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
                    } 
                }
                );
                StartCoroutine(rematchEnumerator);
            } else
            {
                PopupController.display(ScriptLocalization.warning, ScriptLocalization.opponentrejected);
                PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
            }
        }
    }

    /// <summary>
    /// After a random 2 to 4 seconds, it returns early if this player has already asked for a
    /// rematch. Otherwise it offers the opponent's rematch when both finish times lie within the
    /// synced maximum gap and a roll under the synced percentage succeeds.
    /// </summary>
    private IEnumerator ShouldOpponentAskRematch()
    {
        yield return new WaitForSeconds(Random.Range(2.0f, 4.0f));
        if(rematchEnumerator != null)
        {
            yield break;
        }
        if(multiplayerOpponentFinishTime > 0 && System.Math.Abs(multiplayerOpponentFinishTime - multiplayerSelfFinishTime) < ApplicationController.instance.syncedData.rematchMaxDiff
            && Random.Range(0.0f, 100.0f) < ApplicationController.instance.syncedData.rematchPercent)
        {
            PopupController.display(ScriptLocalization.rematch, ScriptLocalization.rematchoffer.Replace("%1", MultiplayerConnection.GameData.Opponent.Name));
            PopupController.addButton(ScriptLocalization.no, null, PopupButtonColor.GRAY);
            // Accepting checks coins against the bet again and otherwise starts the rematch,
            // showing a generic error if it fails.
            PopupController.addButton(ScriptLocalization.yes, () =>
            {
                if(DataController.instance.coins < MultiplayerConnection.SelectedRoomType.Bet)
                {
                    PopupController.display(ScriptLocalization.warning, ScriptLocalization.notenoughcoinsforroom);
                    PopupController.addButton(ScriptLocalization.no, null, PopupButtonColor.GRAY);
                    PopupController.addButton(ScriptLocalization.yes, () =>
                    {
                        ApplicationController.shouldForwardToStore = true;
                        LoadingController.display(false, false);
                        Application.LoadLevel("mainmenu");

                    }, PopupButtonColor.YELLOW);
                } else
                {
                    LoadingController.display(false, false);
                    opponentRematchEnumerator = MultiplayerConnection.Instance.RematchOpponent(
                        delegate(bool isSuccess, GameData GameData) 
                    {
                        if(isSuccess)
                        {
                            DataController.instance.removeCoins(MultiplayerConnection.SelectedRoomType.Bet, CoinTransactionType.MULTIPLAYERBET);
                            Application.LoadLevel("game");
                        } else
                        {
                            LoadingController.hide(); 
                            PopupController.display(ScriptLocalization.error, ScriptLocalization.unknownerror);
                            PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
                        } 
                    }
                    );
                    StartCoroutine(opponentRematchEnumerator);
                }

            }, PopupButtonColor.YELLOW);
        }
    }
    /// <summary>
    /// rematchEnumerator belongs to this player's own request; ShouldOpponentAskRematch checks it
    /// to avoid offering a second rematch.
    /// </summary>
    private IEnumerator rematchEnumerator, opponentRematchEnumerator;

    /// <summary>
    /// Hides the waiting overlay, clears the requested flag and stops this player's pending request
    /// if there is one.
    /// </summary>
    public void rematchCancelButtonClicked()
    {
        waitingOpponentGO.SetActive(false);
        MultiplayerConnection.IsRematchRequested = false;

        if(rematchEnumerator != null)
        {
            StopCoroutine(rematchEnumerator);
            rematchEnumerator = null;
        }
    }

    public GameObject waitingOpponentGO;

    /// <summary>
    /// In multiplayer, restart means a rematch, which is allowed only after the opponent has
    /// finished. Single-player restarts ask for confirmation while paused but restart at once after
    /// game over.
    /// </summary>
    private void restartButtonClicked()
    {
        if(ApplicationController.currentGameType == GameType.Multiplayer)
        {
            if(multiplayerOpponentFinishTime > 0)
            {
                requestMultiplayerRematch();

            } else
            {
                PopupController.display(ScriptLocalization.warning, ScriptLocalization.pleasewaitopponent);
                PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
            }

        } else
        {
            if(gameStatus == GameStatus.PAUSED)
            {
                PopupController.display(ScriptLocalization.pleaseconfirm, ScriptLocalization.areyousuretorestart);
                PopupController.addButton(ScriptLocalization.cancel, null, PopupButtonColor.GRAY);
                PopupController.addButton(ScriptLocalization.yes, () =>
                {
                    PauseController.instance.hide();
                    gameStatus = GameStatus.STARTING;
                    if(gameRestarted != null)
                    {
                        gameRestarted();
                    }
                    playAgain();
                    inGameController.displayUI();
                    GGAnalytics.instance.SendDesignEvent("Game Restarted:" + ApplicationController.currentGameType.ToString() + ":Game is not Over", 1f);
                }, PopupButtonColor.YELLOW);

            } else
            {
                gameOverController.hideGameOverScreen();
                gameStatus = GameStatus.STARTING;
                if(gameRestarted != null)
                {
                    gameRestarted();
                }
                playAgain();
                inGameController.displayUI();
                GGAnalytics.instance.SendDesignEvent("Game Restarted:" + ApplicationController.currentGameType.ToString() + ":Game Over", 1f);

                // Builds the car's model and five upgrade levels joined by dashes, for example a
                // model with levels 3, 2, 1, 0 and 4 gives model-3-2-1-0-4. This string is sent
                // with the race-start progression event.
                CarData carData = carController.carData;
                string race = carController.carData.model + "-" + carData.maxSpeedUpgradeLevel + "-" +
                    carData.accelerationUpgradeLevel + "-" + carData.handlingUpgradeLevel + "-" +
                    carData.brakingUpgradeLevel + "-" + carData.nitroUpgradeLevel;
                if(ApplicationController.currentGameType == GameType.Racing)
                {
                    GGAnalytics.instance.SendProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "Racing" + ApplicationController.currentLevelType.ToString(), "Race " + RacingController.instance.currentRace.id, race);
                }
            }
        }
    }

    /// <summary>
    /// Restores time and sends a home-bound multiplayer player to the rooms list, saving the game
    /// first if it was not over. It then reports whether the game was abandoned while paused or
    /// after it ended, and loads the main menu.
    /// </summary>
    private void homeButtonClicked()
    {
        ApplicationController.hideBanner();
        Time.timeScale = 1.0f;

        LoadingController.display(false, false);
        if(ApplicationController.currentGameType == GameType.Multiplayer)
        {
            ApplicationController.shouldForwardToRooms = true;
            if(gameStatus != GameStatus.GAMEOVER)
            {
                MultiplayerConnection.Instance.SaveGame(null, null, false, false);
            }
        }
        CyraRex.Tools.disableConnectionMonitor();
        if(gameStatus == GameStatus.PAUSED)
        {
            GGAnalytics.instance.SendDesignEvent("Game Abandoned:" + ApplicationController.currentGameType + ":Game is not Over", 1f);
        } else
        {
            GGAnalytics.instance.SendDesignEvent("Game Abandoned:" + ApplicationController.currentGameType + ":Game Over", 1f);
        }
        Application.LoadLevel("mainmenu");
    }

    /// <summary>
    /// Loads the main menu with a flag that asks it to open the garage.
    /// </summary>
    private void garageClicked()
    {
        ApplicationController.hideBanner();
        Time.timeScale = 1.0f;
        LoadingController.display(false, false);
        ApplicationController.shouldForwardToGarage = true;
        Application.LoadLevel("mainmenu");
    }

    /// <summary>
    /// Chooses where the main menu should forward to: the map for multiplayer, after saving an
    /// unfinished game; the races list for RESPECTIVE racing; and the map otherwise.
    /// </summary>
    private void nextButtonClicked()
    {
        ApplicationController.hideBanner();
        Time.timeScale = 1.0f;
        LoadingController.display(false, false);
        if(ApplicationController.currentGameType == GameType.Multiplayer)
        {
            if(gameStatus != GameStatus.GAMEOVER)
            {
                MultiplayerConnection.Instance.SaveGame(null, null, false, false);
            }
            ApplicationController.shouldForwardToMap = true;

        } else if(racingController.currentRacingType == RacingType.RESPECTIVE)
        {
            ApplicationController.shouldForwardToRaces = true;

        } else
        {
            ApplicationController.shouldForwardToMap = true;
        }
        CyraRex.Tools.disableConnectionMonitor();
        Application.LoadLevel("mainmenu");
    }
    /// <summary>
    /// When not signed in, it queues the leaderboard request so authenticationSucceeded can show it
    /// once sign-in completes.
    /// </summary>
    private void highScoresClicked()
    {
        if(CyraRex.PGS.IsSignedIn)
        {
            CyraRex.PGS.ShowLeaderboards();
        } else
        {
            taskAfterSignIn = TaskAfterSignIn.DISPLAYLEADERBOARDS;
            CyraRex.PGS.SignIn();
        }
    }

    /// <summary>
    /// XP is the score times 0.0033, truncated; for example, a score of 10000 gives 33 XP.
    /// </summary>
    private void prepareFinalValues()
    {
        finalDistance = carController.getDistance();
        finalScore = selfScore;
        finalEliminatedPolice = eliminatedPolice;
        finalXP = (int)(selfScore * 0.0033f);
    }

    /// <summary>
    /// Snapshots the results, sets GAMEOVER and raises gameEnded before the UI switches to the
    /// game-over screen and the music fades out.
    /// </summary>
    public void displayGameOver()
    {
        prepareFinalValues();
        gameStatus = GameStatus.GAMEOVER;
        if(gameEnded != null)
        {
            gameEnded();
        }
        inGameController.hideUI();
        gameOverController.displayGameOverScreen();
        SoundController.instance.fadeOutMusicVolume();
    }

    /// <summary>
    /// Ends a race or multiplayer round with the flag animation and hands the result screen to the
    /// matching UI controller. skipRace is passed through to the racing UI.
    /// </summary>
    public void displayRaceEnd(bool skipRace = false)
    {
        Debug.Log("displayRaceEnd 1");
        gameStatus = GameStatus.GAMEOVER;
        if(gameEnded != null)
        {
            gameEnded();
        }
        inGameController.hideUI();
        displayFlagAnimation();

        if(ApplicationController.currentGameType == GameType.Racing)
        {
            racingUIController.displayRaceEnd(skipRace);

        } else if(ApplicationController.currentGameType == GameType.Multiplayer)
        {
            multiplayerUIController.displayRaceEnd();
        }
        Debug.Log("displayRaceEnd 2");
    }

    /// <summary>
    /// Scores 100 times the current multiplier and then raises the multiplier; for example, a
    /// multiplier of 3 adds 300 and becomes 4. It also records the change, adds 0.5 s of nitro up
    /// to the tank size except in NoNitro races, and may show the nitro tutorial.
    /// </summary>
    public static void playerMadeNearPass(float direction)
    {
        lastSelfNearPassTime = Time.time;
        InGameController.instance.playNearMissAnimation(direction, (int) (nearPassScore * selfScoreMultiplier));

        selfScore += (nearPassScore * selfScoreMultiplier);
        selfScoreMultiplier++;
        instance.recordMultiplierChange();
        maxScoreMultiplier = Mathf.Max(maxScoreMultiplier, selfScoreMultiplier);

        if(ApplicationController.currentGameType == GameType.Racing)
        {
            if(RacingController.instance.currentRace.raceMode != RaceMode.NoNitro)
            {
                nitroTimeLeft = Mathf.Min(nitroTimeLeft + 0.5f, nitroTotalTime);
            }
        } else
        {
            nitroTimeLeft = Mathf.Min(nitroTimeLeft + 0.5f, nitroTotalTime);
        }

        if(nitroTotalTime > 0.0f && willDisplayTutorialForNitro)
        {
            willDisplayTutorialForNitro = false;
            Time.timeScale = 0.0f;
            TutorialController.displayNitro();
        }

        // Restarts nitro for a player who kept the button held while the tank was empty.
        if(isNitroDown && !isNitroActive)
        {
            instance.nitroPressed();
        }
        finalNearPassCount++;
    }

    public static float getFinalScore()
    {
        return finalScore;
    }

    public static int getFinalXP()
    {
        return finalXP;
    }

    public static float getFinalMaxSpeed()
    {
        return finalMaxSpeed;
    }

    public static float getFinalDistance()
    {
        return finalDistance;
    }

    public static int getFinalNearPass()
    {
        return finalNearPassCount;
    }

    /// <summary>
    /// These duration getters format to one decimal, so 12.345 becomes "12.3".
    /// </summary>
    public static string getFinalHighSpeed()
    {
        return finalHighspeedDuration.ToString("0.0");
    }

    public static string getFinalFrontLift()
    {
        return finalFrontliftDuration.ToString("0.0");
    }

    public static string getFinalWrongLane()
    {
        return finalWrongLaneDuration.ToString("0.0");
    }

    public static string getFinalEliminate()
    {
        return finalEliminatedPolice.ToString("0");
    }

    /// <summary>
    /// Score coins are 1 per 100 points, truncated, so 2550 points give 25 coins.
    /// </summary>
    public static int getFinalScoreCoins()
    {
        return (int)(finalScore * 0.01f);
    }

    public static int getFinalEliminateCoins()
    {
        return finalEliminatedPolice * 100;
    }

    /// <summary>
    /// Each result converts to coins at its own rate: 100 per distance unit, 20 per near pass, 10
    /// per second of high speed or front lift, 4 per second in the wrong lane and 100 per
    /// eliminated police car.
    /// </summary>
    public static int getFinalDistanceCoins()
    {
        return (int)(finalDistance * 100.0f);
    }

    public static int getFinalNearPassCoins()
    {
        return (int)(finalNearPassCount * 20.0f);
    }

    public static int getFinalHighSpeedCoins()
    {
        return (int)(finalHighspeedDuration * 10.0f);
    }
    public static int getFinalFrontLiftCoins()
    {
        return (int)(finalFrontliftDuration * 10.0f);
    }
    public static int getFinalWrongLaneCoins()
    {
        return (int)(finalWrongLaneDuration * 4.0f);
    }
    /// <summary>
    /// Sums every coin line except the score coins; for example, 3 near passes and 5 s of high
    /// speed alone give 60 + 50 = 110.
    /// </summary>
    public static int getFinalTotalCoins()
    {
        return getFinalDistanceCoins() + getFinalNearPassCoins() + getFinalHighSpeedCoins() + getFinalFrontLiftCoins() + getFinalWrongLaneCoins() + getFinalEliminateCoins();
    }
}
