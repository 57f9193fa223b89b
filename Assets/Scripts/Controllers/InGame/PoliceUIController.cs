/*
 * Drives the police-mode HUD and switches itself off in every other game type. Each frame it asks
 * TrafficController for the nearest police distance and the count of police at each of three
 * levels, fades the warning lights by distance, shows the difficulty and the number of eliminated
 * police, and shows or hides one badge per level with its count.
 */
using UnityEngine;
using UnityEngine.UI;

public class PoliceUIController : MonoBehaviour {

  public GameObject policeContainer;
  public CanvasGroup policeLights;
  public Image difficultyFG;
  public Text difficultyLabel;
  public GameObject police1;
  public Text police1Value;
  public GameObject police2;
  public Text police2Value;
  public GameObject police3;
  public Text police3Value;
  public Text eliminatedValueLabel;

  private int level1Count = 0;
  private int level2Count = 0;
  private int level3Count = 0;

  /// <summary>
  /// Looked up on first use if another script asks before Start; Start then sets it directly.
  /// </summary>
  private static PoliceUIController _instance;

  public static PoliceUIController instance { 
    get {
      if (_instance == null)
        _instance = FindObjectOfType<PoliceUIController>();
      return _instance;
    }
  }

  void Start () {
    _instance = this;

    // Disabling the component stops Update, so no police data is read outside police games.
    if (ApplicationController.currentGameType != GameType.Police) {
      this.enabled = false;
      return;
    }

    this.policeContainer.SetActive(true);
  }

  void Update() {
    this.UpdatePoliceCursors();

  }

  private void UpdatePoliceCursors() {
    
    float nearestPoliceDistance = TrafficController.instance.getPoliceDistance(out level1Count,
                                                                                out level2Count,
                                                                                out level3Count);

    // Lights brighten as police get closer: at 20 units the alpha is (80 − 20) / 80 = 0.75, and at
    // 80 or beyond it is 0.
    if (nearestPoliceDistance < 81)
      policeLights.alpha = Mathf.Clamp01((80 - nearestPoliceDistance) / 80);
    else
      policeLights.alpha = 0f;

    this.difficultyFG.fillAmount = TrafficController.instance.policeDifficulty;
    // The difficulty is scaled by ten and floored for the label, so 0.37 shows as "3".
    this.difficultyLabel.text = Mathf.Floor(TrafficController.instance.policeDifficulty * 10).ToString();
    this.eliminatedValueLabel.text = GameController.eliminatedPolice.ToString();

    if (level1Count > 0) {
      // SetActive is called only when the badge's state changes; the count text is refreshed every
      // frame while it shows.
      if (!this.police1.activeSelf)
        this.police1.SetActive(true);

      this.police1Value.text = level1Count.ToString();
    }
    else {
      if (this.police1.activeSelf)
        this.police1.SetActive(false);
    }

    if (level2Count > 0) {
      if (!this.police2.activeSelf)
        this.police2.SetActive(true);

      this.police2Value.text = level2Count.ToString();
    }
    else {
      if (this.police2.activeSelf)
        this.police2.SetActive(false);
    }

    if (level3Count > 0) {
      if (!this.police3.activeSelf)
        this.police3.SetActive(true);

      this.police3Value.text = level3Count.ToString();
    }
    else {
      if (this.police3.activeSelf)
        this.police3.SetActive(false);
    }
  }

}
