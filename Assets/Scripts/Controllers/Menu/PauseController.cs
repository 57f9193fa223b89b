/*
 * Shows and hides the pause panel. display fills the score, distance and per-trick labels from
 * GameController's final values, hides the wrong-lane row on one-way roads, shows the panel and a
 * banner; hide reverses both. The static isOpen flag follows the panel and is also cleared when
 * the object is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using CyraRex;
using I2.Loc;

public class PauseController : MonoBehaviour {
  public GameObject container;
  public static bool isOpen = false;
	
  public GameObject wrongLaneRowGO;
  public Text scorePointsLabel;
  public Text distancePointsLabel;
	public Text nearpassPointsLabel;
	public Text highspeedPointsLabel;
	public Text frontliftPointsLabel;
	public Text wronglanePointsLabel;

	/// <summary>
	/// Set in Awake, with a scene lookup as the fallback if it is read before then.
	/// </summary>
	private static PauseController _instance;
	public static PauseController instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = FindObjectOfType<PauseController>();
			}
			return _instance;
		}
	}
	
	void Awake()
	{
		_instance = this;
	}

  /// <summary>
  /// Disabling the object while the panel is open would otherwise leave isOpen true.
  /// </summary>
  void OnDisable() {
    isOpen = false;
  }

  public void display() {
    isOpen = true;
    if (ApplicationController.currentLaneType == LaneType.Oneway) {
      this.wrongLaneRowGO.SetActive(false);
    }
    else {
      this.wrongLaneRowGO.SetActive(true);
    }

    this.scorePointsLabel.text = GameController.getFinalScore().ToString("N0");
    // Distance has one decimal: 12.345 shows as "12.3 KM".
    this.distancePointsLabel.text = GameController.getFinalDistance().ToString("0.0") + " KM";

    this.nearpassPointsLabel.text = GameController.getFinalNearPass().ToString("0");
    this.highspeedPointsLabel.text = GameController.getFinalHighSpeed() + " " + ScriptLocalization.seconds;
    this.frontliftPointsLabel.text = GameController.getFinalFrontLift() + " " + ScriptLocalization.seconds;
    this.wronglanePointsLabel.text = GameController.getFinalWrongLane() + " " + ScriptLocalization.seconds;

    this.container.SetActive(true);
		// The controller's own object is activated too, since an OnDisable may have come from it
		// being switched off.
		this.gameObject.SetActive(true);
    ApplicationController.displayBanner();
  }

  public void hide() {
    isOpen = false;
    this.container.SetActive(false);
    ApplicationController.hideBanner();
  }

}
