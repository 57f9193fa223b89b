/*
 * Runs the racing HUD and the results panel. SetPlayers builds one list row, one progress-bar
 * marker and one overhead cursor per racer, with the player at index 0 and the AI racers after it.
 * Each LateUpdate ranks racers by distance, moves rows and markers, runs the mode's countdown and
 * bonus timer, and records finishes and eliminations. endRacing settles every unfinished racer,
 * decides the win and the bonus, updates saved progress and analytics, and hands off to
 * GameController. displayRaceEnd fills one result slot per racer. Every step shares the
 * racerCursors array, and getRacePosition reads each finalPos already given out so that no place
 * is handed out twice.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using I2.Loc;

/// <summary>
/// Outcome passed to endRacing: Win and Lost force the result, while None makes endRacing check
/// whether the player holds final position 1.
/// </summary>
public enum RaceState
{
    None, Win, Lost
}

/// <summary>
/// UI handles and result state for one racer. In SetPlayers the array index equals id, and index 0
/// is the player.
/// </summary>
[Serializable]
public class RacerCursor
{
    /// <summary>
    /// Filled at runtime from avatar data and used in the list row and in elimination messages;
    /// Unity serialization skips it.
    /// </summary>
    [NonSerialized]
    public string name;
    public int id;
    public RacerLabels label;
    public CanvasGroup cursorGroup;
    public RectTransform cursorRect;
    public RectTransform listRect;
    public GameObject listFlag;
    public GameObject listCross;
    public Text listPos;
    public RectTransform progressPoint;
    /// <summary>
    /// Set only for AI entries and left null for the player, so code that reads it checks the label
    /// or the index first.
    /// </summary>
    public AIController aiController;
    /// <summary>
    /// Game time when the racer finished or was eliminated, or an estimate made in endRacing; it
    /// stays 0 for a player who never finished outside Elimination.
    /// </summary>
    public float finalTime;
    /// <summary>
    /// 0 means no place yet. Places start at 1, so getRacePosition never treats a 0 as a taken
    /// place.
    /// </summary>
    public int finalPos;
    /// <summary>
    /// Either this flag or raceEnded stops per-frame updates for the racer; only eliminated also
    /// removes it from the distance ranking.
    /// </summary>
    public bool eliminated;
    public bool raceEnded;
}

public class RacingUIController : MonoBehaviour
{
    /// <summary>
    /// Length of the progress bar in local UI units; markers are placed between x 0 and this value.
    /// </summary>
    private const float progressBarSize = 254f;

    [Header("Race End UI")]
    public GameObject raceEndContainer;
    public GameObject particles;
    public GameObject winnerLabel;
    public GameObject loserLabel;
    public GameObject vsGO;
    public GameObject racersGO;
    public GameObject[] raceResults;
    public Sprite[] numberSprites;
    public Sprite starSprite;

    [Header("Racing UI")]
    public GameObject racingContainer;
    public GameObject racingProgress;
    public GameObject racerCursor;
    public GameObject listItem;
    public GameObject progressPoint;
    public GameObject progressEnd;
    public GameObject position;
    public GameObject timerContainer;
    public GameObject bonusContainer;
    public Text titleLabel;
    public Text timerLabel;
    public Text playerPosition;
    public Text messageLabel;
    public Text bonusCommentLabel;
    public Text bonusTimeLabel;
    public Image bonusStateIcon;
    public Sprite playerPointer;
    public Sprite bonusNoNitroSprite;
    public Sprite bonusNoCrashSprite;
    public Sprite bonusSuccessfulSprite;
    public Sprite bonusFailedSprite;

    /// <summary>
    /// Outcome flags set by endRacing, setRaceBonus and displayRaceEnd. Being static, they keep
    /// their values beyond this component and are read when the results panel is built.
    /// </summary>
    [HideInInspector]
    public static bool isWin = false;
    [HideInInspector]
    public static bool isBonusWin = false;

    /// <summary>
    /// True while the results panel is active; it goes through instance so that static callers can
    /// ask.
    /// </summary>
    public static bool isOpen
    {
        get
        {
            return instance.raceEndContainer.activeSelf;
        }
    }

    private RacerCursor[] racerCursors;

    /// <summary>
    /// 0 in Elimination mode, which switches UpdateCursor to a bar drawn relative to the player and
    /// disables finish detection by distance.
    /// </summary>
    private float totalRaceDistance;
    /// <summary>
    /// Player distance from the latest UpdateCursor call, used as the reference for AI markers and
    /// cursors.
    /// </summary>
    private float playerDistance;
    /// <summary>
    /// Length of one countdown: the whole race in Timed mode, one elimination round in Elimination
    /// mode.
    /// </summary>
    private float raceTime;
    /// <summary>
    /// Remaining time; UpdateRaceTimer counts it down each in-game frame.
    /// </summary>
    private float raceTimer;
    /// <summary>
    /// bonusTime holds the target for WhenFinishInTime and bonusTimer counts down from it.
    /// </summary>
    private float bonusTime;
    private float bonusTimer;

    private Camera mainCamera;

    private CarController carController;
    private RaceData currentRace;

    //-- Singleton
    private static RacingUIController _instance;

    /// <summary>
    /// Lazily looks up the scene component if Start has not yet stored it.
    /// </summary>
    public static RacingUIController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<RacingUIController>();
            }
            return _instance;
        }
    }
    //-- Singleton

    void Start()
    {
        // Stored before the game-type check, so instance points here even when the component then
        // disables itself.
        _instance = this;

        // Outside racing, disabling the component also stops LateUpdate, so no race data is
        // touched.
        if (ApplicationController.currentGameType != GameType.Racing)
        {
            this.enabled = false;
            return;
        }

        this.mainCamera = Camera.main;
        this.carController = GameController.carController;
        this.racingContainer.SetActive(true);

        // RacingController must already hold currentRace; SetPlayers and every later method read
        // it.
        this.currentRace = RacingController.instance.currentRace;
        this.SetPlayers();
    }

    void SetPlayers()
    {
        // One slot per AI racer, plus index 0 reserved for the player.
        this.racerCursors = new RacerCursor[this.currentRace.racers.Length + 1];
        // Clones are made from the last index down to 0. SetParent adds each clone after the
        // existing children, so rows appear with the highest index first and the player last.
        for (int i = this.racerCursors.Length - 1; i >= 0; i--)
        {
            GameObject listItemGO = Instantiate(this.listItem) as GameObject;
            listItemGO.transform.SetParent(this.listItem.transform.parent);
            // SetParent keeps world scale by default, so the clone's scale is reset to match the
            // canvas.
            listItemGO.transform.localScale = Vector3.one;
            listItemGO.SetActive(true);
            
            GameObject racerCursorGO = Instantiate(this.racerCursor) as GameObject;
            racerCursorGO.transform.SetParent(this.racerCursor.transform.parent);
            racerCursorGO.transform.localScale = Vector3.one;
            racerCursorGO.SetActive(true);

            GameObject progressPointGO = Instantiate(this.progressPoint) as GameObject;
            progressPointGO.transform.SetParent(this.progressPoint.transform.parent);
            progressPointGO.transform.localScale = Vector3.one;
            progressPointGO.transform.localPosition = Vector3.zero;
            progressPointGO.SetActive(true);

            this.racerCursors[i] = new RacerCursor();
            this.racerCursors[i].id = i;
            // Player row: player colour on text and backgrounds, a wider row, and the player
            // pointer sprite as its progress marker.
            if (i == 0) // PLAYER
            {
                RacerData playerData = RacingController.instance.getPlayerData();

                this.racerCursors[i].label = RacerLabels.Player;
                this.racerCursors[i].name = playerData.avatar.name;
                
                GetChild.Text(listItemGO, "name").color = GameColors.racePlayerColor;
                GetChild.Text(listItemGO, "position").color = GameColors.racePlayerColor;
                GetChild.Image(listItemGO, "left_bg").color = GameColors.racePlayerColor;
                GetChild.Image(listItemGO, "right_bg").color = GameColors.racePlayerColor;
                GetChild.Image(listItemGO, "photo").sprite = playerData.avatar.photo;
                listItemGO.GetComponent<LayoutElement>().preferredWidth = 350;

                progressPointGO.GetComponent<Image>().sprite = this.playerPointer;
                progressPointGO.GetComponent<Image>().SetNativeSize();
                progressPointGO.GetComponent<Image>().color = GameColors.racePlayerColor;
            }
            else // AI
            {
                // AI slot i maps to racers[i - 1] because slot 0 is the player.
                this.racerCursors[i].label = this.currentRace.racers[i - 1];
                this.racerCursors[i].name = RacingController.instance.getRacerDataFromName(this.racerCursors[i].label).avatar.name;
                GetChild.Text(listItemGO, "position").text = (i + 1).ToString();
                this.racerCursors[i].aiController = RacingController.instance.getAiControllerForRacer(this.racerCursors[i].label);
                GetChild.Image(listItemGO, "photo").sprite = RacingController.instance.getRacerDataFromName(this.racerCursors[i].label).avatar.photo;
                GetChild.Image(racerCursorGO, "photo").sprite = RacingController.instance.getRacerDataFromName(this.racerCursors[i].label).avatar.photo;
            }
            GetChild.Text(listItemGO, "name").text = this.racerCursors[i].name;
            this.racerCursors[i].cursorGroup = racerCursorGO.GetComponent<CanvasGroup>();
            this.racerCursors[i].cursorRect = racerCursorGO.GetComponent<RectTransform>();
            this.racerCursors[i].listRect = listItemGO.GetComponent<RectTransform>();
            this.racerCursors[i].listFlag = GetChild.Object(listItemGO, "flag");
            this.racerCursors[i].listCross = GetChild.Object(listItemGO, "cross");
            this.racerCursors[i].listPos = GetChild.Text(listItemGO, "position");
            this.racerCursors[i].progressPoint = progressPointGO.GetComponent<RectTransform>();
            // Initial numbering follows creation order. With 3 AI racers (Length 4), i = 3 shows
            // "1" and the player shows "4"; this replaces the AI position text set above.
            this.racerCursors[i].listPos.text = (this.racerCursors.Length - i).ToString();
        }

        // Example: race id 0 in Timed mode gives "1. " followed by the localized text for key
        // "race_opt_timed".
        this.titleLabel.text = (currentRace.id + 1) + ". " + ScriptLocalization.Get("race_opt_" + currentRace.raceMode.ToString().ToLower(), false);
        // The templates are hidden after cloning so that only the clones show.
        this.listItem.SetActive(false);
        this.racerCursor.SetActive(false);
        this.progressPoint.SetActive(false);
        this.racingProgress.SetActive(true);
        this.progressEnd.SetActive(true);
        // "%1" in the localized bonus text is replaced by the bonus time.
        this.bonusCommentLabel.text = ScriptLocalization.Get("race_bonus_" + currentRace.bonusType.ToString().ToLower(), false).Replace("%1", currentRace.bonusTime.ToString());
        this.bonusContainer.SetActive(currentRace.bonusType != RaceBonusType.None);
        // resetRace loops over racerCursors, so it has to run after every slot is filled.
        this.resetRace();

        CarData currentCarData = carController.carData;
        // Car build key: the model followed by five upgrade levels, joined with dashes, for
        // example "M-2-1-0-3-1"; endRacing sends the same key.
        string carModel = carController.carData.model + "-" + currentCarData.maxSpeedUpgradeLevel + "-" + currentCarData.accelerationUpgradeLevel + "-" + currentCarData.handlingUpgradeLevel + "-" + currentCarData.brakingUpgradeLevel + "-" + currentCarData.nitroUpgradeLevel ;

        GGAnalytics.instance.SendProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Start, "Racing" + ApplicationController.currentLevelType.ToString(), "Race " + currentRace.id, carModel);
    }

    /// <summary>
    /// Public so that a race can be restarted. It restores timers, panel visibility, per-racer
    /// flags, colours and the bonus display to their starting state.
    /// </summary>
    public void resetRace()
    {
        this.playerPosition.text = "0";
        // Elimination has no finish line: a total of 0 puts the bar in relative mode, the finish
        // marker is hidden, and the timer counts down one round.
        if (this.currentRace.raceMode == RaceMode.Elimination)
        {
            this.totalRaceDistance = 0f;
            this.raceTime = this.currentRace.time;
            this.raceTimer = this.raceTime;
            this.position.SetActive(true);
            this.progressEnd.SetActive(false);
            this.timerContainer.SetActive(true);
            this.timerLabel.text = timeToString(this.raceTime);
        }
        else if (this.currentRace.raceMode == RaceMode.Timed)
        {
            this.totalRaceDistance = this.currentRace.distance;
            this.raceTime = this.currentRace.time;
            this.raceTimer = this.raceTime;
            this.position.SetActive(false);
            this.timerContainer.SetActive(true);
            this.timerLabel.text = timeToString(this.raceTime);
        }
        else
        {
            this.totalRaceDistance = this.currentRace.distance;
            this.position.SetActive(true);
            this.timerContainer.SetActive(false);
        }

        for (int i = this.racerCursors.Length - 1; i >= 0; i--)
        {
            this.racerCursors[i].raceEnded = false;
            this.racerCursors[i].eliminated = false;
            this.racerCursors[i].finalPos = 0;
            this.racerCursors[i].finalTime = 0f;
            // Parks the overhead cursor far below the view until UpdateCursor places it.
            this.racerCursors[i].cursorRect.anchoredPosition = new Vector3(0, -5000, 0);
            this.racerCursors[i].listCross.SetActive(false);
            this.racerCursors[i].listFlag.SetActive(false);
            this.racerCursors[i].progressPoint.gameObject.SetActive(true);
            this.racerCursors[i].cursorRect.gameObject.SetActive(true);

            // Restores the colours that eliminateLastRacer replaces with the eliminated colour.
            if (this.racerCursors[i].label == RacerLabels.Player)
            {
                GetChild.Text(this.racerCursors[i].listRect.gameObject, "name").color = GameColors.racePlayerColor;
                GetChild.Text(this.racerCursors[i].listRect.gameObject, "position").color = GameColors.racePlayerColor;
                GetChild.Image(this.racerCursors[i].listRect.gameObject, "left_bg").color = GameColors.racePlayerColor;
                GetChild.Image(this.racerCursors[i].listRect.gameObject, "right_bg").color = GameColors.racePlayerColor;
            }
            else
            {
                GetChild.Text(this.racerCursors[i].listRect.gameObject, "name").color = Color.white;
                GetChild.Text(this.racerCursors[i].listRect.gameObject, "position").color = Color.white;
                GetChild.Image(this.racerCursors[i].listRect.gameObject, "left_bg").color = Color.white;
                GetChild.Image(this.racerCursors[i].listRect.gameObject, "right_bg").color = Color.white;
            }
        }

        if (this.currentRace.bonusType != RaceBonusType.None)
        {
            this.bonusCommentLabel.text = ScriptLocalization.Get("race_bonus_" + currentRace.bonusType.ToString().ToLower(), false).Replace("%1", currentRace.bonusTime.ToString());
            // WhenFinishInTime shows a seconds countdown instead of an icon. The other bonus types
            // show a condition icon, which setRaceBonus later swaps for success or failure.
            if (this.currentRace.bonusType == RaceBonusType.WhenFinishInTime)
            {
                this.bonusStateIcon.gameObject.SetActive(false);
                this.bonusTimeLabel.text = this.currentRace.bonusTime.ToString();
                this.bonusTime = this.currentRace.bonusTime;
                this.bonusTimer = this.currentRace.bonusTime;
            }
            else
            {
                this.bonusTimeLabel.text = string.Empty;
                this.bonusStateIcon.gameObject.SetActive(true);
                if (this.currentRace.bonusType == RaceBonusType.WhenDoNotCrash)
                {
                    this.bonusStateIcon.sprite = this.bonusNoCrashSprite;
                }
                else if (this.currentRace.bonusType == RaceBonusType.WhenNotUseNitro)
                {
                    this.bonusStateIcon.sprite = this.bonusNoNitroSprite;
                }
                this.bonusStateIcon.SetNativeSize();
            }
        }
    }

    /// <summary>
    /// Cursors update in every game status, so markers keep tracking after the race. Timers advance
    /// only while INGAME. LateUpdate runs after this frame's Update calls.
    /// </summary>
    void LateUpdate()
    {
        this.UpdateRacerCursors();

        if (GameController.gameStatus != GameStatus.INGAME)
            return;

        if (this.currentRace.raceMode == RaceMode.Timed || this.currentRace.raceMode == RaceMode.Elimination)
        {
            this.UpdateRaceTimer();
        }

        if (this.currentRace.bonusType == RaceBonusType.WhenFinishInTime)
        {
            this.UpdateBonusTimer();
        }
    }

    private void UpdateRacerCursors()
    {
        // The large position readout freezes once the player finishes or is knocked out.
        if (!this.racerCursors[0].raceEnded && !this.racerCursors[0].eliminated)
        {
            this.playerPosition.text = this.getRacePosition(0).ToString();
        }

        // Index 0 is handled first, so playerDistance is refreshed before the AI markers in this
        // frame compare against it.
        for (int i = 0; i < this.racerCursors.Length; i++)
        {
            if (!this.racerCursors[i].raceEnded && !this.racerCursors[i].eliminated)
            {
                int racePos = this.getRacePosition(i);
                this.UpdateCursor(this.racerCursors[i], racePos);
            }
        }
    }

    /// <summary>
    /// Updates one racer: its list rank, its finish check, its progress-bar marker and, for an AI
    /// close ahead of the player, a screen-space cursor over its car.
    /// </summary>
    private void UpdateCursor(RacerCursor racerCursor, int racePos)
    {
        if (GameController.gameStatus == GameStatus.INGAME)
        {
            racerCursor.listPos.text = racePos.ToString();
            // Sibling index racePos - 1 sorts the rows by standing, with first place on top.
            racerCursor.listRect.SetSiblingIndex(racePos - 1);
        }

        float distance;
        if (racerCursor.label == RacerLabels.Player)
        {
            distance = this.carController.getDistance();
            this.playerDistance = distance;
        }
        else
        {
            distance = racerCursor.aiController.getDistance();
        }

        // The mode check is needed because Elimination's total is 0, and any non-negative distance
        // would otherwise count as finished on the first frame. Distance is scaled by 1000: 1.2
        // reaches a total of 1200.
        if (this.currentRace.raceMode != RaceMode.Elimination && !racerCursor.raceEnded && !racerCursor.eliminated && distance * 1000 >= this.totalRaceDistance)
        {
            this.racerReachedFinish(racerCursor);
        }

        float diffDistance = distance - this.playerDistance;
        Vector3 cursorPos = racerCursor.progressPoint.localPosition;

        // Absolute mode: distance 1.0 with total 2000 gives 254 × 0.5 = 127.
        if (this.totalRaceDistance > 0)
        {
            cursorPos.x = progressBarSize * (distance * 1000 / this.totalRaceDistance);
        }
        else if (racerCursor.label == RacerLabels.Player)
        {
            cursorPos.x = progressBarSize/2;
        }
        else if(diffDistance > -0.5f && diffDistance < 0.5f)
        {
            racerCursor.progressPoint.gameObject.SetActive(true);
            cursorPos.x = progressBarSize * (0.5f + (distance - this.playerDistance));
        }
        else
        {
            racerCursor.progressPoint.gameObject.SetActive(false);
        }

        racerCursor.progressPoint.localPosition = cursorPos;
        // Only an AI between 0 and 0.15 ahead of the player gets a visible overhead cursor; all
        // others are faded to zero.
        if (racerCursor.label == RacerLabels.Player || diffDistance < 0 || diffDistance > 0.15f)
        {
            racerCursor.cursorGroup.alpha = 0f;
            return;
        }

        // Projects a point 2 units above the AI car into the viewport. x is clamped so the cursor
        // sticks to the screen edge, and the anchors take only x and y.
        Vector3 viewPos = this.mainCamera.WorldToViewportPoint(racerCursor.aiController.aiTransform.position + new Vector3(0f, 2f, 0f));
        viewPos.x = Mathf.Clamp(viewPos.x, 0f, 1f);
        racerCursor.cursorRect.anchorMin = viewPos;
        racerCursor.cursorRect.anchorMax = viewPos;

        // Fades with depth: z of 15 or less gives 1, z of 30 gives 0.5, and a point behind the
        // camera (negative z) gives 0. Scale follows alpha but is capped at 0.9.
        float alpha = Mathf.Clamp(15f / viewPos.z, 0f, 1f);
        racerCursor.cursorRect.localScale = Vector3.one * Mathf.Clamp(alpha, 0f, 0.9f);
        racerCursor.cursorGroup.alpha = alpha;

        // Tilt beyond 45° lifts the cursor by sin(excess) × 45. A 90° tilt gives an excess of 45
        // and about 31.8 up; DeltaAngle maps 350° to -10°, which gives no lift.
        float offsetY45Degree = Mathf.Max(Mathf.Abs(Mathf.DeltaAngle(racerCursor.cursorRect.localEulerAngles.z, 0f)) - 45f, 0f);
        racerCursor.cursorRect.anchoredPosition = new Vector3(0f, Mathf.Sin(Mathf.Deg2Rad * offsetY45Degree) * 45f, 0f);
    }

    private void UpdateRaceTimer()
    {
        this.raceTimer -= Time.deltaTime;
        if (this.currentRace.raceMode == RaceMode.Elimination)
        {
            // Each expiry starts a new round of the same length and knocks out the last racer
            // while more than one is still active.
            if (this.raceTimer <= 0f)
            {
                this.raceTimer = this.raceTime;
                if (this.getActiveRacerCount() > 1)
                {
                    this.eliminateLastRacer();
                }
            }
        }
        else if (this.currentRace.raceMode == RaceMode.Timed)
        {
            // Running out of time in Timed mode is a loss. Setting finalPos to 1 gives the results
            // panel a valid numberSprites index, and raceEnded stops the player's cursor updates.
            if (this.raceTimer <= 0f)
            {
                this.raceTimer = 0f;
                this.racerCursors[0].raceEnded = true;
                this.racerCursors[0].finalTime = GameController.gameTime;
                this.racerCursors[0].finalPos = 1;
                this.Invoke("lostRacingDelayed", 0.5f);
            }
        }
        // Shown as minutes:seconds:hundredths via timeToString.
        this.timerLabel.text = timeToString(this.raceTimer);
    }

    /// <summary>
    /// Shows whole seconds left (9.7 shows "9"). After expiry, each in-game frame marks the bonus
    /// as failed.
    /// </summary>
    private void UpdateBonusTimer()
    {
        this.bonusTimer -= Time.deltaTime;
        if (this.bonusTimer <= 0)
        {
            this.bonusTimeLabel.text = string.Empty;
            if (GameController.gameStatus == GameStatus.INGAME)
            {
                this.setRaceBonus(false);
            }
        }
        else
        {
            this.bonusTimeLabel.text = Mathf.Floor(this.bonusTimer).ToString();
        }
    }

    /// <summary>
    /// Does nothing when the race has no bonus. Otherwise it sets the static flag and swaps the
    /// icon; endRacing recomputes isBonusWin from its own checks on a win.
    /// </summary>
    public void setRaceBonus(bool isSuccess)
    {
        if (this.currentRace.bonusType == RaceBonusType.None)
            return;

        isBonusWin = isSuccess;
        if (this.currentRace.bonusType == RaceBonusType.WhenFinishInTime)
        {
            this.bonusTimeLabel.text = string.Empty;
        }
        this.bonusStateIcon.gameObject.SetActive(true);
        if (isSuccess)
        {
            this.bonusStateIcon.sprite = this.bonusSuccessfulSprite;
        }
        else
        {
            this.bonusStateIcon.sprite = this.bonusFailedSprite;
        }
        this.bonusStateIcon.SetNativeSize();
    }

    /// <summary>
    /// Records the finish: the time, a place that skips places already claimed by earlier
    /// finishers, the flag in the list, and a hidden cursor. When the player finishes, the whole
    /// race ends at once through endRacing.
    /// </summary>
    private void racerReachedFinish(RacerCursor racerCursor)
    {
        Debug.Log("Finish reached 0");
        if (!racerCursor.raceEnded)
        {
            Debug.Log("Finish reached 1");
            racerCursor.finalTime = GameController.gameTime;
            racerCursor.finalPos = this.getRacePosition(racerCursor.id);
            Debug.Log("Finish reached 2");
            racerCursor.raceEnded = true;
            racerCursor.listFlag.SetActive(true);
            Debug.Log("Finish reached 3");
            racerCursor.cursorRect.gameObject.SetActive(false);
            if (racerCursor.label == RacerLabels.Player)
            {
                this.endRacingDelayed();
            }
        }
        Debug.Log("Finish reached 4");
    }

    private void endRacingDelayed()
    {
        this.endRacing(RaceState.None);
    }

    public void winRacingDelayed()
    {
        this.endRacing(RaceState.Win);
    }

    public void lostRacingDelayed()
    {
        this.endRacing(RaceState.Lost);
    }

    /// <summary>
    /// Returns at once when the game status is already GAMEOVER; otherwise it finalizes results,
    /// decides isWin and isBonusWin, updates saved data, and chooses the next screen.
    /// </summary>
    public void endRacing(RaceState state)
    {
        if (GameController.gameStatus == GameStatus.GAMEOVER)
        {
            return;
        }

        float winnerFinalTime = 0;
        // Settles racers still running. Each new finalPos is seen by later getRacePosition calls,
        // so every racer ends with a distinct place.
        for (int i = 0; i < this.racerCursors.Length; i++)
        {
            if (!this.racerCursors[i].raceEnded)
            {
                this.racerCursors[i].finalPos = this.getRacePosition(this.racerCursors[i].id);
                this.racerCursors[i].raceEnded = true;
                this.racerCursors[i].listFlag.SetActive(true);
                this.racerCursors[i].cursorRect.gameObject.SetActive(false);
                // Elimination stamps the current time. Other modes start at 0, and AI racers then
                // get an estimate, while an unfinished player keeps 0.
                this.racerCursors[i].finalTime = (this.currentRace.raceMode == RaceMode.Elimination ? GameController.gameTime : 0);
                if (this.racerCursors[i].finalTime == 0 && this.racerCursors[i].label != RacerLabels.Player)
                {
                    // Estimate from remaining distance at top speed: race 2000, AI at 1.5 and
                    // topSpeed 200 give gameTime + (2 − 1.5) / 200 × 3600 = gameTime + 9.
                    this.racerCursors[i].finalTime = GameController.gameTime + (this.currentRace.distance / 1000 - this.racerCursors[i].aiController.getDistance()) / this.racerCursors[i].aiController.topSpeed * 3600;
                }
            }
        }
        if (state == RaceState.Win)
        {
            isWin = true;
            winnerFinalTime = this.racerCursors[0].finalTime;
        }
        else if (state == RaceState.Lost)
        {
            isWin = false;
        }
        else
        {
            isWin = false;
            for (int i = 0; i < this.racerCursors.Length; i++)
            {
                RacerCursor cursor = this.getRacerCursorForFinalPosition(i + 1);
                if (cursor.label == RacerLabels.Player && cursor.finalPos == 1)
                {
                    isWin = true;
                    winnerFinalTime = cursor.finalTime;
                }
            }
        }

        if (isWin)
        {
            // A bonus is possible only on a win: no crashes, no nitro, or a winning time within
            // bonusTime.
            if (this.currentRace.bonusType == RaceBonusType.WhenDoNotCrash)
            {
                isBonusWin = (GameController.crashCount == 0);
            }
            else if (this.currentRace.bonusType == RaceBonusType.WhenNotUseNitro)
            {
                isBonusWin = !GameController.isNitroUsed;
            }
            else if (this.currentRace.bonusType == RaceBonusType.WhenFinishInTime)
            {
                isBonusWin = (winnerFinalTime <= this.currentRace.bonusTime);
            }
            else
            {
                isBonusWin = false;
            }
            if (this.currentRace.racingType == RacingType.DailyRacing)
            {
                // Ticket reward is indexed by bonus day minus one, capped at 5: day 1 reads entry
                // 0, and day 9 reads entry 5. The next bonus date is tomorrow at local midnight.
                DataController.instance.tickets += DailyBonusController.dailyBonusTickets[Mathf.Min(RacingController.instance.currentBonusDay - 1, 5)];
                DataController.instance.lastClaimedDailyBonusDayNumber = RacingController.instance.currentBonusDay;
                DataController.instance.nextBonusDate = DateTime.Now.Date.AddDays(1);
            }
            DataController.instance.wins++;
        }
        else
        {
            // A loss never earns a bonus; campaign losses are counted per level type and race id.
            isBonusWin = false;
            if(currentRace.racingType == RacingType.CampaignRacing)
                DataController.instance.addLoseRaceForRace(ApplicationController.currentLevelType, currentRace.id);
        }

        // In a non-boss campaign race whose recorded losses exceed one, a loss opens the
        // extra-life offer instead of the results; every other case shows the results.
        if (currentRace.racingType == RacingType.CampaignRacing && this.currentRace.raceMode != RaceMode.Boss && DataController.instance.getLoseRaceCountForRace(ApplicationController.currentLevelType, currentRace.id) > 1)
        {
            if (!isWin)
                GameController.instance.extraLifeUIController.display(true);
            else
                GameController.instance.displayRaceEnd(false);
        }
        else
        {
            GameController.instance.displayRaceEnd(false);
        }

        CarData currentCarData = carController.carData;
        string carModel = carController.carData.model + "-" + currentCarData.maxSpeedUpgradeLevel + "-" + currentCarData.accelerationUpgradeLevel + "-" + currentCarData.handlingUpgradeLevel + "-" + currentCarData.brakingUpgradeLevel + "-" + currentCarData.nitroUpgradeLevel ;
        // Analytics mirror the start event, marked Complete on a win and Fail otherwise.
        if (isWin)
        {
            GGAnalytics.instance.SendProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Racing" + ApplicationController.currentLevelType.ToString(), "Race " + currentRace.id, carModel);
        }
        else if (!isWin)
        {
            GGAnalytics.instance.SendProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Fail, "Racing" + ApplicationController.currentLevelType.ToString(), "Race " + currentRace.id, carModel);
        }
    }

    /// <summary>
    /// skipRace forces a win without a bonus; either way, the panel is built immediately.
    /// </summary>
    public void displayRaceEnd(bool skipRace = false) {
        if (skipRace) {
            isWin = true;
            isBonusWin = false;
        }

        this.displayRaceEndDelayed();
    }

    /// <summary>
    /// Fills one result slot per racer in array order, player first, so raceResults needs at least
    /// as many entries as racerCursors. Each finalPos must be at least 1 to index numberSprites.
    /// </summary>
    public void displayRaceEndDelayed()
    {
        for (int i = 0; i < this.raceResults.Length; i++)
        {
            this.raceResults[i].SetActive(false);
        }        

        for (int i = 0; i < this.racerCursors.Length; i++)
        {
            RacerCursor racerCursor = this.racerCursors[i];
            this.raceResults[i].SetActive(true);
            if (racerCursor.label == RacerLabels.Player)
            {
                RacerData racerData = RacingController.instance.getPlayerData();

                GetChild.Image(this.raceResults[i], "photo").sprite = racerData.avatar.avatar;
                GetChild.Text(this.raceResults[i], "name").text = racerData.avatar.name;
                GetChild.Image(this.raceResults[i], "number").sprite = this.numberSprites[racerCursor.finalPos - 1];
                GetChild.Image(this.raceResults[i], "number").SetNativeSize();
                GetChild.Text(this.raceResults[i], "time").text = this.timeToString(racerCursor.finalTime);
                GetChild.Image(this.raceResults[i], "info", "stars").sprite = this.starSprite;
                GetChild.Image(this.raceResults[i], "info", "stars").SetNativeSize();
                GetChild.Image(this.raceResults[i], "info", "flag").sprite = racerData.avatar.flag;
                GetChild.Text(this.raceResults[i], "info", "level").text = ScriptLocalization.Level + " " + DataController.instance.playerLevel;
                // The player car uses a RawImage texture, whereas AI cars use an Image sprite.
                GetChild.RawImage(this.raceResults[i], "car").texture = ApplicationController.playerCarPhoto;
                GetChild.Text(this.raceResults[i], "pr").text = this.carController.carData.currentPR.ToString();
                GetChild.Object(this.raceResults[i], "youwin").SetActive(isWin);
                GetChild.Object(this.raceResults[i], "youlose").SetActive(!isWin);
                // On the player row the frame shows only on a loss; the first-place block below
                // can override this.
                if (isWin)
                {
                    GetChild.Image(this.raceResults[i], "numberbg").color = GameColors.racerWinnerColors;
                    GetChild.Image(this.raceResults[i], "frame").color = GameColors.racerWinnerColors;
                    GetChild.Object(this.raceResults[i], "frame").SetActive(false);
                }
                else
                {
                    GetChild.Image(this.raceResults[i], "numberbg").color = GameColors.racerLoserColors;
                    GetChild.Image(this.raceResults[i], "frame").color = GameColors.racerLoserColors;
                    GetChild.Object(this.raceResults[i], "frame").SetActive(true);
                }
            }
            else
            {
                RacerData racerData = RacingController.instance.getRacerDataFromName(racerCursor.label);

                GetChild.Image(this.raceResults[i], "photo").sprite = racerData.avatar.avatar;
                GetChild.Text(this.raceResults[i], "name").text = racerData.avatar.name;
                GetChild.Image(this.raceResults[i], "number").sprite = this.numberSprites[racerCursor.finalPos - 1];
                GetChild.Image(this.raceResults[i], "number").SetNativeSize();
                GetChild.Text(this.raceResults[i], "time").text = this.timeToString(racerCursor.finalTime);
                GetChild.Image(this.raceResults[i], "info", "stars").sprite = racerData.stars;
                GetChild.Image(this.raceResults[i], "info", "stars").SetNativeSize();
                GetChild.Image(this.raceResults[i], "info", "flag").sprite = racerData.avatar.flag;
                GetChild.Text(this.raceResults[i], "info", "level").text = string.Empty;
                GetChild.Image(this.raceResults[i], "car").sprite = racerData.vehiclePhoto;
                // AI PR is raised by race difficulty: difficulty 0.5 adds 35 to vehiclePR.
                GetChild.Text(this.raceResults[i], "pr").text = (racerData.vehiclePR + Mathf.RoundToInt(currentRace.difficulty * 70)).ToString();
            }

            // First place gets glow, frame and 1.1 scale. With a single racer, the glow and frame
            // show only on a win.
            if (racerCursor.finalPos == 1)
            {
                GetChild.Object(this.raceResults[i], "glow").SetActive((racerCursors.Length > 1)? true : isWin);
                GetChild.Object(this.raceResults[i], "frame").SetActive((racerCursors.Length > 1) ? true : isWin);
                GetChild.Image(this.raceResults[i], "frame").color = GameColors.racerWinnerColors;
                GetChild.Image(this.raceResults[i], "numberbg").color = GameColors.racerWinnerColors;
                this.raceResults[i].transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
            }
            else
            {
                GetChild.Object(this.raceResults[i], "glow").SetActive(false);
                // Among the other places, only a losing player keeps a frame.
                GetChild.Object(this.raceResults[i], "frame").SetActive(racerCursor.label == RacerLabels.Player && !isWin);
                GetChild.Image(this.raceResults[i], "frame").color = GameColors.racerLoserColors;
                GetChild.Image(this.raceResults[i], "numberbg").color = GameColors.racerLoserColors;
                this.raceResults[i].transform.localScale = new Vector3(1f, 1f, 1f);
            }
        }

        // The VS art shows only for a one-on-one race.
        this.vsGO.SetActive(racerCursors.Length == 2);
        this.particles.SetActive(isWin);
        this.winnerLabel.SetActive(isWin);
        this.loserLabel.SetActive(!isWin);
        this.raceEndContainer.SetActive(true);
        StartCoroutine(this.enableRaceEndMenus());

        // A campaign win moves RacingController on to the next race after the panel is filled.
        if (isWin && this.currentRace.racingType == RacingType.CampaignRacing)
        {
            RacingController.instance.setToNextRace();
        }
    }

    public IEnumerator enableRaceEndMenus()
    {
        // Waits half a second of scaled time, then plays the panel animation, hides traffic and
        // stops the player car.
        yield return new WaitForSeconds(0.5f);
        this.raceEndContainer.GetComponent<Animator>().Play("raceEnd");
        TrafficController.hideTraffic();
        this.carController.stopCar();
    }

    /// <summary>
    /// Returns the first racer whose finalPos matches, or null when no racer holds that place.
    /// </summary>
    private RacerCursor getRacerCursorForFinalPosition(int position)
    {
        for (int i = 0; i < this.racerCursors.Length; i++)
        {
            if (this.racerCursors[i].finalPos == position)
            {
                return this.racerCursors[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Picks the non-eliminated racer with the highest current place; the strict comparison gives
    /// ties to the lower index. With 4 racers the first cut gets place 4. The ranking then ignores
    /// eliminated racers, so the next last racer is placed 3, then 2. endRacing gives the survivor
    /// place 1.
    /// </summary>
    private void eliminateLastRacer()
    {
        RacerCursor racerToBeEliminated = new RacerCursor();
        int maxRacePos = 0;
        for (int i = 0; i < this.racerCursors.Length; i++)
        {
            if (!this.racerCursors[i].eliminated)
            {
                int racePos = this.getRacePosition(this.racerCursors[i].id);
                if (racePos > maxRacePos)
                {
                    maxRacePos = racePos;
                    racerToBeEliminated = this.racerCursors[i];
                }
            }
        }

        racerToBeEliminated.finalPos = maxRacePos;
        racerToBeEliminated.finalTime = GameController.gameTime;
        racerToBeEliminated.eliminated = true;
        racerToBeEliminated.raceEnded = true;
        racerToBeEliminated.progressPoint.gameObject.SetActive(false);
        racerToBeEliminated.listCross.SetActive(true);
        showMessage(racerToBeEliminated.name + " " + ScriptLocalization.eliminated, 1f);
        GetChild.Text(racerToBeEliminated.listRect.gameObject, "name").color = GameColors.raceEliminatedColor;
        GetChild.Text(racerToBeEliminated.listRect.gameObject, "position").color = GameColors.raceEliminatedColor;
        GetChild.Image(racerToBeEliminated.listRect.gameObject, "left_bg").color = GameColors.raceEliminatedColor;
        GetChild.Image(racerToBeEliminated.listRect.gameObject, "right_bg").color = GameColors.raceEliminatedColor;

        // Losing the player ends the race as a loss after 1 s. Losing an AI stops its controller,
        // and if one active racer is left, the race is won after 1 s.
        if (racerToBeEliminated.label == RacerLabels.Player)
        {
            Invoke("lostRacingDelayed", 1f);
        }
        else
        {
            racerToBeEliminated.aiController.isActive = false;
            if (this.getActiveRacerCount() == 1)
            {
                Invoke("winRacingDelayed", 1f);
            }
        }
    }

    public void buttonContinueClicked()
    {
        // Leaves the racers group at alpha 0 and the click area hidden, closes the panel, then
        // hands over to game over.
        this.raceEndContainer.transform.FindChild("racers").GetComponent<CanvasGroup>().alpha = 0;
        this.raceEndContainer.transform.FindChild("clickArea").gameObject.SetActive(false);
        this.raceEndContainer.SetActive(false);
        GameController.instance.displayGameOver();
    }

    /// <summary>
    /// Place = 1 + the number of non-eliminated racers strictly farther along; equal distances do
    /// not push each other back. Finished but not eliminated racers still count by distance.
    /// </summary>
    private int getRacePosition(int racerIndex)
    {
        var cursorArray = racerCursors;
        var playerCar = this.carController;
        int racerCursorCount = cursorArray.Length;

        int racePosition = 1;
        float currentDistance = (racerIndex == 0 ? playerCar.getDistance() : cursorArray[racerIndex].aiController.getDistance());

        // 자신보다 앞서가는 Cursor 가 몇 개인지 확인한다.
        for (int i = 0; i < racerCursorCount; ++i)
        {
            if (cursorArray[i].eliminated)
                continue;

            float checkDistance = (i == 0 ? playerCar.getDistance() : cursorArray[i].aiController.getDistance());

            if (i != racerIndex && currentDistance < checkDistance)
                ++racePosition;
        }

        // 자신보다 앞서가는 순위가 final position 에 있는 경우에는 넘어가되, final position 이 아닌 값을 기준으로 순위를 결정한다.
        for (int i = 0; i < racerCursorCount; ++i)
        {
            // A place already held as someone's finalPos is skipped: the place goes up by one and
            // the scan restarts from 0 (i = -1 before ++). With places 1 and 2 taken, a computed 2
            // becomes 3. Running racers hold 0, which never matches.
            if (racePosition != cursorArray[i].finalPos)
                continue;

            ++racePosition;
            i = -1;
        }

        return racePosition;
    }

    private int getActiveRacerCount()
    {
        // Counts racers that are neither eliminated nor finished.
        int activeRacerCount = 0;
        for (int i = 0; i < this.racerCursors.Length; i++)
        {
            if (!this.racerCursors[i].eliminated && !this.racerCursors[i].raceEnded)
            {
                activeRacerCount++;
            }
        }
        return activeRacerCount;
    }

    /// <summary>
    /// Shows text and clears it after time seconds, 3 by default.
    /// </summary>
    private void showMessage(string message, float time = 3)
    {
        this.messageLabel.text = message;
        this.Invoke("hideMessage", time);
    }

    private void hideMessage()
    {
        this.messageLabel.text = string.Empty;
    }

    /// <summary>
    /// 75.437 gives 75437 ms, which is 1 minute, 15 seconds and 437 ms, shown as "01:15:43" (437 /
    /// 10 = 43). Only the minutes component is used, so a time of an hour or more loses its hours.
    /// </summary>
    public string timeToString(float time)
    {
        TimeSpan timer = TimeSpan.FromMilliseconds(time * 1000);
        return string.Format("{0:00}:{1:00}:{2:00}", timer.Minutes, timer.Seconds, timer.Milliseconds / 10);
    }
}
