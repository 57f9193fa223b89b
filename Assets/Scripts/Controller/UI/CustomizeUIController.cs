/*
 * Runs the custom-game setup screen, where the player picks free ride or a race mode and sets
 * traffic, police, weather, lanes and race rules. Awake copies the saved settings from
 * DataController into private fields and onto the controls, then calls raceModeChanged to lay out
 * the panels for the restored mode. Each control callback stores its value in a field and calls
 * calculatePrize to refresh the prize label. The fields reach DataController again only in
 * saveValues, which also builds the customized RaceData on RacingController; the start button
 * saves and then loads the game scene.
 */
using UnityEngine;
using System;
using I2.Loc;
using UnityEngine.UI;

public class CustomizeUIController : MonoBehaviour
{
    /// <summary>
    /// The police control shows a count from 0 to this value, while policeRate is stored as a
    /// fraction of it: a count of 4 becomes 0.4, and Awake multiplies back to show 4.
    /// </summary>
    private const float maxPolice = 10;

    public GameObject container;

    public GameObject modeList;
    public GameObject racingSettings;
    public GameObject laneSettings;
    public GameObject raceDifficultyRow;
    public GameObject raceRacerCountRow;
    public GameObject raceDistanceRow;
    public GameObject raceTimeRow;


    public Toggle oneWayRow;
    public Toggle twoWayRow;
    public Toggle weatherOpen;
    public Toggle weatherRain;
    public Toggle weatherSnow;
    public Slider trafficRateSlider;
    public Slider trafficSpeedSlider;
    public Slider trafficMobilitySlider;
    public Numerator policeRateNumerator;
    public Slider raceDifficultySlider;
    public Slider raceDistanceSlider;
    public Numerator racerCountNumerator;
    public Slider raceTimeSlider;


    public Text rightTitle;
    public Text modeLabel;
    public Text modeComment;
    public Image modeIcon;
    public Text prizeTitle;
    public Text prizeText;

    public Text raceDistanceLabel;
    public Text raceTimeLabel;

    public Sprite[] modeIcons;

    /// <summary>
    /// This is the working copy of every setting. The handlers edit it, and saveValues copies it
    /// back to DataController.
    /// </summary>
    private bool isRacing;
    private string weatherMode;
    private float trafficRate;
    private float trafficSpeed;
    private float trafficMobility;
    private float policeRate;
    private RaceMode raceMode;
    private float raceDifficulty;
    private float raceDistance;
    private float racerCount;
    private float raceTime;
    private LaneType laneType;
    /// <summary>
    /// In race modes this is the coin prize. In free mode it is the gain multiplier × 100,
    /// truncated, so a multiplier of 1.875 is stored as 187. saveValues copies it into the race and
    /// sets XP to a tenth of it.
    /// </summary>
    private int prizeCoin;



    private static CustomizeUIController _instance;

    public static bool isOpen
    {
        get
        {
            return instance.container.activeSelf;
        }
    }

