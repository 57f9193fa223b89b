/*
 * Builds the end-of-run results screen. It works out coin and XP rewards for the current game
 * type, stores them through DataController, shows them with timed counters, and reports results to
 * PGS, achievements and analytics. displayGameOverScreen drives each step: it chooses which rows
 * are visible, calls prepareValues to fill the reward fields and labels, picks the buttons, starts
 * the counter window and credits the coins. Update then counts the labels up from zero during that
 * window. Purchase and price events, subscribed while the object is enabled, keep the buy button's
 * price label current.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using CyraRex;
using I2.Loc;

public class GameOverController : MonoBehaviour
{
  public GameObject container;
  public GameObject nextButton;
  public GameObject restartButton;
  public GameObject buyButton;

  public GameObject wrongLaneRowGO;
  public GameObject eliminateRowGO;
  public GameObject cupGO;
  public GameObject prizeGO;
  public GameObject raceBonusGO;
  public GameObject newHighScoreGO;
  public GameObject gainMultiplierGO;
  public GameObject upgradeCarGO;

  public Text buyPriceLabel;
  public Text scorePointsLabel;
  public Text distancePointsLabel;
  public Text nearpassPointsLabel;
  public Text highspeedPointsLabel;
  public Text frontliftPointsLabel;
  public Text wronglanePointsLabel;
  public Text eliminatePointsLabel;
  public Text scoreCoinsLabel;
  public Text distanceCoinsLabel;
  public Text nearpassCoinsLabel;
  public Text highspeedCoinsLabel;
  public Text frontliftCoinsLabel;
  public Text raceBonusCoinsLabel;
  public Text wronglaneCoinsLabel;
  public Text eliminateCoinsLabel;
  public Text totalCoinsLabel;
  public Text levelLabel;
  public Text levelXPLabel;
  public Text gainMultiplierLabel;
  public Image levelBar;
  public Image raceBonusIcon;
  
  public Sprite tickIcon;
  public Sprite crossIcon;

  /// <summary>
  /// Per-category coin rewards for the current result, filled by prepareValues and read by Update
  /// to animate the labels.
  /// </summary>
  int scoreCoins;
  int distanceCoins;
  int nearpassCoins;
  int highspeedCoins;
  int frontliftCoins;
  int raceBonusCoins;
  int wronglaneCoins;
  int eliminateCoins;
  int totalCoins;
  int earnedXP;

  /// <summary>
  /// Counter animation window in Time.time seconds, set to 1.8 s long by displayGameOverScreen.
  /// </summary>
  float coinAnimationStartTime;
  float coinAnimationEndTime;

  /// <summary>
  /// Lazily found singleton. Start overwrites it with this component.
  /// </summary>
  static GameOverController _instance;
  public static GameOverController instance{
    get{
      if(_instance == null){
        _instance = GameObject.FindObjectOfType<GameOverController>();
      }
      return _instance;
    }
  }

  void Start(){
    _instance = this;
    updateCustomModePrice();
  }

  /// <summary>
  /// After a 0.5 s delay, scales the badge from 4x down to 1x and turns it from 60 to 30 degrees
  /// over 0.15 s.
  /// </summary>
  IEnumerator highScoreAnimation(){
    yield return new WaitForSeconds(0.5f);

    float start = Time.time;
    float duration = 0.15f;
    float end = start + duration;

    SoundController.instance.playFromPool(AudioType.UI_HIGHSCORE);

    Vector3 startScale = Vector3.one * 4;
    Vector3 endScale = Vector3.one;

    Quaternion startRotation = Quaternion.Euler(0, 0, 60);
    Quaternion endRotation = Quaternion.Euler(0, 0, 30);

    newHighScoreGO.SetActive(true);
    RectTransform newHighScoreRT = newHighScoreGO.GetComponent<RectTransform>();

    // The loop stops once time passes the end, so the last frame can stop short of the end pose.
    // The assignments below snap it to that pose.
    while(Time.time < end){
      newHighScoreRT.localScale = Vector3.Lerp(startScale, endScale, (Time.time - start) / duration);
      newHighScoreRT.localRotation = Quaternion.Lerp(startRotation, endRotation, (Time.time - start) / duration);
      
      yield return new WaitForEndOfFrame();
    }

    newHighScoreRT.localScale = endScale;
    newHighScoreRT.localRotation = endRotation;
  }

  /// <summary>
  /// On success it runs the same pop-in as the high-score badge. On failure it shows the row at
  /// once in its final pose, with no sound.
  /// </summary>
  IEnumerator raceBonusAnimation(bool isSuccess){
    Vector3 startScale = Vector3.one * 4;
    Vector3 endScale = Vector3.one;

    Quaternion startRotation = Quaternion.Euler(0, 0, 60);
    Quaternion endRotation = Quaternion.Euler(0, 0, 30);

    RectTransform raceBonusRT = raceBonusGO.GetComponent<RectTransform>();

    if(isSuccess){
      yield return new WaitForSeconds(0.5f);

      float start = Time.time;
      float duration = 0.15f;
      float end = start + duration;

      raceBonusGO.SetActive(true);
      SoundController.instance.playFromPool(AudioType.UI_HIGHSCORE);

      while(Time.time < end){
        raceBonusRT.localScale = Vector3.Lerp(startScale, endScale, (Time.time - start) / duration);
        raceBonusRT.localRotation = Quaternion.Lerp(startRotation, endRotation, (Time.time - start) / duration);
        
        yield return new WaitForEndOfFrame();
      }
    } else {
      raceBonusGO.SetActive(true);
    }

    raceBonusRT.localScale = endScale;
    raceBonusRT.localRotation = endRotation;
  }

  void unlockAchievements(){
    if(GameController.carController.maxGasDuration > 20f){
      Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_CAREFUL_DRIVER_I");
    }

    if(GameController.carController.maxGasDuration > 50f){
      Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_CAREFUL_DRIVER_II");
    }

    if(GameController.carController.maxGasDuration > 90f){
      Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_CAREFUL_DRIVER_III");
    }

    // The distance is multiplied by 1000, so with the distance shown in KM these thresholds are 5,
    // 15 and 20 km.
    if(GameController.getFinalDistance() * 1000 >= 5000f){
      Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_SAFETY_FIRST_I");
    }

    if(GameController.getFinalDistance() * 1000 >= 15000f){
      Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_SAFETY_FIRST_II");
    }

    if(GameController.getFinalDistance() * 1000 >= 20000f){
      Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_SAFETY_FIRST_III");
    }

    if(GameController.getFinalScore() >= 10000){
      Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_ON_A_HIGH_I");
    }

    if(GameController.getFinalScore() >= 50000){
      Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_ON_A_HIGH_II");
    }

    if(GameController.getFinalScore() >= 100000){
      Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_ON_A_HIGH_III");
    }

    if(GameController.maxScoreMultiplier >= 10){
      Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_DAREDEVIL_I");
    }

    if(GameController.maxScoreMultiplier >= 30){
      Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_DAREDEVIL_II");
    }

    if(GameController.maxScoreMultiplier >= 50){
      Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_DAREDEVIL_III");
    }

    if(GameController.getFinalNearPass() >= 30){
      Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_SO_CLOSE_I");
    }

    if(GameController.getFinalNearPass() >= 50){
      Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_SO_CLOSE_II");
    }

    if(GameController.getFinalNearPass() >= 80){
      Achievements.prepareAchievementForUnlock("YOUR_ACHIEVEMENT_ID_SO_CLOSE_III");
    }

    Achievements.unlockPendingAchievements();
  }
  
  /// <summary>
  /// The order matters. The badges are hidden before prepareValues may reactivate the multiplier
  /// row, and totalCoins is credited only after prepareValues has computed it.
  /// </summary>
  public void displayGameOverScreen(){
    // The wrong-lane row appears for every lane type except one-way. The eliminate row appears
    // only in police games.
    wrongLaneRowGO.SetActive(ApplicationController.currentLaneType != LaneType.Oneway);
    eliminateRowGO.SetActive(ApplicationController.currentGameType == GameType.Police);
    prizeGO.SetActive(ApplicationController.currentGameType == GameType.Racing);
    cupGO.SetActive(ApplicationController.currentGameType != GameType.Racing);
    
    this.gameObject.SetActive(true);
    
    raceBonusGO.SetActive(false);
    newHighScoreGO.SetActive(false);
    gainMultiplierGO.SetActive(false);
    
    prepareValues();
    
    // Racing shows Next on a win and Restart on a loss. Multiplayer always shows Next. Customized
    // games show Buy instead of Restart while the mode is locked.
    if(ApplicationController.currentGameType == GameType.Racing){
      nextButton.SetActive(RacingUIController.isWin);
      restartButton.SetActive(!RacingUIController.isWin);
      upgradeCarGO.SetActive(!RacingUIController.isWin);
      buyButton.SetActive(false);
    } else if (ApplicationController.currentGameType == GameType.Multiplayer) {
      nextButton.SetActive(true);
      restartButton.SetActive(false);
      upgradeCarGO.SetActive(!MultiPlayerUIController.isWin);
      buyButton.SetActive(false);
    } else if(GameController.customizedGame){
      if(DataController.instance.customizableModeLocked){
        buyButton.SetActive(true);
        restartButton.SetActive(false);
      } else {
        buyButton.SetActive(false);
        restartButton.SetActive(true);
      }
      nextButton.SetActive(false);
    } else {
      restartButton.SetActive(true);
      nextButton.SetActive(false);
      buyButton.SetActive(false);
    }
    
    // Update animates the labels only between these two times.
    coinAnimationStartTime = Time.time;
    coinAnimationEndTime = Time.time + 1.8f;
    
    container.SetActive(true);
    
    // This assigns the run's distance unconditionally, unlike the score and speed, which are
    // compared against the stored value first.
    DataController.instance.highscoreForMaxDistance = GameController.getFinalDistance();
    DataController.instance.addCoins(totalCoins, CoinTransactionType.SINGLEPLAYER);
    
    if(PGS.IsSignedIn){
      PGS.IncrementEvent("YOUR_EVENT_ID_PLAY_COUNT", 1);
      PGS.IncrementEvent("YOUR_EVENT_ID_LANE_DRIVING", GameController.getFinalNearPass());
      PGS.IncrementEvent("YOUR_EVENT_ID_PERSISTANCE", Mathf.RoundToInt(GameController.getFinalDistance()));
      PGS.IncrementEvent("YOUR_EVENT_ID_THRUST", Mathf.RoundToInt(GameController.finalHighspeedDuration));
      PGS.IncrementEvent("YOUR_EVENT_ID_GRAVEDIGGER", Mathf.RoundToInt(GameController.finalFrontliftDuration));

      if(ApplicationController.currentGameType == GameType.Police){
        PGS.IncrementEvent("YOUR_EVENT_ID_ELIMINATE_COP", Mathf.RoundToInt(GameController.finalEliminatedPolice));
      }
    }
    
    SoundController.instance.playFromPool(AudioType.COIN_COUNTING);

    bool playHighAnim = false;

    if(PGS.IsSignedIn){
      PGS.SubmitScore("YOUR_LEADERBOARD_ID_OVERALL", (long)GameController.getFinalScore(), string.Empty);
      PGS.SubmitScore("YOUR_LEADERBOARD_ID_TOP_SPEED", (long)GameController.getFinalMaxSpeed(), string.Empty);
      // The distance is multiplied by 100 before truncation to long, so fractions of a unit are
      // kept as whole numbers.
      PGS.SubmitScore("YOUR_LEADERBOARD_ID_TOTAL_KMS", (long)(GameController.getFinalDistance() * 100), string.Empty);
    }
    
    // A new high score counts only outside racing and multiplayer and only when it beats the
    // stored value. The comparison uses the score truncated to int.
    if(DataController.instance.highscore < (int)GameController.getFinalScore() && ApplicationController.currentGameType != GameType.Racing && ApplicationController.currentGameType != GameType.Multiplayer){
      DataController.instance.highscore = (int)GameController.getFinalScore();
      playHighAnim = true;
    }
    
    if(DataController.instance.highscoreForSpeed < (int)GameController.getFinalMaxSpeed()){
      DataController.instance.highscoreForSpeed = (int)GameController.getFinalMaxSpeed();
    }
    
    if(DataController.instance.shouldDisplayInterstitials){
      ApplicationController.displayInterstitial();
    }

    ApplicationController.displayBanner();
    
    unlockAchievements();
    
    GGAnalytics.instance.SendDesignEvent("Screen:Game Over", 1);

    GGAnalytics.instance.SendDesignEvent("Game Over:" + ApplicationController.currentGameType + ":Level " + DataController.instance.playerLevel, 1);

    // The high-score badge animation starts last, after the coins, services and analytics have
    // been handled.
    if(playHighAnim){
      StartCoroutine(highScoreAnimation());
    }
  }

  /// <summary>
  /// Reads through the instance property, so it may trigger the lazy lookup.
  /// </summary>
  public static bool isOpen{
    get{return instance.container.activeSelf;}
  }
  
  public void hideGameOverScreen(){
    container.SetActive(false);
    GameController.instance.hideFlagAnimation();
    ApplicationController.hideBanner();
  }

  /// <summary>
  /// Mathf.Lerp clamps its t to 0..1, so each line holds at 0 until its offset has passed and then
  /// stays at its full value. At 0.3 s, for example, the eliminate counter shows 20% of its coins,
  /// while distance, which starts at 0.4 s, still shows 0. Each row takes 0.5 s, so the last row
  /// (wrong lane, starting at 1.2 s) is done at 1.7 s, when the total finishes too.
  /// </summary>
  void Update(){
    if(Time.time > coinAnimationStartTime && Time.time < coinAnimationEndTime){
      float xpAmount = Mathf.Lerp(0, earnedXP, (Time.time - coinAnimationStartTime) / 0.5f);

      levelXPLabel.text = "+" + (int)xpAmount + "C";
      levelLabel.text = DataController.instance.playerLevel.ToString();
      // The level and bar are read again every frame, but addXP has already run in prepareValues,
      // so they show the state after the reward.
      levelBar.fillAmount = DataController.instance.xpPercent;

      scoreCoinsLabel.text = Mathf.Lerp(0, scoreCoins, (Time.time - coinAnimationStartTime) / 0.5f).ToString("N0") + "C";
      eliminateCoinsLabel.text = "+" + Mathf.Lerp(0, eliminateCoins, (Time.time - coinAnimationStartTime - 0.2f) / 0.5f).ToString("N0") + "C";
      distanceCoinsLabel.text = "+" + Mathf.Lerp(0, distanceCoins, (Time.time - coinAnimationStartTime - 0.4f) / 0.5f).ToString("N0") + "C";
      nearpassCoinsLabel.text = "+" + Mathf.Lerp(0, nearpassCoins, (Time.time - coinAnimationStartTime - 0.6f) / 0.5f).ToString("N0") + "C";
      highspeedCoinsLabel.text = "+" + Mathf.Lerp(0, highspeedCoins, (Time.time - coinAnimationStartTime - 0.8f) / 0.5f).ToString("N0") + "C";
      frontliftCoinsLabel.text = "+" + Mathf.Lerp(0, frontliftCoins, (Time.time - coinAnimationStartTime - 1.0f) / 0.5f).ToString("N0") + "C";
      wronglaneCoinsLabel.text = "+" + Mathf.Lerp(0, wronglaneCoins, (Time.time - coinAnimationStartTime - 1.2f) / 0.5f).ToString("N0") + "C";
      totalCoinsLabel.text = Mathf.Lerp(0, totalCoins, (Time.time - coinAnimationStartTime) / 1.7f).ToString("N0") + "C";
    }
  }
  
  /// <summary>
  /// Computes the reward fields and fills every static label. It must run before totalCoins is
  /// credited, and it applies the earned XP itself.
  /// </summary>
  void prepareValues(){
    if(ApplicationController.currentGameType == GameType.Racing){
      if(RacingUIController.isWin){
        // A race prize is paid only for daily races or for the race whose id is one less than the
        // map's lastRaceId. Other wins pay 0 coins and 0 XP.
        if(RacingController.instance.currentRace.racingType == RacingType.DailyRacing || RacingController.instance.currentRace.id == RacingController.instance.currentMap.lastRaceId - 1){
          scoreCoins = RacingController.instance.currentRace.prizeCoin;
          earnedXP = RacingController.instance.currentRace.prizeXP;
        } else {
          scoreCoins = 0;
          earnedXP = 0;
        }

        if(RacingController.instance.currentRace.bonusType != RaceBonusType.None){
          // The bonus pays only the first time it is won. Once the stored state is set, later wins
          // of the same race give 0 bonus coins.
          if(!DataController.instance.getRaceBonusState(RacingController.instance.currentMap.levelType, RacingController.instance.currentRace.id) && RacingUIController.isBonusWin){
            DataController.instance.setRaceBonusState(RacingController.instance.currentMap.levelType, RacingController.instance.currentRace.id, RacingUIController.isBonusWin);
            raceBonusCoins = RacingController.instance.currentRace.bonusCoin;
          } else {
            raceBonusCoins = 0;
          }
        } else {
          raceBonusCoins = 0;
        }
      } else {
        earnedXP = 0;
        scoreCoins = 0;
        raceBonusCoins = 0;
      }

      scorePointsLabel.text = ScriptLocalization.Get("race_prize", false);
    } else if(ApplicationController.currentGameType == GameType.Multiplayer) {
      if(MultiPlayerUIController.isWin){
        // A multiplayer win pays the selected room's bet as score coins.
        scoreCoins = MultiplayerConnection.SelectedRoomType.Bet;
        earnedXP = GameController.getFinalXP();
      } else {
        earnedXP = 0;
        scoreCoins = 0;
      }
      
      raceBonusCoins = 0;
      scorePointsLabel.text = ScriptLocalization.Get("race_prize", false);
    } else {
      scoreCoins = GameController.getFinalScoreCoins();
      scorePointsLabel.text = GameController.getFinalScore().ToString("N0");
      earnedXP = GameController.getFinalXP();
      raceBonusCoins = 0;
    }

    // The multiplier starts at 1. Customized non-racing games and evening or night weather change
    // it.
    float totalMultiplier = 1;
    
    if(GameController.customizedGame && !DataController.instance.customizableModeIsRacing){
      // Worked example: traffic rate 1, traffic speed 1, mobility 0, one-way, police rate 0 and no
      // rain or snow gives 1 × 1.5 × (1.25 − 0.25) × 1 = 1.5. Evening then makes it 1.65, shown as
      // "+65%".
      totalMultiplier = DataController.instance.customizableModeTrafficRate * 1.5f;
      totalMultiplier *= 1.25f - (DataController.instance.customizableModeTrafficSpeed * 0.25f);
      totalMultiplier *= 1 + (DataController.instance.customizableModeTrafficMobility * 0.25f);
      
      if(DataController.instance.selectedLaneType == LaneType.Twoway){
        totalMultiplier *= 1.1f;
      }
      
      // The police rate and weather are added, not multiplied, so they raise the multiplier by a
      // fixed amount.
      totalMultiplier += DataController.instance.customizableModePoliceRate * 1.0f;
      
      if(DataController.instance.customizableModeWeatherMode == "rain"){
        totalMultiplier += 0.1f;
      }

      if(DataController.instance.customizableModeWeatherMode == "snow"){
        totalMultiplier += 0.2f;
      }
    }
    
    // The evening and night bonuses apply to every non-racing, non-multiplayer game, customized or
    // not.
    if(ApplicationController.currentGameType != GameType.Racing && ApplicationController.currentGameType != GameType.Multiplayer){
      if(ApplicationController.currentWeatherType == WeatherType.Evening){
        totalMultiplier *= 1.1f;
      } else if(ApplicationController.currentWeatherType == WeatherType.Night){
        totalMultiplier *= 1.2f;
      }
    }
    
    distancePointsLabel.text = string.Format("{0} KM", GameController.getFinalDistance().ToString("0.0"));
    nearpassPointsLabel.text = GameController.getFinalNearPass().ToString("0");
    highspeedPointsLabel.text = string.Format("{0} {1}", GameController.getFinalHighSpeed(), ScriptLocalization.seconds);
    frontliftPointsLabel.text = string.Format("{0} {1}", GameController.getFinalFrontLift(), ScriptLocalization.seconds);
    wronglanePointsLabel.text = string.Format("{0} {1}", GameController.getFinalWrongLane(), ScriptLocalization.seconds);
    eliminatePointsLabel.text = GameController.getFinalEliminate().ToString();

    // The race bonus label is set once here and is not part of the counter animation in Update.
    if(ApplicationController.currentGameType == GameType.Racing){
      if(raceBonusCoins > 0){
        raceBonusCoinsLabel.text = "+" + raceBonusCoins + "C";
        raceBonusIcon.sprite = tickIcon;
        raceBonusIcon.SetNativeSize();

        StartCoroutine(raceBonusAnimation(true));
      } else {
        raceBonusCoinsLabel.text = "0C";
        raceBonusIcon.sprite = crossIcon;
        raceBonusIcon.SetNativeSize();

        StartCoroutine(raceBonusAnimation(false));
      }
    }
    
    // The XP is credited here, so the level and bar below already include it.
    DataController.instance.addXP(earnedXP);
    
    levelXPLabel.text = "+0C";
    levelLabel.text = DataController.instance.playerLevel.ToString();
    levelBar.fillAmount = DataController.instance.xpPercent;
    
    scoreCoinsLabel.text = "+0C";
    distanceCoinsLabel.text = "+0C";
    nearpassCoinsLabel.text = "+0C";
    highspeedCoinsLabel.text = "+0C";
    frontliftCoinsLabel.text = "+0C";
    wronglaneCoinsLabel.text = "+0C";
    eliminateCoinsLabel.text = "+0C";
    totalCoinsLabel.text = "+0C";
    
    // The multiplier row appears only when the multiplier differs from 1. A value below 1 gives a
    // negative percent with no plus sign.
    if(totalMultiplier != 1){
      gainMultiplierGO.SetActive(true);
      
      float percent = totalMultiplier * 100f - 100f;
      
      gainMultiplierLabel.text = (percent > 0 ? "+" : string.Empty) + percent.ToString("00") + "%";
    }
    
    distanceCoins = GameController.getFinalDistanceCoins();
    nearpassCoins = GameController.getFinalNearPassCoins();
    highspeedCoins = GameController.getFinalHighSpeedCoins();
    frontliftCoins = GameController.getFinalFrontLiftCoins();
    wronglaneCoins = GameController.getFinalWrongLaneCoins();
    eliminateCoins = GameController.getFinalEliminateCoins();
    // The sum is scaled and then truncated to int. For example, (200 + 100 + 0) × 1.5 gives 450.
    totalCoins = (int)((GameController.getFinalTotalCoins() + scoreCoins + raceBonusCoins) * totalMultiplier);
  }

  void customModePurchased(){
    InputController.instance.homeClicked();
  }

  /// <summary>
  /// Falls back to the plain buy text when the store returns a null or empty price.
  /// </summary>
  void updateCustomModePrice(){
    string priceText = DataController.instance.getPriceOf("rfm.customizable_mode");
    
    if(priceText != null && priceText != string.Empty){
      buyPriceLabel.text = ScriptLocalization.buy + " " + priceText;
    } else {
      buyPriceLabel.text = ScriptLocalization.buy;
    }
  }

  /// <summary>
  /// Each subscription here is removed in OnDisable, so repeated enabling does not stack handlers.
  /// </summary>
  void OnEnable(){
    StoreController.customModePurchased += customModePurchased;
    ApplicationController.pricesChanged += updateCustomModePrice;
  }

  void OnDisable(){
    StoreController.customModePurchased -= customModePurchased;
    ApplicationController.pricesChanged -= updateCustomModePrice;
  }
}
