/*
 * Drives the map and mode-selection menu. Each level has a horizontally scrolling map with race
 * points and online room points, a row of game-mode toggles, and popups for races, weathers,
 * online rooms, daily races and the customizable mode. The toggle handlers act only when their
 * toggle turns on. They record the choice in DataController, ApplicationController,
 * RacingController or MultiplayerConnection, then redraw the matching popup. Picking a map runs
 * showCurrentMap, which recolours the points, refreshes the weathers and re-selects the mode
 * toggle. Picking a race or room fills its info popup and sets a scroll target that Update eases
 * toward. currentMap and currentMapId must stay in step, because levels and mapToggles are indexed
 * by the id.
 */
using UnityEngine;
using System;
using UnityEngine.UI;


public class MapController : MonoBehaviour
{

    public GameObject containerGO;
    public Material desaturatedLevelMaterial;
    /// <summary>
    /// Per-map data indexed by currentMapId. Each entry supplies the race-point container, map
    /// sprite, map width, boss background and the weather list used throughout this class.
    /// </summary>
    public LevelData[] levels;
    [Header("Map")]
    public GameObject modesContainer;
    public ScrollRect mapScroll;
    public RectTransform mapRing;
    public Image mapGarageButton;
    public GameObject mapGarageUpgrade;
    public Image mapImage;
    public Text mapTitle;
    public Image mapBossPhoto;
    public Image mapBossBg;
    public Slider mapRacesProgress;
    /// <summary>
    /// One toggle per map, indexed the same way as currentMapId (0 Village up to 5 City2, as set in
    /// getCurrentMapId).
    /// </summary>
    public UnityEngine.UI.Toggle[] mapToggles;
    public Image freeModeIcon;
    public Image policeModeIcon;
    public Image onlineModeIcon;
    public Image caseOpenIcon;
    public Image customizableModeIcon;
    [Header("Game Modes")]
    public UnityEngine.UI.Toggle racesToggle;
    public UnityEngine.UI.Toggle dailyToggle;
    public UnityEngine.UI.Toggle missionsToggle;
    public UnityEngine.UI.Toggle policeToggle;
    public UnityEngine.UI.Toggle onlineToggle;
    public UnityEngine.UI.Toggle customizableToggle;
    [Header("Popups")]
    public GameObject racesContainer;
    public GameObject weathersContainer;
    public GameObject onlineContainer;
    public GameObject dailyContainer;
    public GameObject customizableContainer;
    public Text customizableVipLock;
    [Header("Races Popup")]
    public Image racesBossPhoto;
    public Image racesBossBg;
    public Text racesTitle;
    public Text racesProgress;
    public Text racesMessage;
    [Header("Race Info Popup")]
    public GameObject raceInfoContainer;
    public GameObject iconsContainer;
    public Image raceIcon;
    public Image raceIconBg;
    public Text raceMode;
    public Text raceComment;
    /// <summary>
    /// Opponent slots in the race info popup. setCurrentRaceInfo reads indices 0 to 2 of both
    /// arrays, so each needs at least three entries.
    /// </summary>
    public Image[] racerBg;
    public Image[] racerPhoto;
    public Text bossName;
    public Image bossBg;
    public Image bossPhoto;
    public Image bossStars;
    public GameObject timedBg;
    public Text timedLabel;
    public Slider difficultyBar;
    public Text distanceLabel;
    public Text distance;
    public Text prizeCoin;
    public Text bonusComment;
    public Text bonusCoin;
    public GameObject raceLocked;
    public GameObject raceDone;
    public GameObject raceButton;
    public Image raceButtonBg;

    [Header("Room Info Popup")]
    public GameObject roomInfoContainer;
    public GameObject searchingGO;
    public GameObject roomGO;
    public GameObject roomLockGO;
    public GameObject vipLockGO;
    public GameObject findButtonGO;
    public Image onlineBg;
    public Image roomBg;
    public Text roomTitle;
    public Text roomOnline;
    public Text roomPrize;
    public Text roomDistance;
    public Text roomLockedLabel;
    public Text roomWinCount;
    public MultiPlayerController multiplayerController;
    
    [Header("Weathers Popup")]
    public WeatherUI[] weathers;
    public GameObject weatherBuyButton;
    public GameObject weatherNextButton;
    public Sprite weatherScoreSprite;
    public Sprite weatherCoinSprite;
    public Text weatherTitle;
    public Text weatherComment;
    [Header("Sprites")]
    public Sprite raceNormalSprite;
    public Sprite raceNoNitroSprite;
    public Sprite raceNoTrafficSprite;
    public Sprite raceNoCrashSprite;
    public Sprite raceTimedSprite;
    public Sprite raceEliminationSprite;
    public Sprite raceBossSprite;
    public Sprite buttonRedSprite;
    public Sprite buttonYellowSprite;

    /// <summary>
    /// Condition icons found by child name under iconsContainer in Init and switched per race in
    /// setCurrentRaceInfo.
    /// </summary>
    private GameObject iconNight;
    private GameObject iconEvening;
    private GameObject iconDay;
    private GameObject iconSunny;
    private GameObject iconSnow;
    private GameObject iconRain;
    private GameObject iconPolice;
    private GameObject iconNoPolice;
    private GameObject iconTraffic;
    private GameObject iconNoTraffic;
    [HideInInspector]
    public int currentMapId;

    /// <summary>
    /// Target horizontalNormalizedPosition for the map scroll. -1 means no target, so Update leaves
    /// the scroll alone and the player can drag freely.
    /// </summary>
    private float mapScrollPos = -1f;
    /// <summary>
    /// Level shown on the map. It is loaded from DataController.selectedLevel in Init and changed
    /// by the map toggles, or by display when a finished map hands over to the next one.
    /// </summary>
    private LevelType currentMap;
    /// <summary>
    /// Guards Init so it runs once, whether Start or display comes first.
    /// </summary>
    private bool isInit;