    /// <summary>
    /// Falls back to a scene search when no instance has been assigned yet. It returns null if the
    /// scene holds no such component.
    /// </summary>
    public static CustomizeUIController instance
    {

        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<CustomizeUIController>();
            }
            return _instance;
        }
    }

    void Awake()
    {
        _instance = this;
        weatherMode = DataController.instance.customizableModeWeatherMode;
        trafficRate = DataController.instance.customizableModeTrafficRate;
        trafficSpeed = DataController.instance.customizableModeTrafficSpeed;
        trafficMobility = DataController.instance.customizableModeTrafficMobility;
        policeRate = DataController.instance.customizableModePoliceRate;
        isRacing = DataController.instance.customizableModeIsRacing;
        raceMode = DataController.instance.customizableModeRaceMode;
        raceDifficulty = DataController.instance.customizableModeRaceDifficulty;
        raceDistance = DataController.instance.customizableModeRaceDistance;
        racerCount = DataController.instance.customizableModeRacerCount;
        raceTime = DataController.instance.customizableModeRaceTime;
        laneType = DataController.instance.selectedLaneType;

        // A Unity Slider raises onValueChanged when its value actually changes, so any handlers
        // wired to these controls can run here as well.
        trafficRateSlider.value = trafficRate;
        trafficSpeedSlider.value = trafficSpeed;
        trafficMobilitySlider.value = trafficMobility;
        policeRateNumerator.value = policeRate * maxPolice;
        raceDifficultySlider.value = raceDifficulty;
        raceDistanceSlider.value = raceDistance;
        racerCountNumerator.value = racerCount;
        raceTimeSlider.value = raceTime;

        oneWayRow.isOn = laneType == LaneType.Oneway;
        twoWayRow.isOn = laneType == LaneType.Twoway;

        // Any weather string other than "rain" or "snow", including null or empty, counts as open
        // weather.
        weatherOpen.isOn = weatherMode != "rain" && weatherMode != "snow";
        weatherRain.isOn = weatherMode == "rain";
        weatherSnow.isOn = weatherMode == "snow";

        // Mode toggles are matched by GameObject name against the lower-case enum name, so
        // RaceMode.NoCrash selects the toggle named "nocrash". Outside racing, only the toggle
        // named "free" is switched on.
        foreach (Toggle toggle in modeList.transform.GetComponentsInChildren<Toggle>())
        {
            if (isRacing)
            {
                toggle.isOn = toggle.name == raceMode.ToString().ToLower();
            }
            else
            {
                toggle.isOn = toggle.name == "free";
            }
        }

        // Sets up the panels, labels and icon for the restored mode and computes the first prize
        // value.
        raceModeChanged(isRacing ? raceMode.ToString().ToLower() : "free");
    }

    /// <summary>
    /// Shows the screen and limits the weather choices by level. Desert disables both rain and
    /// snow, Suburb and City disable only snow, and other levels allow both. When the current
    /// choice is disabled, the open-weather toggle is switched on.
    /// </summary>
    public void display()
    {
        MenuController.menuState = MenuState.CUSTOMIZE;
        container.SetActive(true);
        calculatePrize();
        if (ApplicationController.currentLevelType == LevelType.Desert)
        {
            if (weatherRain.isOn || weatherSnow.isOn)
            {
                weatherOpen.isOn = true;
            }
            weatherSnow.interactable = false;
            weatherRain.interactable = false;
        }
        else if (ApplicationController.currentLevelType == LevelType.Suburb || ApplicationController.currentLevelType == LevelType.City)
        {
            if (weatherSnow.isOn)
            {
                weatherOpen.isOn = true;
            }
            weatherSnow.interactable = false;
            weatherRain.interactable = true;
        }
        else
        {
            weatherSnow.interactable = true;
            weatherRain.interactable = true;
        }
        GGAnalytics.instance.SendDesignEvent("Screen:Customizable Settings", 1f);
    }

    public void hide()
    {
        container.SetActive(false);
    }

    /// <summary>
    /// Persists the working settings and builds a fresh RaceData for
    /// RacingController.customizedRace. Race time is floored to whole seconds, so 45.7 is stored as
    /// 45.
    /// </summary>
    public void saveValues()
    {
        ApplicationController.currentGameType = GameType.Customizable;
        DataController.instance.selectedGameType = GameType.Customizable;

        DataController.instance.customizableModeIsRacing = isRacing;
        DataController.instance.customizableModeWeatherMode = weatherMode;
        DataController.instance.customizableModeTrafficRate = trafficRate;
        DataController.instance.customizableModeTrafficSpeed = trafficSpeed;
        DataController.instance.customizableModeTrafficMobility = trafficMobility;
        DataController.instance.customizableModePoliceRate = policeRate;
        DataController.instance.customizableModeRaceMode = raceMode;
        DataController.instance.customizableModeRaceDifficulty = raceDifficulty;
        DataController.instance.customizableModeRaceDistance = raceDistance;
        DataController.instance.customizableModeRacerCount = racerCount;
        DataController.instance.customizableModeRaceTime = Mathf.Floor(raceTime);
        DataController.instance.selectedLaneType = laneType;

        RacingController racingController = RacingController.instance;
        racingController.currentRacingType = RacingType.Customized;
        racingController.customizedRace = new RaceData();
        racingController.customizedRace.id = 1;
        racingController.customizedRace.bonusType = RaceBonusType.None;
        racingController.customizedRace.racingType = RacingType.Customized;
        racingController.customizedRace.raceMode = raceMode;
        racingController.customizedRace.weatherType = DataController.instance.getSelectedWeatherForLevel(DataController.instance.selectedLevel);
        racingController.customizedRace.difficulty = raceDifficulty;
        racingController.customizedRace.policeRate = policeRate;
        racingController.customizedRace.time = Mathf.Floor(raceTime);
        racingController.customizedRace.trafficMobility = trafficMobility;
        racingController.customizedRace.trafficRate = trafficRate;
        // The distance slider counts kilometres or miles depending on the unit setting, and the
        // race stores metres: a value of 5 becomes 5000 or 8046.72.
        if (DataController.instance.speedUnitKMH)
        {
            racingController.customizedRace.distance = (raceDistance * 1000);
        }
        else
        {
            racingController.customizedRace.distance = (raceDistance * 1609.344f);
        }


        // This reads back the value just written from weatherMode. Because the RaceData is new,
        // its rain and snow flags stay at their defaults unless a branch here sets one.
        if (DataController.instance.customizableModeWeatherMode == "rain")
        {
            racingController.customizedRace.rain = true;
        }
        else if (DataController.instance.customizableModeWeatherMode == "snow")
        {
            racingController.customizedRace.snow = true;
        }

        int racerNum = (int)racerCount;

        racingController.customizedRace.racers = new RacerLabels[racerNum];

        // Opponents are a contiguous slice of RacingController.racers, and difficulty shifts the
        // slice toward the end of the array. With 20 racers, 5 opponents and difficulty 0.5,
        // indexFrom = 1 + floor(13 × 0.5) = 7, which takes indices 7 to 11. At difficulty 1 the
        // slice ends at index Length − 2. A racer count of 0, as in Timed, gives an empty array.
        int indexFrom = 1 + Mathf.FloorToInt((racingController.racers.Length - racerNum - 2) * racingController.customizedRace.difficulty);

        for (int i = 0; i < racingController.customizedRace.racers.Length; i++)
        {
            racingController.customizedRace.racers[i] = racingController.racers[indexFrom + i].label;
        }

        racingController.customizedRace.prizeCoin = prizeCoin;
        // Integer division: a prize of 12345 gives 1234 XP.
        racingController.customizedRace.prizeXP = prizeCoin / 10;
    }

    /// <summary>
    /// Race modes start from a base score for the mode and then multiply by traffic (except
    /// NoTraffic), add a racer and distance bonus (except Timed), and scale by difficulty, police,
    /// time of day and weather. For example, Normal with traffic rate, mobility and speed all 0.5,
    /// 3 racers, distance 10, difficulty 0.5, no police, daytime and open weather gives 3000 → 3750
    /// → 6250 → 9375. Free ride instead yields a multiplier shown with two decimals.
    /// </summary>
    void calculatePrize()
    {
        float score = 0;

        if (isRacing)
        {
            if (raceMode == RaceMode.Normal)
            {
                score += 3000; // Default score of normal
            }
            if (raceMode == RaceMode.NoNitro)
            {
                score += 4000; // No Nitro
            }
            if (raceMode == RaceMode.NoCrash)
            {
                score += 5000; // No Crash
            }
            if (raceMode == RaceMode.Elimination)
            {
                score += 6000; // Elimination
                // Elimination scales its base by the round time: 60 seconds gives 6000 × 0.6 =
                // 3600.
                score *= raceTime * 0.01f;
            }
            if (raceMode == RaceMode.NoTraffic)
            {
                score += 5000; // Free Ride
            }
            if (raceMode == RaceMode.Timed)
            {
                score += 6000; // Default score of timed
                score += 1000 * (raceDistance / 10f);
                // Longer time limits pay less: 225 seconds leaves the score unchanged (×1.0), and
                // 600 seconds multiplies it by about 0.17.
                score *= 1.5f - (raceTime / 450f);
            }

            if (raceMode != RaceMode.NoTraffic)
            {
                score *= trafficRate + 0.5f;
                score *= 0.95f + trafficMobility * 0.1f;
                score *= 1.5f - trafficSpeed * 0.5f;
            }
            if (raceMode != RaceMode.Timed)
            {
                score += 500 * racerCount;
                score += 1000 * (raceDistance / 10f);
            }
            score *= raceDifficulty + 1;
            score *= 1f + policeRate * 0.1f;

            if (ApplicationController.currentWeatherType == WeatherType.Evening)
            {
                score *= 1.1f;
            }
            if (ApplicationController.currentWeatherType == WeatherType.Night)
            {
                score *= 1.2f;
            }

            if (weatherMode == "rain")
            {
                score *= 1.1f;
            }
            if (weatherMode == "snow")
            {
                score *= 1.2f;
            }
            prizeCoin = (int)score;
            prizeText.text = prizeCoin.ToString("N0") + "C";
            prizeTitle.text = I2.Loc.ScriptLocalization.bigprize;
        }
        else
        {
            // For example, traffic rate 1, speed 0, mobility 0, one-way lanes, no police, open
            // weather and daytime give 1.5 × 1.25 = 1.875. That shows as "1.88c" and stores 187.
            score = trafficRate * 1.5f;
            score *= 1.25f - trafficSpeed * 0.25f;
            score *= 1f + trafficMobility * 0.25f;
            if (laneType == LaneType.Twoway)
            {
                score *= 1.1f;
            }
            score += policeRate * 1.0f;

            if (weatherMode == "rain")
            {
                score += 0.1f;
            }
            if (weatherMode == "snow")
            {
                score += 0.2f;
            }

            if (ApplicationController.currentWeatherType == WeatherType.Evening)
            {
                score *= 1.1f;
            }
            else if (ApplicationController.currentWeatherType == WeatherType.Night)
            {
                score *= 1.2f;
            }

            prizeCoin = (int)(score * 100);
            prizeText.text = score.ToString("0.00") + "c";
            prizeTitle.text = I2.Loc.ScriptLocalization.gainmultiplier;
        }
    }

    /// <summary>
    /// Saves first, so that DataController and RacingController hold the settings when the game
    /// scene loads. The call also marks custom mode as tried and turns off its trainer.
    /// </summary>
    public void buttonStartClicked()
    {
        saveValues();
        hide();
        MapController.instance.hide();
        SharedMenusController.instance.hide();
        LoadingController.display(isRacing, false);
        MenuSoundController.stopMenuMusic();
        DataController.instance.customizableModeTried = true;
        DataController.instance.shouldDisplayTrainerForCustomizableMode = false;

        Application.LoadLevel("game");
    }

    /// <summary>
    /// Keeps the edits without starting a game and returns the menu to mode selection.
    /// </summary>
    public void buttonCloseClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        saveValues();
        hide();
        MenuController.menuState = MenuState.MODESELECT;
    }

    public void openModeSelect()
    {
        modeList.SetActive(!modeList.activeSelf);
    }

    public void laneModeChanged(bool state)
    {
        // A true state selects one-way lanes and a false state selects two-way lanes.
        laneType = (state ? LaneType.Oneway : LaneType.Twoway);
        calculatePrize();
    }
    public void weatherChanged(string newValue)
    {
        weatherMode = newValue;
        calculatePrize();
    }
    public void trafficRateChanged(float newValue)
    {
        trafficRate = newValue;
        // With no traffic, speed and mobility are zeroed and locked, so they cannot change the
        // prize.
        if (trafficRate > 0)
        {
            trafficMobilitySlider.interactable = true;
            trafficSpeedSlider.interactable = true;
        }
        else
        {
            trafficMobilitySlider.value = 0f;
            trafficSpeedSlider.value = 0f;
            trafficMobilitySlider.interactable = false;
            trafficSpeedSlider.interactable = false;
        }
        calculatePrize();
    }
    public void trafficSpeedChanged(float newValue)
    {
        trafficSpeed = newValue;
        calculatePrize();
    }
    public void trafficMobilityChanged(float newValue)
    {
        trafficMobility = newValue;
        calculatePrize();
    }
    public void policeRateChanged(float newValue)
    {
        policeRate = newValue / maxPolice;
        // In free ride, any police forces one-way lanes and locks the two-way choice. Race modes
        // ignore the lane setting here.
        if (!isRacing)
        {
            if (policeRate > 0)
            {
                oneWayRow.isOn = true;
                twoWayRow.isOn = false;
                laneType = LaneType.Oneway;
                twoWayRow.interactable = false;
            }
            else
            {
                twoWayRow.interactable = true;
            }
        }
        calculatePrize();
    }
    public void raceDifficultyChanged(float newValue)
    {
        raceDifficulty = newValue;
        calculatePrize();
    }
    public void raceDistanceChanged(float newValue)
    {
        raceDistance = newValue;
        // The label shows the whole-number part only, so 7.8 reads "7 KM".
        raceDistanceLabel.text = ((int)raceDistance).ToString() + " KM";
        calculatePrize();
    }
    public void racerCountChanged(float newValue)
    {
        racerCount = newValue;
        calculatePrize();
    }
    public void raceTimeChanged(float newValue)
    {
        raceTime = newValue;
        raceTimeLabel.text = timeToString(raceTime);
        calculatePrize();
    }

    /// <summary>
    /// Closes the mode list and resets the layout to the free-ride defaults through resetOptions,
    /// then applies the chosen mode. Non-free names are parsed into RaceMode ignoring case;
    /// Enum.Parse throws ArgumentException for a name it doesn't know.
    /// </summary>
    public void raceModeChanged(string newValue)
    {
        modeList.SetActive(false);
        resetOptions();
        if (newValue == "free")
        {
            isRacing = false;
            if (policeRate > 0)
            {
                oneWayRow.isOn = true;
                twoWayRow.isOn = false;
                laneType = LaneType.Oneway;
                twoWayRow.interactable = false;
            }
            else
            {
                twoWayRow.interactable = true;
            }
        }
        else
        {
            isRacing = true;
            laneSettings.SetActive(false);
            racingSettings.SetActive(true);
            rightTitle.text = I2.Loc.ScriptLocalization.racesettings;
            raceMode = (RaceMode)Enum.Parse(typeof(RaceMode), newValue, true);
            racerCount = racerCountNumerator.value;

            // Timed runs with no opponents. Setting raceDifficulty to 0 makes the difficulty
            // factor in calculatePrize equal to 1.
            if (raceMode == RaceMode.Timed)
            {
                raceDifficultyRow.SetActive(true);
                raceTimeRow.SetActive(true);
                raceDistanceRow.SetActive(true);
                raceDifficultySlider.value = 0.5f;
                raceDifficultySlider.interactable = false;
                racerCount = 0;
                raceDifficulty = 0;
            }
            else if (raceMode == RaceMode.Elimination)
            {
                raceDifficultyRow.SetActive(true);
                raceRacerCountRow.SetActive(true);
                raceTimeRow.SetActive(true);
                // Elimination caps the round time at 60 seconds and needs at least one opponent.
                raceTimeSlider.maxValue = 60f;
                if (raceTime > 60)
                {
                    raceTime = 60f;
                }
                if (racerCount == 0)
                {
                    racerCount = 1;
                }
            }
            else if (raceMode == RaceMode.NoTraffic)
            {
                // NoTraffic zeroes and locks every traffic control and sets the race time to 1.
                trafficRateSlider.interactable = false;
                trafficMobilitySlider.interactable = false;
                trafficSpeedSlider.interactable = false;
                trafficRateSlider.value = 0;
                trafficMobilitySlider.value = 0;
                trafficSpeedSlider.value = 0;
                raceDifficultyRow.SetActive(true);
                raceRacerCountRow.SetActive(true);
                raceDistanceRow.SetActive(true);
                raceTime = 1;
                if (racerCount == 0)
                {
                    racerCount = 1;
                }
            }
            else
            {
                raceDifficultyRow.SetActive(true);
                raceRacerCountRow.SetActive(true);
                raceDistanceRow.SetActive(true);
                // This branch covers the remaining modes, such as Normal, NoCrash and NoNitro. It
                // fixes the race time at 30 and guarantees at least one opponent.
                raceTime = 30;
                if (racerCount == 0)
                {
                    racerCount = 1;
                }
            }
        }

        // Localization keys are built from the lower-case mode name, such as "race_opt_nocrash".
        modeLabel.text = ScriptLocalization.Get("race_opt_" + newValue.ToLower());
        modeComment.text = ScriptLocalization.Get("race_comment_" + newValue.ToLower());

        // modeIcons must hold at least seven sprites in this order. Any other name leaves the
        // current icon in place.
        if (newValue == "free")
        {
            modeIcon.sprite = modeIcons[0];
        }
        else if (newValue == "normal")
        {
            modeIcon.sprite = modeIcons[1];
        }
        else if (newValue == "nocrash")
        {
            modeIcon.sprite = modeIcons[2];
        }
        else if (newValue == "nonitro")
        {
            modeIcon.sprite = modeIcons[3];
        }
        else if (newValue == "notraffic")
        {
            modeIcon.sprite = modeIcons[4];
        }
        else if (newValue == "elimination")
        {
            modeIcon.sprite = modeIcons[5];
        }
        else if (newValue == "timed")
        {
            modeIcon.sprite = modeIcons[6];
        }

        modeIcon.SetNativeSize();

        calculatePrize();
    }

    /// <summary>
    /// Restores the free-ride layout: every control interactable, race rows hidden, lane panel
    /// shown, and the time slider maximum set back to 600 after Elimination lowered it to 60.
    /// </summary>
    void resetOptions()
    {
        trafficRateSlider.interactable = true;
        trafficMobilitySlider.interactable = true;
        trafficSpeedSlider.interactable = true;
        raceDifficultySlider.interactable = true;
        raceDifficultyRow.SetActive(false);
        raceRacerCountRow.SetActive(false);
        raceDistanceRow.SetActive(false);
        raceTimeRow.SetActive(false);
        laneSettings.SetActive(true);
        racingSettings.SetActive(false);
        rightTitle.text = I2.Loc.ScriptLocalization.lanesettings;
        raceTimeSlider.maxValue = 600;
    }

    /// <summary>
    /// Formats seconds as mm:ss, so 125.4 gives "02:05" and 600 gives "10:00".
    /// </summary>
    public string timeToString(float time)
    {
        TimeSpan t = TimeSpan.FromMilliseconds(time * 1000);
        return string.Format("{0:00}:{1:00}", t.Minutes, t.Seconds);
    }

    /// <summary>
    /// The subscription is paired with the removal in OnDisable, so the handler runs only while the
    /// component is enabled.
    /// </summary>
    void OnEnable()
    {
        LocalizationManager.OnLocalizeEvent += OnLocalize;
    }

    void OnDisable()
    {
        LocalizationManager.OnLocalizeEvent -= OnLocalize;
    }

    /// <summary>
    /// Rebuilds the mode texts in the new language by running raceModeChanged again. That call also
    /// re-applies the mode's defaults, such as a race time of 30 for Normal.
    /// </summary>
    void OnLocalize()
    {
        raceModeChanged(isRacing ? raceMode.ToString().ToLower() : "free");
        calculatePrize();
    }
}
