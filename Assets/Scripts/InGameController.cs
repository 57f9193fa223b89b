/*
 * Drives the in-race HUD. Each Update reads speed, score, distance and the multiplier, high-speed
 * and wrong-lane values from CarController, GameController and RacingController. On low quality
 * levels that refresh is limited to once every 0.2 s. Coroutines play short effects: the 3-2-1-go
 * countdown, which raises screenTimerBegan and screenTimerEnded, floating near-miss score texts
 * taken in turn from a pool, and a fading broken-glass overlay. Start and the
 * DataController.speedUnitChanged event, subscribed only while enabled, set the unit labels and
 * the km-to-mile conversion that Update applies.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class InGameController : MonoBehaviour
{
    public GameObject container;

    public GameObject brokenGlassLeftGO;
    public GameObject brokenGlassRightGO;

    public Text timerLabel;
    public RectTransform scoreRect;
    public Text scoreValueLabel;
    public Image scoreIcon;

    public Text multiplierValueLabel;
    public Image multiplierBG;
    public Image multiplierFG;
    public Image multiplierIcon;


    public RectTransform speedRect;
    public Text speedValueLabel;
    public Text speedUnitLabel;
    public Image speedIcon;

    public Text highSpeedValueLabel;
    public Image highSpeedBG;
    public Image highSpeedIcon;

    public RectTransform distanceRect;
    public Text distanceValueLabel;
    public Text distanceUnitLabel;
    public Image distanceIcon;
    public Text wrongLaneValueLabel;
    public Image wrongLaneBG;
    public Image wrongLaneIcon;

    public Image gasPedalSprite;
    public Image brakePedalSprite;


    public RectTransform nearPassContainer;
    /// <summary>
    /// Pool of texts used in turn by playNearMissAnimation, so several near-miss scores can float
    /// at the same time.
    /// </summary>
    public Text[] nearPassTexts;
    /// <summary>
    /// Start positions indexed by lane, used only by the lane-based overload of
    /// playNearMissAnimation.
    /// </summary>
    public Vector2[] nearPassPositions;
    /// <summary>
    /// Chooses both the speed and distance conversions in Update and the unit labels; set through
    /// speedUnitChanged.
    /// </summary>
    private bool speedUnitKMH = true;

    /// <summary>
    /// These three flags record whether each side panel is shown, so the show and hide layout
    /// changes run once per transition rather than every update.
    /// </summary>
    private bool scoreMultiplierIsActive = false;
    private bool highSpeedIsActive = false;
    private bool wrongWayIsActive = false;

    private Color nearPassColor = new Color32(117, 206, 130, 255);

    private Color greenColor = new Color(0.3f, 0.73f, 0f);

    /// <summary>
    /// True when the quality level is below 2, which makes Update refresh at most once every 0.2 s.
    /// </summary>
    private bool isUIUpdatesLimited = false;


    /// <summary>
    /// Static, so the throttle time is shared by every instance of this component.
    /// </summary>
    private static float nextUIUpdate = 0;

    //performance
    private string[] speedTextCaches = new string[300];
    CarController carController;

    #region screenTimer_delegates
    public delegate void screenTimerBeganHandler();
    /// <summary>
    /// Raised as the countdown starts and ends; the null checks at the call sites skip raising them
    /// when nothing is subscribed.
    /// </summary>
    public static event screenTimerBeganHandler screenTimerBegan;
    public delegate void screenTimerEndedHandler();
    public static event screenTimerEndedHandler screenTimerEnded;
    #endregion

    private static InGameController _instance;
    /// <summary>
    /// Lazily finds a scene instance when first read; Start then overwrites the cache with this
    /// component.
    /// </summary>
    public static InGameController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<InGameController>();
            }
            return _instance;
        }
    }
    // Use this for initialization
    void Start()
    {
        _instance = this;
        carController = GameController.carController;
        // Quality levels 0 and 1 turn on the 0.2 s HUD refresh throttle in Update.
        isUIUpdatesLimited = DataController.instance.qualityLevel < 2;

        for (int i = 0; i < 300; i++)
        {
            speedTextCaches[i] = i.ToString();
        }

        // Applies the stored unit once, so the labels are correct before any change event arrives.
        speedUnitChanged(DataController.instance.speedUnitKMH);
    }

    /// <summary>
    /// Reads the StringBuilder's private instance field named "_str" through reflection and returns
    /// it cast to string.
    /// </summary>
    public static string GarbageFreeString(StringBuilder sb)
    {
        System.Type type = sb.GetType();
        System.Reflection.FieldInfo info = type.GetField("_str", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        return (string)info.GetValue(sb);
    }

    public void hideUI()
    {
        container.SetActive(false);
    }

    public void displayUI()
    {
        container.SetActive(true);
    }

    public void disableNotification(NotificationWidget notification)
    {
        notification.notificationLabel.enabled = false;
        notification.notificationBG.enabled = false;
    }

    /// <summary>
    /// Static, so the pool position is shared by both overloads and by all instances; it wraps with
    /// modulo, so with 3 texts it runs 0, 1, 2, 0.
    /// </summary>
    private static int currentNearPassIndex = 0;
    /// <summary>
    /// Places the floating score at a fixed position for the given lane. laneIndex must be a valid
    /// index into nearPassPositions.
    /// </summary>
    public void playNearMissAnimation(int laneIndex, int score)
    {
        Text currentNearPassText = nearPassTexts[currentNearPassIndex];
        currentNearPassIndex = (currentNearPassIndex + 1) % nearPassTexts.Length;

        currentNearPassText.text = string.Format("+{0}", score);
        currentNearPassText.color = nearPassColor;
        currentNearPassText.enabled = true;

        Vector2 startPos = nearPassPositions[laneIndex];

        StartCoroutine(playNearMissAnimationEnumerator(currentNearPassText, startPos));
    }

    /// <summary>
    /// Same as the lane overload, but derives the start position from the camera mode and a signed
    /// direction.
    /// </summary>
    public void playNearMissAnimation(float direction, int score)
    {
        Text currentNearPassText = nearPassTexts[currentNearPassIndex];
        currentNearPassIndex = (currentNearPassIndex + 1) % nearPassTexts.Length;

        currentNearPassText.text = string.Format("+{0}", score);
        currentNearPassText.color = nearPassColor;
        currentNearPassText.enabled = true;

        Vector2 startPos = calculateNearPassPosition(direction);

        StartCoroutine(playNearMissAnimationEnumerator(currentNearPassText, startPos));
    }

    /// <summary>
    /// Returns a position in nearPassContainer pixels: a viewport fraction times the container
    /// width for x, and a fixed y. Example: front lift active, car at viewport x 0.5, direction 1,
    /// width 800 gives x = 0.55 * 800 = 440 and y = 120. The front lift case takes priority over
    /// the camera modes, and any mode not listed falls back to Vector2.zero.
    /// </summary>
    private Vector2 calculateNearPassPosition(float direction)
    {
        if (GameController.isfrontLiftActive)
        {
            return new Vector2((Camera.main.WorldToViewportPoint(carController.transform.position).x + 0.05f* direction) * nearPassContainer.rect.width, 120);
        }

        if (CameraController.instance.currentCameraSettings.mode == CameraMode.NORMAL)
        {
            Vector3 viewportPos = Camera.main.WorldToViewportPoint(carController.transform.position);
            return new Vector2((viewportPos.x + 0.1f * direction) * nearPassContainer.rect.width, 220);
        }
        else if (CameraController.instance.currentCameraSettings.mode == CameraMode.FRONT)
        {
            // FRONT and HOOD ignore the car's screen position and offset from the screen centre by
            // 0.3 of the width per unit of direction.
            return new Vector2((0.5f  + 0.3f * direction) * nearPassContainer.rect.width, 220);
        }
        else if (CameraController.instance.currentCameraSettings.mode == CameraMode.HOOD)
        {
            return new Vector2((0.5f + 0.3f * direction) * nearPassContainer.rect.width, 220);
        }
            
        else if (CameraController.instance.currentCameraSettings.mode == CameraMode.BACK)
        {
            return new Vector2((0.5f + 0.1f * direction) * nearPassContainer.rect.width, 220);
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Over 0.6 s the text rises 60 units. The colour uses t = (elapsed - 0.3) / 0.3, which
    /// Color32.Lerp clamps, so the text stays fully opaque for the first 0.3 s and then fades.
    /// Example: at 0.45 s elapsed, t = 0.5 and alpha is about half. The text is disabled at the end
    /// so the pool can reuse it.
    /// </summary>
    public IEnumerator playNearMissAnimationEnumerator(Text nearPassText, Vector2 startPos)
    {
        float startTime = Time.time;
        float duration = 0.6f;
        float endTime = Time.time + duration;

        Color startColor = nearPassColor;
        Color shadowStartColor = Color.black;
        Color shadowEndColor = Color.black;
        Color endColor = nearPassColor;
        endColor.a = 0;
        shadowEndColor.a = 0;
        Vector2 endPos = startPos + new Vector2(0, 60);

        RectTransform rectTransform = nearPassText.rectTransform;

        // The Shadow fades along with the text; a pooled text without a Shadow component would
        // leave shadow null here.
        Shadow shadow = nearPassText.GetComponent<Shadow>();

        while(Time.time < endTime)
        {
            // The Color values convert implicitly to Color32, and the result converts back to
            // Color when assigned.
            nearPassText.color = Color32.Lerp(startColor, endColor, (Time.time - startTime - 0.3f) / 0.3f);
            shadow.effectColor = Color32.Lerp(shadowStartColor, shadowEndColor, (Time.time - startTime - 0.3f) / 0.3f);
            rectTransform.localPosition = Vector2.Lerp(startPos, endPos, (Time.time - startTime) / duration);
            yield return new WaitForEndOfFrame();
        }
        nearPassText.enabled = false;
    }

    #region screenTimer methods

    public void startTimer()
    {
        StartCoroutine(startScreenTimer());
    }

    /// <summary>
    /// Timing uses Time.realtimeSinceStartup, so the countdown runs at normal speed whatever
    /// Time.timeScale is. Each step shows the text, holds for duration1, fades to alpha 0 while
    /// shrinking to 0.7 scale over duration2, then holds for duration1 again. That is 0.5 s per
    /// step by default, or 1.3 s when a race is starting, so "go" appears after 1.5 s or 3.9 s.
    /// </summary>
    IEnumerator startScreenTimer()
    {
        if (screenTimerBegan != null)
        {
            screenTimerBegan();
        }

        //countdown intro
        Color startColor = new Color32(66, 139, 55, 255);//startcolor
        Color finalColor = new Color32(66, 139, 55, 0);//finalColor

        Vector3 startScale = Vector3.one;
        Vector3 finalScale = Vector3.one * 0.7f;

        float duration1 = 0.2f;
        float duration2 = 0.1f;

        // Racing at the start of a race uses the slower pacing; every other case keeps the
        // defaults of 0.2 s and 0.1 s.
        if(ApplicationController.currentGameType == GameType.Racing && GameController.gameStatus == GameStatus.STARTING)
        {
            duration1 = 0.3f;
            duration2 = 0.7f;
        }

        float begin = Time.realtimeSinceStartup;

        timerLabel.enabled = true;
        timerLabel.text = "3";
        timerLabel.color = startColor;
        timerLabel.rectTransform.localScale = startScale;

        while (Time.realtimeSinceStartup < begin + duration1)
        {
            // Yielding false simply waits one frame, so each loop polls the clock once per frame.
            yield return false;
        }

        begin = Time.realtimeSinceStartup;

        while (Time.realtimeSinceStartup < begin + duration2)
        {
            timerLabel.color = Color.Lerp(startColor, finalColor, (Time.realtimeSinceStartup - begin) / duration2);
            timerLabel.rectTransform.localScale = Vector3.Lerp(startScale, finalScale, (Time.realtimeSinceStartup - begin) / duration2);
            yield return false;
        }

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration1)
        {
            yield return false;
        }

        timerLabel.text = "2";
        timerLabel.color = startColor;
        timerLabel.rectTransform.localScale = startScale;

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration1)
        {
            yield return false;
        }

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration2)
        {
            timerLabel.color = Color.Lerp(startColor, finalColor, (Time.realtimeSinceStartup - begin) / duration2);
            timerLabel.rectTransform.localScale = Vector3.Lerp(startScale, finalScale, (Time.realtimeSinceStartup - begin) / duration2);
            yield return false;
        }

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration1)
        {
            yield return false;
        }

        timerLabel.text = "1";
        timerLabel.color = startColor;
        timerLabel.rectTransform.localScale = startScale;

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration1)
        {
            yield return false;
        }

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration2)
        {
            timerLabel.color = Color.Lerp(startColor, finalColor, (Time.realtimeSinceStartup - begin) / duration2);
            timerLabel.rectTransform.localScale = Vector3.Lerp(startScale, finalScale, (Time.realtimeSinceStartup - begin) / duration2);
            yield return false;
        }

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration1)
        {
            yield return false;
        }

        // screenTimerEnded is raised as "go" appears, not when the label finally hides, so
        // listeners start while "go" is still fading.
        timerLabel.text = I2.Loc.ScriptLocalization.go;
        timerLabel.color = startColor;
        timerLabel.rectTransform.localScale = startScale;

        if (screenTimerEnded != null)
        {
            screenTimerEnded();
        }

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration1)
        {
            yield return false;
        }

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration2)
        {
            timerLabel.color = Color.Lerp(startColor, finalColor, (Time.realtimeSinceStartup - begin) / duration2);
            timerLabel.rectTransform.localScale = Vector3.Lerp(startScale, finalScale, (Time.realtimeSinceStartup - begin) / duration2);
            yield return false;
        }

        begin = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < begin + duration1)
        {
            yield return false;
        }

        timerLabel.enabled = false;
    }

    #endregion

    #region brokenGlass methods

    /// <summary>
    /// Shows the overlay only in the FRONT and HOOD camera modes and only when the quality level is
    /// above 0; otherwise the call does nothing.
    /// </summary>
    public void displayBrokenGlass(bool isLeft)
    {
        GameObject glassGO;

        if (isLeft)
        {
            glassGO = brokenGlassLeftGO;
        }
        else
        {
            glassGO = brokenGlassRightGO;
        }

        if (CameraController.instance.currentCameraSettings.mode == CameraMode.FRONT ||
            CameraController.instance.currentCameraSettings.mode == CameraMode.HOOD)
        {
            if (DataController.instance.qualityLevel > 0)
            {
                StartCoroutine(displayBrokenGlassCoroutine(glassGO));
            }
        }
    }

    IEnumerator displayBrokenGlassCoroutine(GameObject glassGO)
    {
        // The overlay's material is driven through its "_Alpha" shader property. It is set to 1
        // before activation, so each play starts fully visible.
        int alphaID = Shader.PropertyToID("_Alpha");

        Material brokenGlassMaterial = glassGO.GetComponent<RawImage>().material;

        brokenGlassMaterial.SetFloat(alphaID, 1);

        glassGO.SetActive(true);
        // WaitForSeconds uses scaled time, unlike the countdown, so this hold follows
        // Time.timeScale.
        yield return new WaitForSeconds(1);
        float start = Time.time;
        float end = start + 2;

        while(Time.time < end)
        {
            // Linear fade over 2 s: after 0.5 s alpha is 1 - 0.5 / 2 = 0.75, and it reaches 0 at
            // the end.
            brokenGlassMaterial.SetFloat(alphaID, 1 - (Time.time - start) / 2);
            yield return false;
        }

        glassGO.SetActive(false);
    }
    #endregion

    void Update()
    {
        // Skipping here only happens when throttling is on; nextUIUpdate is still advanced every
        // frame, which has no effect when throttling is off.
        if (isUIUpdatesLimited && nextUIUpdate > Time.time)
        {
            return;
        }
        nextUIUpdate = Time.time + 0.2f;


        //speed
        if (carController.carStatus != CarStatus.CRASHED)
        {
            if (speedUnitKMH)
            {
                // Speeds round up, so 100.2 shows as 101. In mph, 100 * 0.6213712 = 62.14 shows as
                // 63.
                speedValueLabel.text = Mathf.CeilToInt(carController.currentSpeed).ToString();
            }
            else
            {
                speedValueLabel.text = Mathf.CeilToInt(carController.currentSpeed * 0.6213712f).ToString();
            }
        }
        else
        {
            // A crashed car shows 0 whatever currentSpeed still holds.
            speedValueLabel.text = "0";
        }


        //score
        scoreValueLabel.text = Mathf.FloorToInt(GameController.selfScore).ToString();

        //distance
        distanceValueLabel.text = string.Format("{0:0.00}", carController.getDistance() * (speedUnitKMH ? 1 : 0.6213712f));


        if(ApplicationController.currentGameType == GameType.Racing && RacingController.instance.currentRace.distance > 0)
        {
            // Race distance is scaled by 0.001, and by the mile factor in mph, then appended after
            // a slash. Example: 5000 gives "/5.00" in km or "/3.11" in miles. Races with distance
            // 0 show no total.
            distanceValueLabel.text = distanceValueLabel.text + "/" + string.Format("{0:0.00}", RacingController.instance.currentRace.distance * 0.001f * (speedUnitKMH ? 1 : 0.6213712f));
        }

        //multiplier
        if (GameController.selfScoreMultiplier > 1)
        {
            if (!scoreMultiplierIsActive)
            {
                showMultiplier();
            }

            // The fill shows the share of the multiplier's time still left, taken from
            // GameController.
            multiplierFG.fillAmount = GameController.getSelfScoreMultiplierTimeLeftPercent();
            multiplierValueLabel.text = "x" + GameController.selfScoreMultiplier;

        }
        else
        {
            if (scoreMultiplierIsActive)
            {
                hideMultiplier();
            }
        }



        //high Speed Duration
        if (GameController.currentHighSpeedDuration > 0)
        {
            if (!highSpeedIsActive)
            {
                showhighSpeedDuration();
            }

            highSpeedValueLabel.text = GameController.currentHighSpeedDuration.ToString("0.0") + " " + I2.Loc.ScriptLocalization.seconds;
        }
        else
        {
            if (highSpeedIsActive)
            {
                hidehighSpeedDuration();
            }
        }

        //WrongLane Duration
        if (ApplicationController.currentLaneType == LaneType.Twoway)
        {
            if (GameController.currentOppositeLaneDuration > 0)
            {
                if (!wrongWayIsActive)
                {
                    showWrongLaneDuration();
                }

                wrongLaneValueLabel.text = GameController.currentOppositeLaneDuration.ToString("0.0") + " " + I2.Loc.ScriptLocalization.seconds;
            }
            else
            {
                if (wrongWayIsActive)
                {
                    hideWrongLaneDuration();
                }
            }
        }
    }



    /// <summary>
    /// The show and hide methods are paired per panel. Showing shifts the main value rect to x -65
    /// to make room and tints the background green. Hiding moves the rect back to x 2 and restores
    /// white. The y position is kept in both cases.
    /// </summary>
    public void hideMultiplier()
    {
        scoreMultiplierIsActive = false;
        scoreRect.anchoredPosition = new Vector2(2, scoreRect.anchoredPosition.y);
        multiplierBG.color = Color.white;
    }

    public void showMultiplier()
    {
        scoreMultiplierIsActive = true;
        scoreRect.anchoredPosition = new Vector2(-65, scoreRect.anchoredPosition.y);
        multiplierBG.color = greenColor;
    }

    public void hidehighSpeedDuration()
    {
        highSpeedIsActive = false;
        speedRect.anchoredPosition = new Vector2(2, speedRect.anchoredPosition.y);
        highSpeedBG.color = Color.white;
    }

    public void showhighSpeedDuration()
    {
        highSpeedIsActive = true;
        speedRect.anchoredPosition = new Vector2(-65, speedRect.anchoredPosition.y);
        highSpeedBG.color = greenColor;
    }

    public void hideWrongLaneDuration()
    {
        wrongWayIsActive = false;
        distanceRect.anchoredPosition = new Vector2(2, distanceRect.anchoredPosition.y);
        wrongLaneBG.color = Color.white;
    }

    public void showWrongLaneDuration()
    {
        wrongWayIsActive = true;
        distanceRect.anchoredPosition = new Vector2(-65, distanceRect.anchoredPosition.y);
        wrongLaneBG.color = greenColor;
    }    

    /// <summary>
    /// Stores the unit for Update's conversions and swaps both unit labels. The numbers themselves
    /// change on the next Update refresh.
    /// </summary>
    private void speedUnitChanged(bool newUnit)
    {
        speedUnitKMH = newUnit;

        if (speedUnitKMH)
        {
            speedUnitLabel.text = "kmh";
            distanceUnitLabel.text = "KM";
        }
        else
        {
            speedUnitLabel.text = "mph";
            distanceUnitLabel.text = "MI";
        }
    }

    /// <summary>
    /// Subscribing while enabled and unsubscribing in OnDisable keeps a disabled or destroyed HUD
    /// from receiving unit changes.
    /// </summary>
    void OnEnable()
    {
        DataController.speedUnitChanged += speedUnitChanged;
    }

    void OnDisable()
    {
        DataController.speedUnitChanged -= speedUnitChanged;
    }
}