    private static MapController _instance;
    /// <summary>
    /// Lazily located singleton. An access before Start falls back to a scene search, and Start
    /// then pins it to this component.
    /// </summary>
    public static MapController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MapController>();
            }
            return _instance;
        }
    }
    // Use this for initialization
    void Start()
    {
        _instance = this;
        Init();
    }

    /// <summary>
    /// Reads the saved level and game type and caches the condition icons by child name. The icons
    /// must exist before setCurrentRaceInfo runs, since that method calls SetActive on each of
    /// them.
    /// </summary>
    void Init()
    {
        currentMap = DataController.instance.selectedLevel;
        iconNight = GetChild.Object(iconsContainer, "night");
        iconEvening = GetChild.Object(iconsContainer, "evening");
        iconDay = GetChild.Object(iconsContainer, "day");
        iconSunny = GetChild.Object(iconsContainer, "sunny");
        iconSnow = GetChild.Object(iconsContainer, "snow");
        iconRain = GetChild.Object(iconsContainer, "rain");
        iconPolice = GetChild.Object(iconsContainer, "police");
        iconNoPolice = GetChild.Object(iconsContainer, "noPolice");
        iconTraffic = GetChild.Object(iconsContainer, "traffic");
        iconNoTraffic = GetChild.Object(iconsContainer, "noTraffic");
        // Restores the last mode the player chose, so showCurrentMap can switch on its toggle.
        ApplicationController.currentGameType = DataController.instance.selectedGameType;
        updateVipLockLabel();

        isInit = true;
    }

    /// <summary>
    /// Fills the VIP lock text with a level 5 requirement. It is also subscribed to the
    /// localisation event in OnEnable, so the text is rebuilt after a language change.
    /// </summary>
    void updateVipLockLabel()
    {
        customizableVipLock.text = I2.Loc.ScriptLocalization.Get("requirevip").Replace("{0}", "5");
    }

    // Update is called once per frame
    void Update()
    {
        // Eases the map toward mapScrollPos each frame. With the factor deltaTime * 5 at 60 fps,
        // about 8% of the remaining gap closes per frame. The target is cleared once within 0.001,
        // so later drags are not pulled back.
        if (mapScrollPos > -1f)
        {
            mapScroll.horizontalNormalizedPosition = Mathf.Lerp(mapScroll.horizontalNormalizedPosition, mapScrollPos, Time.deltaTime * 5f);
            if (Mathf.Abs(mapScroll.horizontalNormalizedPosition - mapScrollPos) < 0.001f)
            {
                mapScrollPos = -1f;
            }
        }
    }

    /// <summary>
    /// Shows the map screen. With gotoRaces, a map whose races are all won (lastRaceId at or beyond
    /// its race count) hands over to the next one: Village to Desert to Winter to City. If the next
    /// map has no progress yet (lastRaceId below zero), the race-list jump is dropped and the
    /// new-map tip shows instead.
    /// </summary>
    public void display(bool gotoRaces = false)
    {
        MenuController.menuState = MenuState.MODESELECT;
        containerGO.SetActive(true);
        // Covers display being called before Start has run Init.
        if (!isInit)
        {
            Init();
        }
        if(gotoRaces)
        {
            if (RacingController.instance.currentMap.levelType == LevelType.Village && RacingController.instance.currentMap.lastRaceId >= RacingController.instance.currentMap.races.Length)
            {
                currentMap = LevelType.Desert;
                if(RacingController.instance.maps[1].lastRaceId < 0)
                {
                    gotoRaces = false;
                    TrainerController.display(TrainingTypes.NewMap);
                }
            }
            else if (RacingController.instance.currentMap.levelType == LevelType.Desert && RacingController.instance.currentMap.lastRaceId >= RacingController.instance.currentMap.races.Length)
            {
                currentMap = LevelType.Winter;
                if (RacingController.instance.maps[2].lastRaceId < 0)
                {
                    gotoRaces = false;
                    TrainerController.display(TrainingTypes.NewMap);
                }
            }
            else if (RacingController.instance.currentMap.levelType == LevelType.Winter && RacingController.instance.currentMap.lastRaceId >= RacingController.instance.currentMap.races.Length)
            {
                currentMap = LevelType.City;
                if (RacingController.instance.maps[3].lastRaceId < 0)
                {
                    gotoRaces = false;
                    TrainerController.display(TrainingTypes.NewMap);
                }
            }
			// Saves the map chosen by the hand-over, so later visits open on it.
			DataController.instance.selectedLevel = currentMap;
        }
        else if(DataController.instance.shouldDisplayTrainerForCaseOpen && DataController.playCount > 4)
        {
            TrainerController.display(TrainingTypes.CaseOpen, caseOpenIcon);
        }
        else if(DataController.instance.shouldDisplayTrainerForOnlineMode && DataController.playCount > 8 && ApplicationController.instance.syncedData.multiplayerEnabled)
        {
            TrainerController.display(TrainingTypes.OnlineMode, onlineModeIcon);
        }
        else if(DataController.instance.shouldDisplayTrainerForPoliceMode && DataController.playCount > 12)
        {
            TrainerController.display(TrainingTypes.PoliceMode, policeModeIcon);
        }
        else if(DataController.instance.shouldDisplayTrainerForFreeMode && DataController.playCount > 16)
        {
            TrainerController.display(TrainingTypes.FreeMode, freeModeIcon);
        }
        else if (DataController.instance.shouldDisplayTrainerForCustomizableMode && DataController.playCount > 20)
        {
            TrainerController.display(TrainingTypes.CustomizableMode, customizableModeIcon);
        }
        getCurrentMapId();
		// If the toggle is already on, setting isOn again raises no change event, so the map
		// handler is called directly; otherwise switching the toggle on leads to it.
		if (mapToggles[currentMapId].isOn)
		{
			buttonMapClicked(mapToggles[currentMapId].gameObject);
		}
		else
		{
        	mapToggles[currentMapId].isOn = true;
		}
        // The map tip is offered only when not jumping to a race, so it does not compete with the
        // race popup.
        if (gotoRaces)
        {
            scrollToRaceList();
        }
        else if (DataController.instance.shouldDisplayTrainerForMap)
        {
            TrainerController.display(TrainingTypes.Map, mapBossBg, 100f);
        }
		SharedMenusController.instance.displayMaps();
        SharedMenusController.instance.hideCarArea();
        GGAnalytics.instance.SendDesignEvent("Screen:Map");
    }

    /// <summary>
    /// Cancels any opponent search before hiding, so a search is not left running behind a hidden
    /// menu.
    /// </summary>
    public void hide()
    {
        if(MultiplayerConnection.isSearching)
        {
            buttonCancelSearchClicked();
        }
        containerGO.SetActive(false);
        SharedMenusController.instance.hideMaps();
    }

    /// <summary>
    /// Sets the index without touching currentMap and updates only the map sprite, so callers must
    /// keep currentMap in step.
    /// </summary>
    public void setCurrentMapId(int id)
    {
        currentMapId = id;
        mapImage.sprite = levels[currentMapId].mapSprite;
    }

    /// <summary>
    /// Maps the LevelType enum to the fixed toggle and level index. Any other value leaves
    /// currentMapId unchanged.
    /// </summary>
    public void getCurrentMapId()
    {
        if (currentMap == LevelType.City2)
        {
            currentMapId = 5;
        }
        else if (currentMap == LevelType.Winter2)
        {
            currentMapId = 4;
        }
        else if (currentMap == LevelType.City)
        {
            currentMapId = 3;
        }
        else if (currentMap == LevelType.Winter)
        {
            currentMapId = 2;
        }
        else if (currentMap == LevelType.Desert)
        {
            currentMapId = 1;
        }
        else if (currentMap == LevelType.Village)
        {
            currentMapId = 0;
        }
    }

    /// <summary>
    /// Activates only the race-point container whose object name equals the enum name, and takes
    /// its index as currentMapId, so the order of levels decides the id here. RacingController is
    /// pointed at the same index before refreshMapRaces reads its currentMap.
    /// </summary>
    private void showCurrentMap()
    {
        for (int i = 0; i < levels.Length; i++)
        {
            if (levels[i].racePoints.name == currentMap.ToString())
            {
                levels[i].racePoints.SetActive(true);
                currentMapId = i;
            }
            else
            {
                levels[i].racePoints.SetActive(false);
            }
        }
        RacingController.instance.setCurrentMap(currentMapId);
        mapTitle.text = I2.Loc.ScriptLocalization.Get(currentMap.ToString().ToLower());
        refreshMapRaces();
        updateWeathers();
        // Switching on the toggle of the saved game type lets the mode panel follow the map
        // change. Anything unlisted, including Racing, falls back to the races toggle.
        if(ApplicationController.currentGameType == GameType.Missions)
        {
            missionsToggle.isOn = true;
        }
        else if(ApplicationController.currentGameType == GameType.Police)
        {
            policeToggle.isOn = true;
        }
        else if(ApplicationController.currentGameType == GameType.Customizable)
        {
            customizableToggle.isOn = true;
        }
        else if(ApplicationController.currentGameType == GameType.Multiplayer)
        {
            onlineToggle.isOn = true;
        }
        else
        {
            racesToggle.isOn = true;
        }
    }

    void updateMultiPlayerRoom()
    {
        MultiplayerConnection.SelectedRoomType = ApplicationController.instance.syncedData.gameTypes[currentMapId];
        setCurrentRoomInfo();
    }

    /// <summary>
    /// Recolours every point on the current map. Children tagged Race are named by race id and
    /// coloured by progress: above lastRaceId is locked, equal is current (and the ring moves
    /// there), and below is done when the bonus was earned, otherwise active. All other children
    /// are online room points.
    /// </summary>
    void refreshMapRaces()
    {
        // Parks the ring far above the map. It stays there when no point equals lastRaceId, for
        // example once every race is won.
        mapRing.anchoredPosition = new Vector2(0f, 1000f);
        int children = levels[currentMapId].racePoints.transform.childCount;
        // The map image width comes from level data, so the scroll maths in scrollToRacePoint uses
        // the real length.
        mapImage.GetComponent<RectTransform>().sizeDelta = new Vector2(levels[currentMapId].mapBackgroundLength, mapImage.GetComponent<RectTransform>().sizeDelta.y);
        for (int i = 0; i < children; i++)
        {
            GameObject child = levels[currentMapId].racePoints.transform.GetChild(i).gameObject;

            if (child.tag == "Race")
            {
                // int.Parse throws if a Race-tagged child is not named by a number.
                int id = int.Parse(child.name);
                RaceData data = RacingController.instance.getRaceData(id);
                if (data != null)
                {
                    Image lineImage = GetChild.Image(child, "line");
                    if (RacingController.instance.currentMap.lastRaceId < id)
                    {
                        GetChild.Image(child, "bg").color = GameColors.racePointLocked;
                        GetChild.Image(child, "selected").color = GameColors.racePointLocked;
                        lineImage.color = GameColors.racePointLine;
                    }
                    else if (RacingController.instance.currentMap.lastRaceId == id)
                    {
                        GetChild.Image(child, "bg").color = GameColors.racePointCurrent;
                        GetChild.Image(child, "selected").color = GameColors.racePointCurrent;
                        mapRing.anchoredPosition = child.GetComponent<RectTransform>().anchoredPosition;
                        lineImage.color = GameColors.racePointLine;
                    }
                    else
                    {
                        if (DataController.instance.getRaceBonusState(RacingController.instance.currentMap.levelType, id))
                        {
                            GetChild.Image(child, "bg").color = GameColors.racePointDone;
                            GetChild.Image(child, "selected").color = GameColors.racePointDone;
                        }
                        else
                        {
                            GetChild.Image(child, "bg").color = GameColors.racePointActive;
                            GetChild.Image(child, "selected").color = GameColors.racePointActive;
                        }
                        lineImage.color = GameColors.racePointDone;
                    }
                    Image icon = GetChild.Image(child, "icon");
                    if (data.raceMode == RaceMode.NoNitro)
                    {
                        icon.sprite = raceNoNitroSprite;
                    }
                    else if (data.raceMode == RaceMode.NoCrash)
                    {
                        icon.sprite = raceNoCrashSprite;
                    }
                    else if (data.raceMode == RaceMode.NoTraffic)
                    {
                        icon.sprite = raceNoTrafficSprite;
                    }
                    else if (data.raceMode == RaceMode.Timed)
                    {
                        icon.sprite = raceTimedSprite;
                    }
                    else if (data.raceMode == RaceMode.Elimination)
                    {
                        icon.sprite = raceEliminationSprite;
                    }
                    else if (data.raceMode == RaceMode.Boss)
                    {
                        // The boss point also drives the shared map header and the races popup:
                        // avatar, crew title and progress.
                        RacerData racerData = RacingController.instance.getRacerDataFromName(data.racers[0]);
                        // When the City map is fully won (lastRaceId equals the race count), the
                        // player's own avatar replaces the boss.
                        if(RacingController.instance.currentMap.levelType == LevelType.City && RacingController.instance.currentMap.lastRaceId == RacingController.instance.currentMap.races.Length)
                        {
                             racerData = RacingController.instance.getRacerDataFromName(RacerLabels.Player);
                        }
                        GetChild.Image(child, "mask", "avatar").sprite = racerData.avatar.avatar;
                        GetChild.Image(child, "mask", "avatar").SetNativeSize();
                        mapBossPhoto.sprite = racerData.avatar.avatar;
                        mapBossPhoto.SetNativeSize();
                        racesBossPhoto.sprite = racerData.avatar.avatar;
                        racesBossPhoto.SetNativeSize();
                        racesBossBg.sprite = levels[currentMapId].mapBossBgSprite;
                        onlineBg.sprite = levels[currentMapId].mapBossBgSprite;
                        racesTitle.text = I2.Loc.ScriptLocalization.Get(RacingController.instance.currentMap.levelType.ToString().ToLower() + "CrewName");
                        // The avatar20 boss is drawn as a black silhouette until lastRaceId
                        // reaches the last race index. With 10 races it stays black up to
                        // lastRaceId 8.
                        if(racerData.avatar.avatar.name == "avatar20" && RacingController.instance.currentMap.lastRaceId < RacingController.instance.currentMap.races.Length-1)
                        {
                            GetChild.Image(child, "mask", "avatar").color = Color.black;
                            mapBossPhoto.color = Color.black;
                            racesBossPhoto.color = Color.black;
                        }
                        else
                        {
                            GetChild.Image(child, "mask", "avatar").color = Color.white;
                            mapBossPhoto.color = Color.white;
                            racesBossPhoto.color = Color.white;
                        }
                        if (RacingController.instance.currentMap.lastRaceId > 0)
                        {
                            // Progress is races won over the total. lastRaceId 3 on a 10-race map
                            // gives 0.3 on the slider and the text %30. The int cast truncates, so
                            // 2 of 3 shows %66.
                            float val = (float)RacingController.instance.currentMap.lastRaceId / (float)RacingController.instance.currentMap.races.Length;
                            mapRacesProgress.value = val;
                            racesProgress.text = "%" + (int)(val * 100f);
                        }
                        else
                        {
                            mapRacesProgress.value = 0f;
                            racesProgress.text = "%0";
                        }
                    }
                    else
                    {
                        icon.sprite = raceNormalSprite;
                    }
                    icon.SetNativeSize();
                }
            }
            else
            {
                // Room points are not coloured on City2 and Winter2.
                if (currentMap != LevelType.City2 && currentMap != LevelType.Winter2)
                {
                    // Room points are named from 100, and each map owns four room slots. On map 1
                    // the child 102 maps to gameTypes index 102 - 100 + 4 = 6.
                    int id = int.Parse(child.name) - 100 + (currentMapId * 4);
                    MultiPlayerGameType multiPlayerGameType = ApplicationController.instance.syncedData.gameTypes[id];
                    if (multiPlayerGameType != null)
                    {
                        Image lineImage = GetChild.Image(child, "line");
                        // Rooms stay locked until the player has any race progress on this map,
                        // then unlock by VIP level.
                        if (RacingController.instance.currentMap.lastRaceId < 0)
                        {
                            GetChild.Image(child, "bg").color = GameColors.onlinePointLocked;
                            GetChild.Image(child, "selected").color = GameColors.onlinePointLocked;
                            lineImage.color = GameColors.racePointLine;
                        }
                        else
                        {
                            if (DataController.instance.playerVipLevel >= multiPlayerGameType.VipLevel)
                            {
                                GetChild.Image(child, "bg").color = GameColors.onlinePointActive;
                                GetChild.Image(child, "selected").color = GameColors.onlinePointActive;
                                lineImage.color = GameColors.onlinePointLine;
                            }
                            else
                            {
                                GetChild.Image(child, "bg").color = GameColors.onlinePointLocked;
                                GetChild.Image(child, "selected").color = GameColors.onlinePointLocked;
                                lineImage.color = GameColors.racePointLine;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Toggle groups also call this for the toggle turning off, so only the newly selected one
    /// acts. The button's object name must be a LevelType name (case ignored), or Enum.Parse
    /// throws. The chosen map is stored in both ApplicationController and DataController.
    /// </summary>
    public void buttonMapClicked(GameObject mapButtonObj)
    {
        if (mapButtonObj.GetComponent<Toggle>().isOn)
        {
            MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
            currentMap = (LevelType)Enum.Parse(typeof(LevelType), mapButtonObj.name, true);
            ApplicationController.currentLevelType = currentMap;
            DataController.instance.selectedLevel = currentMap;
            if (MultiplayerConnection.isSearching)
            {
                buttonCancelSearchClicked();
            }
            showCurrentMap();
            // Returns the scroll to the left end rather than keeping the old map's race position.
            scrollToModes(false);
        }
    }

    /// <summary>
    /// Closes every popup, opens the one for this mode, then sets the game type from the toggle's
    /// name. Daily keeps the game type that showModeInfo restored. For a locked customizable mode,
    /// showModeInfo leaves selectedGameType unchanged, but the line below still sets
    /// currentGameType to Customizable.
    /// </summary>
    public void buttonModeClicked(GameObject modeButtonObj)
    {
        if (modeButtonObj.GetComponent<Toggle>().isOn)
        {
            MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
            if (MultiplayerConnection.isSearching)
            {
                buttonCancelSearchClicked();
            }
            hideAllModeInfo();
            showModeInfo(modeButtonObj.name);
            if(modeButtonObj.name != "Daily")
            {
				ApplicationController.currentGameType = gameTypeFromName(modeButtonObj.name);
            }
        }
    }

    /// <summary>
    /// Always records the tapped weather as current, but saves it as the level's choice only when
    /// it is unlocked. A locked weather swaps the next button for the buy button, and
    /// buttonBuyWeather later reads it back through currentWeatherType.
    /// </summary>
    public void buttonWeatherClicked(Toggle weatherButtonObj)
    {
        if (weatherButtonObj.GetComponent<Toggle>().isOn)
        {
            MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
            WeatherType weatherType = weatherTypeFromName(weatherButtonObj.name);
            ApplicationController.currentWeatherType = weatherType;
            if (weatherForLevel(weatherType).isUnlocked)
            {
                DataController.instance.setSelectedWeatherForLevel(currentMap, ApplicationController.currentWeatherType);
                weatherNextButton.SetActive(true);
                weatherBuyButton.SetActive(false);
            }
            else
            {
                weatherNextButton.SetActive(false);
                weatherBuyButton.SetActive(true);
            }
        }
    }

    /// <summary>
    /// The point's object name is its race id. It is stored in currentMap.currentRaceId before
    /// setCurrentRaceInfo reads RacingController.currentRace, then the map scrolls to centre the
    /// point.
    /// </summary>
    public void buttonRaceClicked(GameObject raceObj)
    {
        if (raceObj.GetComponent<Toggle>().isOn)
        {
            MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
            RacingController.instance.currentRacingType = RacingType.NormalRacing;
            RacingController.instance.currentMap.currentRaceId = int.Parse(raceObj.name);
            if(MultiplayerConnection.isSearching)
            {
                buttonCancelSearchClicked();
            }
            setCurrentRaceInfo();
            scrollToRacePoint(raceObj);
        }
    }

    /// <summary>
    /// Uses the same name-to-index rule as refreshMapRaces. The search is cancelled only when
    /// switching to a different room id, so re-tapping the room being searched keeps the search
    /// going.
    /// </summary>
    public void buttonRoomClicked(GameObject raceObj)
    {
        if (raceObj.GetComponent<Toggle>().isOn)
        {
            MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
            int id = int.Parse(raceObj.name) - 100 + (currentMapId * 4);
            if(MultiplayerConnection.SelectedRoomType != null && MultiplayerConnection.SelectedRoomType.RoomID != ApplicationController.instance.syncedData.gameTypes[id].RoomID && MultiplayerConnection.isSearching)
            {
                buttonCancelSearchClicked();
            }
            MultiplayerConnection.SelectedRoomType = ApplicationController.instance.syncedData.gameTypes[id];
            setCurrentRoomInfo();
            scrollToRacePoint(raceObj);
        }
    }

    /// <summary>
    /// Selects the map's first room slot, index currentMapId * 4 (8 on map 2), with the same cancel
    /// rule as buttonRoomClicked.
    /// </summary>
    public void buttonMultiplayerClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        int id = currentMapId * 4;
        if(MultiplayerConnection.SelectedRoomType != null && MultiplayerConnection.SelectedRoomType.RoomID != ApplicationController.instance.syncedData.gameTypes[id].RoomID && MultiplayerConnection.isSearching)
        {
            buttonCancelSearchClicked();
        }
        MultiplayerConnection.SelectedRoomType = ApplicationController.instance.syncedData.gameTypes[id];
        setCurrentRoomInfo();
    }

    /// <summary>
    /// Buys the weather last tapped. With coins at least equal to the price, it charges, unlocks
    /// and selects the weather, then redraws the row. Otherwise a popup offers the coin store.
    /// </summary>
    public void buttonBuyWeather()
    {
        LevelWeatherData weatherData = weatherForLevel(ApplicationController.currentWeatherType);
        if (DataController.instance.coins >= weatherData.price)
        {
            DataController.instance.removeCoins(weatherData.price, CoinTransactionType.LEVELPURCHASE);
            DataController.instance.unlockWeatherForLevel(currentMap, weatherData.type);
            DataController.instance.setSelectedWeatherForLevel(currentMap, ApplicationController.currentWeatherType);
            updateWeathers();
            MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);
        }
        else
        {
            PopupController.display(I2.Loc.ScriptLocalization.warning, I2.Loc.ScriptLocalization.notenoughcoinsforitem);
            PopupController.addButton(I2.Loc.ScriptLocalization.no, null, PopupButtonColor.GRAY);
            PopupController.addButton(I2.Loc.ScriptLocalization.yes, delegate
            {
                StoreController.instance.display(StoreTypes.Coins);
            }, PopupButtonColor.YELLOW);
        }
    }

    /// <summary>
    /// Shared teardown before loading the game. It closes this menu and the shared menus, shows the
    /// loading screen (race style when isRace) and stops the menu music.
    /// </summary>
    private void hideMenu(bool isRace)
    {
        hide();
        SharedMenusController.instance.hide();
        LoadingController.display(isRace);
        MenuSoundController.stopMenuMusic();
    }

    /// <summary>
    /// Saves the mode for the next visit. Customizable opens the customise screen and stays in the
    /// menu. Other modes clear the tip flag tied to them, set one-way lanes and load the game scene
    /// at once.
    /// </summary>
    public void gotoGame()
    {
        DataController.instance.selectedGameType = ApplicationController.currentGameType;
        if (ApplicationController.currentGameType == GameType.Customizable)
        {
            CustomizeUIController.instance.display();
        }
        else
        {
            if (ApplicationController.currentGameType == GameType.Missions)
            {
                DataController.instance.shouldDisplayTrainerForFreeMode = false;
            }
            else if (ApplicationController.currentGameType == GameType.Police)
            {
                DataController.instance.shouldDisplayTrainerForPoliceMode = false;
            }
            else if (ApplicationController.currentGameType == GameType.Multiplayer)
            {
                DataController.instance.shouldDisplayTrainerForOnlineMode = false;
            }

            hideMenu(false);
            ApplicationController.currentLaneType = LaneType.Oneway;
            LoadingController.display(false);
            Application.LoadLevel("game");
        }
    }

    /// <summary>
    /// Level and weather come from the selected race, not from the map screen. The scene loads
    /// after 2 seconds through Invoke, which finds loadSceneDelayed by its name string, so a rename
    /// must update that string.
    /// </summary>
    public void gotoRace()
    {
        hideMenu(true);
        RacingController.instance.currentRacingType = RacingType.NormalRacing;
        DataController.instance.selectedGameType = GameType.Racing;
        ApplicationController.currentGameType = GameType.Racing;
        ApplicationController.currentLevelType = RacingController.instance.currentMap.levelType;
        ApplicationController.currentWeatherType = RacingController.instance.currentRace.weatherType;
		ApplicationController.currentLaneType = LaneType.Oneway;
        Invoke("loadSceneDelayed", 2f);
    }

    /// <summary>
    /// Same as gotoRace but marks the run as a daily race. Level and weather are read from
    /// RacingController's current map and race.
    /// </summary>
    public void gotoDailyRace()
    {
        RacingController.instance.currentRacingType = RacingType.DailyRacing;
        DataController.instance.selectedGameType = GameType.Racing;
        hideMenu(true);
        ApplicationController.currentGameType = GameType.Racing;
        ApplicationController.currentLevelType = RacingController.instance.currentMap.levelType;
        ApplicationController.currentWeatherType = RacingController.instance.currentRace.weatherType;
        ApplicationController.currentLaneType = LaneType.Oneway;
        Invoke("loadSceneDelayed", 2f);
    }

    /// <summary>
    /// Opens the customise screen without changing the saved game type.
    /// </summary>
    public void tryCustomizableMode()
    {
        CustomizeUIController.instance.display();
    }

    /// <summary>
    /// Target of the delayed Invoke calls in gotoRace, gotoDailyRace and startMultiPlayerGame.
    /// </summary>
    void loadSceneDelayed()
    {
        Application.LoadLevel("game");
    }

    /// <summary>
    /// Steps back one level. From an open race info popup it returns to the mode view, re-running
    /// the current mode's handler; otherwise it leaves the map for the play-now screen.
    /// </summary>
    public void buttonBackClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        if (raceInfoContainer.activeSelf)
        {
            scrollToModes(true);
        }
        else
        {
            hide();
            MenuController.menuState = MenuState.PLAYNOWSCREEN;
            MenuController.instance.displayActiveScreen();
        }
    }

    /// <summary>
    /// Selects the furthest unlocked race. Clamping keeps the name in range: lastRaceId -1 becomes
    /// race 0, and 10 on a 10-race map becomes race 9. If the toggle is already on, setting isOn
    /// raises no change, so the handler is called directly.
    /// </summary>
    public void buttonGoRaceList()
    {
        int id = RacingController.instance.currentMap.lastRaceId;
        id = Mathf.Clamp(id, 0, RacingController.instance.currentMap.races.Length - 1);
        GameObject raceObj = GetChild.Object(levels[currentMapId].racePoints, id.ToString());
        if (raceObj.GetComponent<Toggle>().isOn)
        {
            buttonRaceClicked(raceObj);
        }
        else
        {
            raceObj.GetComponent<Toggle>().isOn = true;
        }
    }

    /// <summary>
    /// Selects the map's first room point, named 100, in the same way.
    /// </summary>
    public void buttonGoRoomList()
    {
        GameObject raceObj = GetChild.Object(levels[currentMapId].racePoints, "100");
        if (raceObj.GetComponent<Toggle>().isOn)
        {
            buttonRoomClicked(raceObj);
        }
        else
        {
            raceObj.GetComponent<Toggle>().isOn = true;
        }
    }


    /// <summary>
    /// Used when display jumps to the races. The race handler sets mapScrollPos; here the position
    /// is applied at once instead of eased, and the target is cleared.
    /// </summary>
    void scrollToRaceList()
    {
        buttonGoRaceList();
        mapScroll.horizontalNormalizedPosition = mapScrollPos;
        mapScrollPos = -1f;
    }

    /// <summary>
    /// Turns a point's x into a normalized scroll value that centres it. The scroll range is the
    /// map width minus the visible width, taken as screen aspect times 720, so ratio stretches the
    /// point's fraction of the map. Example: a map 3000 wide at 1920x1080 gives a visible width of
    /// 1280 and a ratio of 3000/1720 = 1.744. A point at x 2250 is 0.75 and gives 0.5 + 0.25 *
    /// 1.744 = 0.936.
    /// </summary>
    void scrollToRacePoint(GameObject racePoint)
    {
        if (racePoint != null)
        {
            RectTransform racePointRect = racePoint.GetComponent<RectTransform>();
            float mapBgWidth = mapImage.rectTransform.rect.width;
            float cameraRatio = (float)Screen.width / (float)Screen.height;
            float ratio = mapBgWidth / (mapBgWidth - cameraRatio * 720f);
            float racePointLocalPosX = racePointRect.anchoredPosition.x / mapImage.rectTransform.rect.width;
            mapScrollPos = 0.5f + (racePointLocalPosX - 0.5f) * ratio;
        }
    }
    /// <summary>
    /// Aims the scroll at the left end. In Racing or Multiplayer, and on a comeBack, the mode
    /// handler is re-run so the races list or room panel replaces the race info popup. Only those
    /// two modes have a branch, and the daily toggle is always switched off.
    /// </summary>
    void scrollToModes(bool comeBack = false)
    {
        mapScrollPos = 0f;
        bool needsSearch = comeBack;
        if(ApplicationController.currentGameType == GameType.Racing || ApplicationController.currentGameType == GameType.Multiplayer)
        {
            needsSearch = true;
        }
        if (needsSearch)
        {
            if (ApplicationController.currentGameType == GameType.Racing)
            {
                if (racesToggle.isOn)
                {
                    buttonModeClicked(racesToggle.gameObject);
                }
                else
                {
                    racesToggle.isOn = true;
                }
            }
            else if (ApplicationController.currentGameType == GameType.Multiplayer)
            {
                if (onlineToggle.isOn)
                {
                    buttonModeClicked(onlineToggle.gameObject);
                }
                else
                {
                    onlineToggle.isOn = true;
                }
            }
        }
        if(dailyToggle.isOn)
        {
            dailyToggle.isOn = false;
        }
    }

    /// <summary>
    /// Any drag drops the pending scroll target, so Update stops pulling the map.
    /// </summary>
    public void scrollBeginDrag()
    {
        mapScrollPos = -1f;
    }

    /// <summary>
    /// With a mode name, opens that mode's popup and records the choice in selectedGameType. With
    /// no name, it switches on the toggle for the saved game type instead. Either way,
    /// currentGameType ends equal to selectedGameType.
    /// </summary>
    void showModeInfo(string mode = "")
    {
        if (mode != string.Empty)
        {
            if (mode == GameType.Racing.ToString())
            {
                racesContainer.SetActive(true);
                DataController.instance.selectedGameType = GameType.Racing;
            }
            else if (mode == GameType.Missions.ToString() || mode == GameType.Police.ToString() || (mode == GameType.Customizable.ToString() && !DataController.instance.customizableModeLocked))
            {
                weathersContainer.SetActive(true);
                if (mode == GameType.Missions.ToString())
                {
                    DataController.instance.selectedGameType = GameType.Missions;
                }
                else if (mode == GameType.Police.ToString())
                {
                    DataController.instance.selectedGameType = GameType.Police;
                }
                else if (mode == GameType.Customizable.ToString())
                {
                    DataController.instance.selectedGameType = GameType.Customizable;
                }
                // Title and comment keys are built from the mode name. Police gives
                // modepolicetitle and modepolicecomment.
                weatherTitle.text = I2.Loc.ScriptLocalization.Get("mode" + mode.ToLower() + "title");
                weatherComment.text = I2.Loc.ScriptLocalization.Get("mode" + mode.ToLower() + "comment");
                // Loads the saved weather and lane for the level before the weather row is
                // redrawn.
                getLevelSelections(DataController.instance.selectedLevel);
                updateWeathers();
            }
            else if(mode == GameType.Customizable.ToString())
            {
                customizableContainer.SetActive(true);
            }
            else if (mode == GameType.Multiplayer.ToString())
            {
                onlineContainer.SetActive(true);
                DataController.instance.selectedGameType = GameType.Multiplayer;
                buttonMultiplayerClicked();
            }
            else if (mode == "Daily")
            {
                dailyContainer.SetActive(true);
            }
        }
        else
        {
            if (DataController.instance.selectedGameType == GameType.Missions)
            {
                missionsToggle.isOn = true;
            }
            else if (DataController.instance.selectedGameType == GameType.Police)
            {
                policeToggle.isOn = true;
            }
            else if (DataController.instance.selectedGameType == GameType.Customizable)
            {
                customizableToggle.isOn = true;
            }
            else if (DataController.instance.selectedGameType == GameType.Multiplayer)
            {
                onlineToggle.isOn = true;
                buttonMultiplayerClicked();
            }
            else
            {
                racesToggle.isOn = true;
            }
        }
        ApplicationController.currentGameType = DataController.instance.selectedGameType;
    }

    /// <summary>
    /// Cancels any search, then hides all seven popups so the caller can open one.
    /// </summary>
    void hideAllModeInfo()
    {
        if (MultiplayerConnection.isSearching)
        {
            cancelFindOpponent();
        }
        racesContainer.SetActive(false);
        weathersContainer.SetActive(false);
        customizableContainer.SetActive(false);
        onlineContainer.SetActive(false);
        dailyContainer.SetActive(false);
        raceInfoContainer.SetActive(false);
        roomInfoContainer.SetActive(false);
    }

    /// <summary>
    /// Fills the race info popup for RacingController.currentRace. A race is locked when its id is
    /// above lastRaceId. Races below lastRaceId are replays that pay no prize (needsFirst). Done
    /// means the bonus is already earned, which hides the start button.
    /// </summary>
    void setCurrentRaceInfo()
    {
        if(!raceInfoContainer.activeSelf)
        {
            hideAllModeInfo();
            raceInfoContainer.SetActive(true);
        }

        RaceData currentRace = RacingController.instance.currentRace;
        bool isLocked = RacingController.instance.currentMap.currentRaceId > RacingController.instance.currentMap.lastRaceId;
        bool isDone = false;
        bool needsFirst = false;
        if (isLocked)
        {
            raceIconBg.color = GameColors.racePointLocked;
        }
        else
        {
            raceIconBg.color = GameColors.racePointActive;
        }
        distanceLabel.text = I2.Loc.ScriptLocalization.distance;
        if (DataController.instance.speedUnitKMH)
        {
            // Distance is stored in metres, so 5000 shows as 5 KM or about 3.107 MI.
            distance.text = currentRace.distance / 1000f + " KM";
        }
        else
        {
            distance.text = currentRace.distance / 1609.344f + " MI";
        }
        if (currentRace.raceMode == RaceMode.Normal)
        {
            raceIcon.sprite = raceNormalSprite;
        }
        else if (currentRace.raceMode == RaceMode.NoTraffic)
        {
            raceIcon.sprite = raceNoTrafficSprite;
        }
        else if (currentRace.raceMode == RaceMode.NoNitro)
        {
            raceIcon.sprite = raceNoNitroSprite;
        }
        else if (currentRace.raceMode == RaceMode.NoCrash)
        {
            raceIcon.sprite = raceNoCrashSprite;
        }
        else if (currentRace.raceMode == RaceMode.Elimination)
        {
            raceIcon.sprite = raceEliminationSprite;
            // Elimination races show their time limit in place of the distance.
            distanceLabel.text = I2.Loc.ScriptLocalization.time;
            distance.text = currentRace.time + " " + I2.Loc.ScriptLocalization.seconds;
        }
        else if (currentRace.raceMode == RaceMode.Timed)
        {
            raceIcon.sprite = raceTimedSprite;
        }
        else if (currentRace.raceMode == RaceMode.Boss)
        {
            raceIcon.sprite = raceBossSprite;
        }
        // Race ids start at 0, so the label counts from 1.
        raceMode.text = (currentRace.id + 1) + ". " + I2.Loc.ScriptLocalization.Get("race_opt_" + currentRace.raceMode.ToString().ToLower());
        raceComment.text = I2.Loc.ScriptLocalization.Get("race_comment_" + currentRace.raceMode.ToString().ToLower());
        iconDay.SetActive(currentRace.weatherType == WeatherType.Day);
        iconEvening.SetActive(currentRace.weatherType == WeatherType.Evening);
        iconNight.SetActive(currentRace.weatherType == WeatherType.Night);
        iconSunny.SetActive(!currentRace.rain && !currentRace.snow);
        iconSnow.SetActive(currentRace.snow);
        iconRain.SetActive(currentRace.rain);
        iconPolice.SetActive(currentRace.policeRate > 0f);
        iconNoPolice.SetActive(currentRace.policeRate == 0f);
        iconTraffic.SetActive(currentRace.trafficRate > 0f);
        iconNoTraffic.SetActive(currentRace.trafficRate == 0f);
        // Difficulty is scaled by 10 for the slider, so 0.35 fills 3.5.
        difficultyBar.value = currentRace.difficulty * 10f;
        if(RacingController.instance.currentRace.id < RacingController.instance.currentMap.lastRaceId)
        {
            prizeCoin.text = "0©";
            needsFirst = true;
        }
        else
        {
            prizeCoin.text = currentRace.prizeCoin.ToString() + "©";
        }
        // Besides an earned bonus, the last City race counts as done once the map is complete
        // (lastRaceId equals the race count).
        if (DataController.instance.getRaceBonusState(RacingController.instance.currentMap.levelType, RacingController.instance.currentRace.id) || 
            (RacingController.instance.currentMap.lastRaceId == RacingController.instance.currentMap.races.Length
            && RacingController.instance.currentRace.id == RacingController.instance.currentMap.lastRaceId-1 
            && RacingController.instance.currentMap.levelType == LevelType.City))
        {
            bonusCoin.text = "0©";
            isDone = true;
        }
        else
        {
            // Replays show the bonus without a plus sign.
            bonusCoin.text = (needsFirst ? string.Empty : "+") + currentRace.bonusCoin.ToString() + "©";
        }
        bonusComment.text = I2.Loc.ScriptLocalization.Get("race_bonus_" + currentRace.bonusType.ToString().ToLower()).Replace("%1", currentRace.bonusTime.ToString());
        mapGarageUpgrade.SetActive(false);
        if (currentRace.raceMode == RaceMode.Boss)
        {
            bossBg.gameObject.SetActive(true);
            timedBg.SetActive(false);
            for (int i = 0; i < racerBg.Length; i++)
            {
                racerBg[i].gameObject.SetActive(false);
            }
            RacerData racerData = RacingController.instance.getRacerDataFromName(currentRace.racers[0]);
            if(RacingController.instance.currentMap.levelType == LevelType.City && RacingController.instance.currentMap.lastRaceId == RacingController.instance.currentMap.races.Length)
            {
               racerData = RacingController.instance.getRacerDataFromName(RacerLabels.Player);
            }
            bossPhoto.sprite = racerData.avatar.avatar;
            bossPhoto.SetNativeSize();
            bossBg.color = racerData.avatar.color;
            bossName.text = racerData.avatar.name;
            bossStars.sprite = racerData.stars;
            // The avatar20 boss stays a silhouette while its race is locked.
            if(racerData.avatar.avatar.name == "avatar20" && isLocked)
            {
                bossPhoto.color = Color.black;
            }
            else
            {
                bossPhoto.color = Color.white;
            }
        }
        else if (currentRace.raceMode == RaceMode.Timed)
        {
            timedBg.SetActive(true);
            bossBg.gameObject.SetActive(false);
            for (int i = 0; i < racerBg.Length; i++)
            {
                racerBg[i].gameObject.SetActive(false);
            }
            timedLabel.text = timeToString(currentRace.time);
        }
        else
        {
            bossBg.gameObject.SetActive(false);
            timedBg.SetActive(false);
            for (int i = 0; i < racerBg.Length; i++)
            {
                racerBg[i].gameObject.SetActive(true);
            }
            // Fills up to three opponents. Empty slots hide the photo and grey the background.
            for (int i = 0; i < 3; i++)
            {
                if (i < currentRace.racers.Length)
                {
                    RacerData racerData = RacingController.instance.getRacerDataFromName(currentRace.racers[i]);
                    racerPhoto[i].gameObject.SetActive(true);
                    racerPhoto[i].sprite = racerData.avatar.avatar;
                    racerPhoto[i].SetNativeSize();
                    racerBg[i].color = racerData.avatar.color;
                }
                else
                {
                    racerPhoto[i].gameObject.SetActive(false);
                    racerBg[i].color = GameColors.racerBgEmpty;
                }
            }
        }
        // Exactly one of the locked, done and start states is shown. The start button is yellow
        // for a replay and red for a first run.
        if (isLocked)
        {
            raceLocked.SetActive(true);
            raceButton.SetActive(false);
            raceDone.SetActive(false);
        }
        else if(isDone)
        {
            raceDone.SetActive(true);
            raceLocked.SetActive(false);
            raceButton.SetActive(false);
        }
        else
        {
            raceButton.SetActive(true);
            raceDone.SetActive(false);
            raceLocked.SetActive(false);
            if (needsFirst)
            {
                raceButtonBg.sprite = buttonYellowSprite;
            }
            else
            {
                raceButtonBg.sprite = buttonRedSprite;
            }
        }
        // On a map's last race: while it is the current race, City shows the final-race tip when
        // its flag is set, and other maps show the boss tip. Once the City map is finished, the
        // end tip may show.
        if (RacingController.instance.currentMap.currentRaceId == RacingController.instance.currentMap.races.Length - 1)
        {
            if (RacingController.instance.currentMap.lastRaceId == RacingController.instance.currentMap.currentRaceId)
            {
                if (RacingController.instance.currentMap.levelType == LevelType.City)
                {
                    if (DataController.instance.shouldDisplayTrainerForFinalRace)
                    {
                        TrainerController.display(TrainingTypes.FinalRace, bossBg, 100f, false);
                    }
                }
                else
                {
                    TrainerController.display(TrainingTypes.Boss, bossBg, 100f, false);
                }
            }
            else if (RacingController.instance.currentMap.lastRaceId >= RacingController.instance.currentMap.races.Length && DataController.instance.shouldDisplayTrainerForTheEnd && RacingController.instance.currentMap.levelType == LevelType.City)
            {
                TrainerController.display(TrainingTypes.TheEnd, bossBg, 100f, false);
            }
        }
        // Village-only tips: the police tip on a current race with police, and the upgrade tip
        // with its garage badge when race index 2 is current.
        if (RacingController.instance.currentMap.levelType == LevelType.Village)
        {
            if (DataController.instance.shouldDisplayTrainerForPolice && RacingController.instance.currentMap.currentRaceId == RacingController.instance.currentMap.lastRaceId && currentRace.policeRate > 0f)
            {
                TrainerController.display(TrainingTypes.Police, iconPolice.GetComponent<Image>(), 60f, false);
            }

            if (DataController.instance.shouldDisplayTrainerForUpgrade && RacingController.instance.currentMap.currentRaceId == RacingController.instance.currentMap.lastRaceId && RacingController.instance.currentMap.currentRaceId == 2)
            {
                mapGarageUpgrade.SetActive(true);
                TrainerController.display(TrainingTypes.Upgrade, mapGarageButton, 80f, false);
            }
        }
    }

    /// <summary>
    /// Redraws the weather row for the current map and writes each unlock state into the level
    /// data, which weatherForLevel later reads. Unlocked weathers show the high score for the
    /// selected lane type. Locked ones show the price on a desaturated image; under N0, 12500
    /// prints as 12,500 in an English culture.
    /// </summary>
    void updateWeathers()
    {
        for (int i = 0; i < weathers.Length; i++)
        {
            WeatherUI weather = weathers[i];
            levels[currentMapId].weathers[i].isUnlocked = DataController.instance.isWeatherUnlockedForLevel(currentMap, weather.type);
            weather.image.sprite = levels[currentMapId].weathers[i].sprite;
            if (levels[currentMapId].weathers[i].isUnlocked)
            {
                weather.image.material = null;
                weather.lockGO.SetActive(false);
                weather.icon.sprite = weatherScoreSprite;
                weather.score.text = DataController.instance.getHighScore(currentMap, weather.type, DataController.instance.selectedLaneType).ToString("N0");
            }
            else
            {
                weather.image.material = desaturatedLevelMaterial;
                weather.lockGO.SetActive(true);
                weather.icon.sprite = weatherCoinSprite;
                weather.score.text = levels[currentMapId].weathers[i].price.ToString("N0");
            }
            // Only the saved weather's toggle is on, and that weather decides between the next and
            // buy buttons.
            if (weather.type == DataController.instance.getSelectedWeatherForLevel(currentMap))
            {
                weather.containerGO.GetComponent<Toggle>().isOn = true;
                if (levels[currentMapId].weathers[i].isUnlocked)
                {
                    weatherNextButton.SetActive(true);
                    weatherBuyButton.SetActive(false);
                }
                else
                {
                    weatherNextButton.SetActive(false);
                    weatherBuyButton.SetActive(true);
                }
            }
            else
            {
                weather.containerGO.GetComponent<Toggle>().isOn = false;
            }
        }
    }

    /// <summary>
    /// Fills the room popup from MultiplayerConnection.SelectedRoomType, which must be set first.
    /// The VIP lock takes precedence over the progress lock, and only a room that passes both shows
    /// the find button.
    /// </summary>
    void setCurrentRoomInfo()
    {
        if (!roomInfoContainer.activeSelf)
        {
            hideAllModeInfo();
            roomInfoContainer.SetActive(true);
        }
        roomTitle.text = MultiplayerConnection.SelectedRoomType.Name;
        roomTitle.color = (Color)MultiplayerConnection.SelectedRoomType.Color;
        roomOnline.text = MultiplayerConnection.SelectedRoomType.Online.ToString();
        roomPrize.text = MultiplayerConnection.SelectedRoomType.Bet.ToString("N0");
        if (DataController.instance.speedUnitKMH)
        {
            roomDistance.text = MultiplayerConnection.SelectedRoomType.TargetDistance.ToString() + " KM";
        }
        else
        {
            // TargetDistance is already in kilometres here, so 10 shows as about 6.21 MI.
            roomDistance.text = (float)MultiplayerConnection.SelectedRoomType.TargetDistance / 1.609344f + " MI";
        }


        if (MultiplayerConnection.SelectedRoomType.VipLevel > DataController.instance.playerVipLevel)
        {
            roomLockedLabel.text = I2.Loc.ScriptLocalization.Get("roomnotunlockedshort").Replace("{0}", MultiplayerConnection.SelectedRoomType.VipLevel.ToString());
            vipLockGO.SetActive(true);
            roomLockGO.SetActive(false);
            findButtonGO.SetActive(false);
        }
        else if (RacingController.instance.currentMap.lastRaceId < 0)
        {
            roomLockGO.SetActive(true);
            findButtonGO.SetActive(false);
            vipLockGO.SetActive(false);
        }
        else
        {
            findButtonGO.SetActive(true);
            roomLockGO.SetActive(false);
            vipLockGO.SetActive(false);
        }
        // Hands the refreshed room state on to the multiplayer controller.
        multiplayerController.SetMultiplayerInformation();
    }

    /// <summary>
    /// GameReady handler: closes the store and the searching indicator, then starts the match.
    /// </summary>
    void onMultiPlayerGameReady(GameData gameData)
    {
        StoreController.instance.hide(true);
        searchingGO.SetActive(false);
        startMultiPlayerGame();
    }

    /// <summary>
    /// GameNotFound handler: restores the room panel and shows a server error popup.
    /// </summary>
    void onMultiPlayerGameNotFound()
    {
        roomGO.SetActive(true);
        searchingGO.SetActive(false);
        PopupController.display(I2.Loc.ScriptLocalization.error, I2.Loc.ScriptLocalization.multiplayer_servererror);
        PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
    }

    /// <summary>
    /// Redraws the room popup when multiplayer settings arrive.
    /// </summary>
    void onMultiPlayerSettingsReceived()
    {
        setCurrentRoomInfo();
    }

    /// <summary>
    /// Swaps the room panel for the searching indicator and starts matchmaking. The result comes
    /// back through the GameReady or GameNotFound handlers.
    /// </summary>
    public void buttonFindClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        searchingGO.SetActive(true);
        roomGO.SetActive(false);
        MultiplayerConnection.Instance.FindRandomOpponent();
        GGAnalytics.instance.SendDesignEvent("Multiplayer:Find Random:Room-" + MultiplayerConnection.SelectedRoomType.Name);
    }

    /// <summary>
    /// Restores the room panel and stops matchmaking. It is called when the player moves to another
    /// map, mode, race or room during a search, and from hide.
    /// </summary>
    public void buttonCancelSearchClicked()
    {
        roomGO.SetActive(true);
        searchingGO.SetActive(false);
        cancelFindOpponent();
    }

    /// <summary>
    /// Stops matchmaking without touching the panels. hideAllModeInfo uses this form.
    /// </summary>
    public void cancelFindOpponent()
    {
        MultiplayerConnection.Instance.CancelFindRandomOpponent();
    }

    /// <summary>
    /// Multiplayer start: records the mode, tears down the menus, shows the loading screen and
    /// loads the game scene after 2 seconds.
    /// </summary>
    public void startMultiPlayerGame()
    {
        MenuSoundController.stopMenuMusic();
        ApplicationController.currentGameType = GameType.Multiplayer;
        DataController.instance.selectedGameType = ApplicationController.currentGameType;
        hide();
        SharedMenusController.instance.hide();
        LoadingController.display(true, true);
        Invoke("loadSceneDelayed", 2f);
    }

    /// <summary>
    /// A VIP change can unlock the customizable mode and rooms. The customizable panel is rebuilt
    /// when that mode is active, and the map points are recoloured.
    /// </summary>
    void vipLevelChanged()
    {
        if(ApplicationController.currentGameType == GameType.Customizable)
        {
            hideAllModeInfo();
            showModeInfo(GameType.Customizable.ToString());
        }
        refreshMapRaces();
    }

    public void goToVIPPanel()
    {
        StoreController.instance.display(StoreTypes.Vip);
    }

    void OnEnable()
    {
        // These are static events, so each subscription is removed in OnDisable. Otherwise a
        // disabled or destroyed menu would still receive calls.
        I2.Loc.LocalizationManager.OnLocalizeEvent += updateVipLockLabel;
        DataController.vipLevelChanged += vipLevelChanged;
        MultiplayerConnection.GameReady += onMultiPlayerGameReady;
        MultiplayerConnection.GameNotFound += onMultiPlayerGameNotFound;
        MultiplayerConnection.MultiPlayerSettingsReceived += onMultiPlayerSettingsReceived;
    }

    void OnDisable()
    {
        I2.Loc.LocalizationManager.OnLocalizeEvent -= updateVipLockLabel;
        DataController.vipLevelChanged -= vipLevelChanged;
        MultiplayerConnection.GameReady -= onMultiPlayerGameReady;
        MultiplayerConnection.GameNotFound -= onMultiPlayerGameNotFound;
        MultiplayerConnection.MultiPlayerSettingsReceived -= onMultiPlayerSettingsReceived;
    }

    /// <summary>
    /// Copies the given level, its saved weather and the saved lane type into ApplicationController
    /// for the next game.
    /// </summary>
    public void getLevelSelections(LevelType levelType)
    {
        ApplicationController.currentLevelType = levelType;
        ApplicationController.currentWeatherType = DataController.instance.getSelectedWeatherForLevel(ApplicationController.currentLevelType);
        ApplicationController.currentLaneType = DataController.instance.selectedLaneType;
    }

    /// <summary>
    /// Linear search by type. Returns null when no level matches.
    /// </summary>
    public LevelData levelFromType(LevelType levelType)
    {
        foreach (LevelData level in levels)
        {
            if (level.type == levelType)
            {
                return level;
            }
        }
        return null;
    }

    public LevelType levelTypeFromName(string levelName)
    {
        // Case-insensitive parse. Enum.Parse throws on a name that is not a LevelType.
        LevelType type = (LevelType)Enum.Parse(typeof(LevelType), levelName, true);
        return type;
    }

    /// <summary>
    /// Looks up the weather entry on the current map's level. Returns null when that weather is not
    /// listed.
    /// </summary>
    public LevelWeatherData weatherForLevel(WeatherType weatherType)
    {
        LevelData level = levelFromType(currentMap);
        foreach (LevelWeatherData weatherData in level.weathers)
        {
            if (weatherData.type == weatherType)
            {
                return weatherData;
            }
        }
        return null;
    }

    public WeatherType weatherTypeFromName(string weatherName)
    {
        // Case-insensitive parse. It throws when the toggle name is not a WeatherType.
        WeatherType weatherType = (WeatherType)Enum.Parse(typeof(WeatherType), weatherName, true);
        return weatherType;
    }

    public GameType gameTypeFromName(string typeName)
    {
        // Case-insensitive parse. It throws when the name is not a GameType.
        GameType type = (GameType)Enum.Parse(typeof(GameType), typeName, true);
        return type;
    }

    public string timeToString(float time)
    {
        // Formats seconds as mm:ss, so 95.4 gives 01:35. TimeSpan.Minutes only holds 0 to 59, so
        // 3725 seconds shows 02:05.
        TimeSpan t = TimeSpan.FromMilliseconds(time * 1000f);
        return string.Format("{0:00}:{1:00}", t.Minutes, t.Seconds);
    }
}
