/*
 * Drives the multiplayer reward track for the current map. It reads that map's win count from
 * DataController and fills the track line. It unlocks up to three reward buttons at 10, 25 and 50
 * wins, and dims the buttons whose reward is already collected. Each frame, Update shows the time
 * left until the reset date and calls calculateReset. Once the current time passes the last
 * participation date, that call zeroes all four map counters and clears every collected flag.
 * Collected flags are keyed "levelType_rewardIndex", and CollectReward, SetMultiplayerInformation
 * and calculateReset must all build the keys the same way.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;

public class MultiPlayerController : MonoBehaviour
{
	public Text remainingTimeText;
	public Text winCount;
	public Image rewardLine;
	public Image rewardPoint1, rewardPoint2, rewardPoint3;
	public Button rewardButton1, rewardButton2, rewardButton3;

	/// <summary>
	/// Read three entries per level type: entry levelType*3 + reward belongs to that level's reward
	/// number `reward`.
	/// </summary>
	public List<MultiPlayerReward> multiplayerRewards;

	int currentMapWinCount;

	/// <summary>
	/// Win thresholds for the three reward points; the track fill math and the button unlocking
	/// both use them.
	/// </summary>
	int firstRewardCount = 10;
	int secondRewardCount = 25;
	int thirdRewardCount = 50;

	void Start ()
	{
		GetChild.Text (rewardPoint1.gameObject, "active", "Text").text = firstRewardCount.ToString ();
		GetChild.Text (rewardPoint2.gameObject, "active", "Text").text = secondRewardCount.ToString ();
		GetChild.Text (rewardPoint3.gameObject, "active", "Text").text = thirdRewardCount.ToString ();
	}

	void OnEnable ()
	{
		calculateReset ();
	}

	void Update ()
	{
		updateResetTimeLeft ();
	}

	void updateResetTimeLeft ()
	{
		// Only the date part is used, so the countdown runs to midnight at the start of the reset
		// day.
		DateTime multiplayerResetTime = DataController.instance.multiplayerResetDate.Date;
		TimeSpan remainingTimeSpan = multiplayerResetTime - DateTime.Now;
		// Whole days are folded into hours, so 1 day, 2 h, 3 min and 4 s shows as "26:03:04".
		remainingTimeText.text = string.Format ("{0:00}:{1:00}:{2:00}", remainingTimeSpan.Days * 24 + remainingTimeSpan.Hours, remainingTimeSpan.Minutes, remainingTimeSpan.Seconds);

		// Runs the reset check every frame, so the counters clear as soon as the reset moment
		// passes, even while this screen stays open.
		calculateReset ();
	}

	public void SetMultiplayerInformation ()
	{
		// Everything is reset to the locked, unfilled, full-alpha state first, so a redraw after a
		// reset or a collect never keeps stale highlights.
		rewardLine.fillAmount = 0;
		currentMapWinCount = 0;
		rewardButton1.interactable = false;
		rewardButton2.interactable = false;
		rewardButton3.interactable = false;
		GetChild.Object (rewardPoint1.gameObject, "active").GetComponent<Image> ().enabled = false;
		GetChild.Object (rewardPoint2.gameObject, "active").GetComponent<Image> ().enabled = false;
		GetChild.Object (rewardPoint3.gameObject, "active").GetComponent<Image> ().enabled = false;
		Color tempColor = rewardButton1.gameObject.GetComponent<Image> ().color;
		rewardButton1.gameObject.GetComponent<Image> ().color = new Color (tempColor.r, tempColor.g, tempColor.b, 1f);
		Color tempIconColor = GetChild.Image (rewardButton1.gameObject, "icon").color;
		GetChild.Image (rewardButton1.gameObject, "icon").color = new Color (tempIconColor.r, tempIconColor.g, tempIconColor.b, 1f);
		Color tempColor2 = rewardButton2.gameObject.GetComponent<Image> ().color;
		rewardButton2.gameObject.GetComponent<Image> ().color = new Color (tempColor2.r, tempColor2.g, tempColor2.b, 1f);
		Color tempIconColor2 = GetChild.Image (rewardButton2.gameObject, "icon").color;
		GetChild.Image (rewardButton2.gameObject, "icon").color = new Color (tempIconColor2.r, tempIconColor2.g, tempIconColor2.b, 1f);
		Color tempColor3 = rewardButton3.gameObject.GetComponent<Image> ().color;
		rewardButton3.gameObject.GetComponent<Image> ().color = new Color (tempColor3.r, tempColor3.g, tempColor3.b, 1f);
		Color tempIconColor3 = GetChild.Image (rewardButton3.gameObject, "icon").color;
		GetChild.Image (rewardButton3.gameObject, "icon").color = new Color (tempIconColor3.r, tempIconColor3.g, tempIconColor3.b, 1f);

		// Level types not listed here leave the win count at 0.
		if (ApplicationController.currentLevelType == LevelType.City) {
			currentMapWinCount	= DataController.instance.multiplayerMap1WonCount;
		} else if (ApplicationController.currentLevelType == LevelType.Desert) {
			currentMapWinCount	= DataController.instance.multiplayerMap2WonCount;
		} else if (ApplicationController.currentLevelType == LevelType.Winter) {
			currentMapWinCount	= DataController.instance.multiplayerMap3WonCount;
		} else if (ApplicationController.currentLevelType == LevelType.Village) {
			currentMapWinCount	= DataController.instance.multiplayerMap4WonCount;
		}

		Debug.Log ("currentMapWinCount : " + currentMapWinCount);

		//Track
		float phase1 = (float)currentMapWinCount / (float)firstRewardCount;
		// Each phase is the progress between two thresholds. With 15 wins, phase1 = 1.5 and phase2
		// = 5/15 = 0.333, so the second branch gives a fill of 0.273 + 0.267 × 0.333 ≈ 0.362.
		float phase2 = (float)(currentMapWinCount - firstRewardCount) / (float)(secondRewardCount - firstRewardCount);
		float phase3 = (float)(currentMapWinCount - secondRewardCount) / (float)(thirdRewardCount - secondRewardCount);

		// The offsets 0.273 and 0.698 start each segment at the matching point on the line image.
		// With 30 wins, phase2 = 20/15 > 1, so phase3 = 5/25 = 0.2 gives 0.698 + 0.302 × 0.2 ≈
		// 0.758.
		if (phase1 <= 1) {
			rewardLine.fillAmount = 0f + (0.107f * phase1);
		} else if (phase2 <= 1) {
			rewardLine.fillAmount = 0.273f + (0.267f * phase2);
		} else {
			rewardLine.fillAmount = 0.698f + (0.302f * phase3);
		}

		//Points
		if (currentMapWinCount >= firstRewardCount) {
			GetChild.Object (rewardPoint1.gameObject, "active").GetComponent<Image> ().enabled = true;
			rewardButton1.interactable = true;
			// A reached but already collected reward keeps its button interactable and is only
			// drawn at half alpha.
			if (DataController.instance.isMultiPlayerRewardCollected ((int)ApplicationController.currentLevelType + "_" + 0)) {
				Color tempCollectedColor = rewardButton1.gameObject.GetComponent<Image> ().color;
				rewardButton1.gameObject.GetComponent<Image> ().color = new Color (tempCollectedColor.r, tempCollectedColor.g, tempCollectedColor.b, 0.5f);
				Color tempIconCollectedColor = GetChild.Image (rewardButton1.gameObject, "icon").color;
				GetChild.Image (rewardButton1.gameObject, "icon").color = new Color (tempIconCollectedColor.r, tempIconCollectedColor.g, tempIconCollectedColor.b, 0.5f);
			}
		}

		if (currentMapWinCount >= secondRewardCount) {
			GetChild.Object (rewardPoint2.gameObject, "active").GetComponent<Image> ().enabled = true;
			rewardButton2.interactable = true;
			if (DataController.instance.isMultiPlayerRewardCollected ((int)ApplicationController.currentLevelType + "_" + 1)) {
				Color tempCollectedColor = rewardButton2.gameObject.GetComponent<Image> ().color;
				rewardButton2.gameObject.GetComponent<Image> ().color = new Color (tempCollectedColor.r, tempCollectedColor.g, tempCollectedColor.b, 0.5f);
				Color tempIconCollectedColor = GetChild.Image (rewardButton2.gameObject, "icon").color;
				GetChild.Image (rewardButton2.gameObject, "icon").color = new Color (tempIconCollectedColor.r, tempIconCollectedColor.g, tempIconCollectedColor.b, 0.5f);
			}
		}

		if (currentMapWinCount >= thirdRewardCount) {
			GetChild.Object (rewardPoint3.gameObject, "active").GetComponent<Image> ().enabled = true;
			rewardButton3.interactable = true;
			if (DataController.instance.isMultiPlayerRewardCollected ((int)ApplicationController.currentLevelType + "_" + 2)) {
				Color tempCollectedColor = rewardButton3.gameObject.GetComponent<Image> ().color;
				rewardButton3.gameObject.GetComponent<Image> ().color = new Color (tempCollectedColor.r, tempCollectedColor.g, tempCollectedColor.b, 0.5f);
				Color tempIconCollectedColor = GetChild.Image (rewardButton3.gameObject, "icon").color;
				GetChild.Image (rewardButton3.gameObject, "icon").color = new Color (tempIconCollectedColor.r, tempIconCollectedColor.g, tempIconCollectedColor.b, 0.5f);
			}
		}
	}

	/// <summary>
	/// `reward` is 0, 1 or 2. For level type 2 and reward 1, the list index is 2*3+1 = 7 and the
	/// flag key is "2_1".
	/// </summary>
	public void CollectReward (int reward)
	{
		int rewardIndex = (int)(ApplicationController.currentLevelType) * 3 + reward;

		// The reward is granted only if the flag is unset. The flag is still written and the panel
		// redrawn either way, so a second press changes nothing.
		if (!DataController.instance.isMultiPlayerRewardCollected ((int)ApplicationController.currentLevelType + "_" + reward)) {
			if (multiplayerRewards [rewardIndex].type == MultiPlayerRewardTypes.COIN_PLUS) {
				DataController.instance.addCoins (multiplayerRewards [rewardIndex].count, CoinTransactionType.MULTIPLAYERBET);
			} else if (multiplayerRewards [rewardIndex].type == MultiPlayerRewardTypes.SILVER_CASE) {
				// Case rewards open the mini game screen first, then open the case through its
				// daily login bonus path.
				MiniGameController.instance.display ();
				MiniGameController.instance.openFremiumCaseFromDailyLoginBonus ();
			} else if (multiplayerRewards [rewardIndex].type == MultiPlayerRewardTypes.GOLD_CASE) {
				MiniGameController.instance.display ();
				MiniGameController.instance.openPremiumCaseFromDailyLoginBonus ();
			}
		}
		DataController.instance.SetMultiPlayerRewardCollected ((int)ApplicationController.currentLevelType + "_" + reward, true);
		SetMultiplayerInformation ();
	}

	void calculateReset ()
	{
		// The last participation date is moved to the reset date below, so this block runs once
		// per reset period.
		if (DateTime.Now > DataController.instance.multiplayerLastParticipateDate) {
			DataController.instance.multiplayerMap1WonCount = 0;
			DataController.instance.multiplayerMap2WonCount = 0;
			DataController.instance.multiplayerMap3WonCount = 0;
			DataController.instance.multiplayerMap4WonCount = 0;
			currentMapWinCount = 0;
			// Clears keys "0_0" through "3_2", four level slots times three rewards.
			for (int i = 0; i < 4; i++) {
				for (int j = 0; j < 3; j++) {
					DataController.instance.SetMultiPlayerRewardCollected (i + "_" + j, false);
				}
			}
			DataController.instance.multiplayerLastParticipateDate = DataController.instance.multiplayerResetDate.Date;
			// Redraws the panel so it shows the zeroed progress straight away.
			SetMultiplayerInformation ();
		}
	}
}

/// <summary>
/// One entry in the multiplayer reward list; `count` is used only for coin rewards.
/// </summary>
[Serializable]
public class MultiPlayerReward
{
	public MultiPlayerRewardTypes type;
	public int count;
}
