/*
 * Runs a 28-day login reward calendar. calculateBonus takes today's date from UnbiasedTime and
 * compares it with the next login bonus date and last claimed day stored in DataController. From
 * that it picks the next day and whether it can be claimed, and after a missed day it drops back
 * to the start of the current week. updateDays lays out the 28 child tiles of container using the
 * fixed reward table in bonusForDay, and buttonClaimNowClicked pays out the reward, moves the
 * stored day and date forward, then closes the panel. While the panel is open, Update refreshes
 * the countdown once a second, and display and hide open and close it before handing control back
 * to MenuController.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class DailyLoginBonusController : MonoBehaviour {

    public GameObject container;
    public GameObject containerBonus;
    public GameObject collectButton;
    public Text waitTimeLeftLabel;
    public Text collectDescription;

    /// <summary>
    /// Indexed by the integer value of DailyRewardType, so the entries must follow the order of
    /// that enum.
    /// </summary>
    public DailyBonusSprites[] bonusRewardSprites;

    public List<DailyLoginBonus> dailyBonuses;
    float lastUpdate;
    int nextBonusDayNumber;
    bool canClaim;

    #region STATIC VARIABLES
    private static DailyLoginBonusController _instance;

    public static DailyLoginBonusController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<DailyLoginBonusController>();
            }
            return _instance;
        }
    }

    public static bool isOpen
    {
        get
        {
            // Open means containerBonus is active. The calendar tiles live under container.
            return instance.containerBonus.activeSelf;
        }
    }
    #endregion

    // Use this for initialization
    void Start()
    {

    }

    void OnEnable()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // update wait time every 1 second
        if (isOpen)
        {
            // Time.time - 1 limits the countdown refresh to once a second.
            if (lastUpdate < Time.time - 1)
            {
                lastUpdate = Time.time;
                UpdateTime();
            }
        }
    }


    #region STATIC METHODS

    public static bool canClaimBonus
    {
        get
        {
            // Each read recomputes the state, so reading it can reset the streak and send a reset
            // analytics event.
            instance.calculateBonus();
            return instance.canClaim;
        }
    }

    #endregion


    #region PUBLIC METHODS
    public void buttonClaimNowClicked()
    {
        // Recomputes from the current date, so the payout depends on today rather than on the
        // state the panel showed when it was built.
        calculateBonus();
        if (canClaim)
        {
            // The analytics label uses the day number minus one, so claiming day 5 logs "Day 4".
            string day = "Day " + (nextBonusDayNumber - 1);
            // The stored day stays in 1..28 here, and the next date becomes tomorrow, so the next
            // check falls into the waiting branch until midnight.
            DataController.instance.lastClaimedDailyLoginBonusDayNumber = nextBonusDayNumber;
            DataController.instance.nextLoginBonusDate = UnbiasedTime.Instance.Now().Date.AddDays(1);
            // bonusForDay is zero-based, so day 1 reads table entry 0.
            DailyLoginBonus bonus = bonusForDay(nextBonusDayNumber -1);

            // Distribute the reward them to the player
            if (bonus.rewardType == DailyRewardType.DT_BIGCOIN || bonus.rewardType == DailyRewardType.DT_MEDIUMCOIN || bonus.rewardType == DailyRewardType.DT_SMALLCOIN)
            {
                DataController.instance.addCoins(bonus.rewardAmount, CoinTransactionType.DAILYBONUS);
            }
            else if (bonus.rewardType == DailyRewardType.DT_BIGGOLD || bonus.rewardType == DailyRewardType.DT_MEDIUMGOLD || bonus.rewardType == DailyRewardType.DT_SMALLGOLD)
            {
                // The gold reward types are paid out as tickets.
                DataController.instance.tickets += bonus.rewardAmount;
            }
            else if (bonus.rewardType == DailyRewardType.DT_SILVERCASE)
            {
                MiniGameController.instance.display();
                MiniGameController.instance.openFremiumCaseFromDailyLoginBonus();
            }
            else if (bonus.rewardType == DailyRewardType.DT_GOLDCASE)
            {
                MiniGameController.instance.display();
                MiniGameController.instance.openPremiumCaseFromDailyLoginBonus();
            }

            GGAnalytics.instance.SendDesignEvent("DailyLoginBonus:Collected:" + day, 1);


            // Runs after the stored day and date are updated, so the calendar rebuilds in its
            // claimed, waiting state before the panel hides.
            updateDays();

            hide();
        }
    }


    void calculateBonus()
    {
        if (UnbiasedTime.Instance.Now().Date == DataController.instance.nextLoginBonusDate.Date)
        {
            // On the due date the day wraps every 28 days: last claimed 5 gives day 6, and last
            // claimed 28 gives day 1.
            nextBonusDayNumber = (DataController.instance.lastClaimedDailyLoginBonusDayNumber % 28) + 1;
            canClaim = true;
        }
        else if (UnbiasedTime.Instance.Now().Date < DataController.instance.nextLoginBonusDate.Date)
        {
            canClaim = false;
            // The waiting branch does not wrap. After day 28 the next day reads 29, so every tile
            // shows as past until the due date arrives and the branch above wraps it to 1.
            nextBonusDayNumber = DataController.instance.lastClaimedDailyLoginBonusDayNumber + 1;
        }
        else if (UnbiasedTime.Instance.Now().Date > DataController.instance.nextLoginBonusDate.Date)
        {
            GGAnalytics.instance.SendDesignEvent("DailyLoginBonus:Reset:" + ((DataController.instance.lastClaimedDailyLoginBonusDayNumber % 28) + 1), 1);
            // After a missed day the streak drops to the first day of the seven-day week holding
            // the day that would have come next. Last claimed 13 (next 14) gives 13 / 7 = 1, then
            // 1 * 7 + 1 = 8. Last claimed 6 gives day 1, and last claimed 28 wraps to 0 and also
            // gives day 1.
            nextBonusDayNumber = (((DataController.instance.lastClaimedDailyLoginBonusDayNumber % 28) / 7) * 7) + 1;
            DataController.instance.nextLoginBonusDate = UnbiasedTime.Instance.Now().Date;
            // Stores today as the due date and the reset day minus one as last claimed, so a later
            // equal-date check gives the same day again, for example 7 % 28 + 1 = 8.
            DataController.instance.lastClaimedDailyLoginBonusDayNumber = nextBonusDayNumber - 1;
            canClaim = true;
        }
    }

    // Function to update the bonus days
    void updateDays()
    {
        calculateBonus();

        // update bonus for each day
        int dayNumber = 0;
        // Always lays out 28 tiles, so container needs at least 28 children in calendar order,
        // each with the named children used below.
        for (int i = 0; i < 28; i++)
        {
            dayNumber = i + 1;
            // Get the reward assigned to each daily bonus
            DailyLoginBonus dailyLoginBonus = bonusForDay(i);
            GameObject dayObj = container.transform.GetChild(i).gameObject;
            string bonusDayText = string.Empty;

            // Set the day number and the reward to display on the reward panel
            GetChild.Text(dayObj, "day").text = (i + 1).ToString();
            // For example, an amount of 4000 is shown as "X4000".
            GetChild.Text(dayObj, "reward").text = "X" + dailyLoginBonus.rewardAmount;

            // Update the reward icon sprite and it's scale to scale down the larger coin icon, before displaying it
            Image rewardIconImage = GetChild.Image(dayObj, "rewardIcon");
            int rewardType = (int)dailyLoginBonus.rewardType;
            rewardIconImage.sprite = bonusRewardSprites[rewardType].icon;
            // SetNativeSize returns the icon to its sprite size, then the uniform scale from the
            // table shrinks the larger icons.
            rewardIconImage.SetNativeSize();
            rewardIconImage.rectTransform.localScale = new Vector3(bonusRewardSprites[rewardType].scale, bonusRewardSprites[rewardType].scale, bonusRewardSprites[rewardType].scale);


            // Current day matches the next bonus day
            if (dayNumber == nextBonusDayNumber && canClaim)
            {
                GetChild.Object(dayObj, "next_day").SetActive(false);
                GetChild.Object(dayObj, "current_day").SetActive(true);
                GetChild.Object(dayObj, "past_day").SetActive(false);
                GetChild.Object(dayObj, "completedIcon").SetActive(false);
                GetChild.Object(dayObj, "day").SetActive(true);
                GetChild.Object(dayObj, "reward").SetActive(true);
                GetChild.Object(dayObj, "rewardIcon").SetActive(true);
            }
            // Already claimed daily bonus if the current day is lower than the next bonus day
            else if (dayNumber < nextBonusDayNumber)
            {
                GetChild.Object(dayObj, "next_day").SetActive(false);
                GetChild.Object(dayObj, "current_day").SetActive(false);
                GetChild.Object(dayObj, "past_day").SetActive(true);
                GetChild.Object(dayObj, "completedIcon").SetActive(true);
                GetChild.Object(dayObj, "day").SetActive(false);
                GetChild.Object(dayObj, "reward").SetActive(false);
                GetChild.Object(dayObj, "rewardIcon").SetActive(false);
            }
            // Day is still to come
            else
            {
                GetChild.Object(dayObj, "next_day").SetActive(true);
                GetChild.Object(dayObj, "current_day").SetActive(false);
                GetChild.Object(dayObj, "past_day").SetActive(false);
                GetChild.Object(dayObj, "completedIcon").SetActive(false);
                GetChild.Object(dayObj, "day").SetActive(true);
                GetChild.Object(dayObj, "reward").SetActive(true);
                GetChild.Object(dayObj, "rewardIcon").SetActive(true);
            }

        }

        // Show/hide the collect button and the reward description, when bonus is available to claim and when the player has to wait to claim the gift, respectively
        if (canClaim)
        {
            collectDescription.gameObject.SetActive(true);
            waitTimeLeftLabel.gameObject.SetActive(false);
            collectButton.SetActive(true);
        }
        else
        {
            collectDescription.gameObject.SetActive(false);
            waitTimeLeftLabel.gameObject.SetActive(true);
            collectButton.SetActive(false);
        }
    }


    void UpdateTime()
    {
        // Goes through canClaimBonus, which recomputes the state. Once the due date arrives, the
        // whole calendar is rebuilt instead of the countdown being updated.
        if (canClaimBonus)
        {
            updateDays();
        }
        else
        {
            DateTime bonusDate = DataController.instance.nextLoginBonusDate.Date;
            TimeSpan span = bonusDate - UnbiasedTime.Instance.Now();
            // Counts down to midnight at the start of the due date, with days folded into hours,
            // so 3 h 4 min 5 s shows as 03:04:05.
            waitTimeLeftLabel.text = string.Format("{0:00}:{1:00}:{2:00}", span.Hours + span.Days * 24, span.Minutes, span.Seconds);
        }
    }

    // generate bonus for a day
    DailyLoginBonus bonusForDay(int daynumber)
    {
        // Builds a new entry on each call. Each of the four weeks pays coins of 1000, 2000 and
        // 4000, then gold, then 8000 coins, then gold again. Days 7, 14 and 21 end in a silver
        // case, and day 28 ends in a gold case. An index outside 0..27 returns an entry with
        // rewardType at its default value and rewardAmount 0.
        DailyLoginBonus newDailyLoginBonus = new DailyLoginBonus();
        // assigned daily login rewards based on each days of the month
        switch (daynumber)
        {

            case 0:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_SMALLCOIN;
                newDailyLoginBonus.rewardAmount = 1000;
                break;
            case 1:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_SMALLCOIN;
                newDailyLoginBonus.rewardAmount = 2000;
                break;
            case 2:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_MEDIUMCOIN;
                newDailyLoginBonus.rewardAmount = 4000;
                break;
            case 3:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_SMALLGOLD;
                newDailyLoginBonus.rewardAmount = 2;
                break;
            case 4:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_BIGCOIN;
                newDailyLoginBonus.rewardAmount = 8000;
                break;
            case 5:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_SMALLGOLD;
                newDailyLoginBonus.rewardAmount = 3;
                break;
            case 6:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_SILVERCASE;
                newDailyLoginBonus.rewardAmount = 1;
                break;
            case 7:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_SMALLCOIN;
                newDailyLoginBonus.rewardAmount = 1000;
                break;
            case 8:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_SMALLCOIN;
                newDailyLoginBonus.rewardAmount = 2000;
                break;
            case 9:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_MEDIUMCOIN;
                newDailyLoginBonus.rewardAmount = 4000;
                break;
            case 10:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_SMALLGOLD;
                newDailyLoginBonus.rewardAmount = 2;
                break;
            case 11:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_BIGCOIN;
                newDailyLoginBonus.rewardAmount = 8000;
                break;
            case 12:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_MEDIUMGOLD;
                newDailyLoginBonus.rewardAmount = 3;
                break;
            case 13:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_SILVERCASE;
                newDailyLoginBonus.rewardAmount = 1;
                break;
            case 14:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_SMALLCOIN;
                newDailyLoginBonus.rewardAmount = 1000;
                break;
            case 15:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_SMALLCOIN;
                newDailyLoginBonus.rewardAmount = 2000;
                break;
            case 16:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_MEDIUMCOIN;
                newDailyLoginBonus.rewardAmount = 4000;
                break;
            case 17:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_MEDIUMGOLD;
                newDailyLoginBonus.rewardAmount = 2;
                break;
            case 18:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_BIGCOIN;
                newDailyLoginBonus.rewardAmount = 8000;
                break;
            case 19:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_MEDIUMGOLD;
                newDailyLoginBonus.rewardAmount =3;
                break;
            case 20:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_SILVERCASE;
                newDailyLoginBonus.rewardAmount = 1;
                break;
            case 21:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_SMALLCOIN;
                newDailyLoginBonus.rewardAmount = 1000;
                break;
            case 22:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_SMALLCOIN;
                newDailyLoginBonus.rewardAmount = 2000;
                break;
            case 23:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_MEDIUMCOIN;
                newDailyLoginBonus.rewardAmount = 4000;
                break;
            case 24:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_BIGGOLD;
                newDailyLoginBonus.rewardAmount = 2;
                break;
            case 25:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_BIGCOIN;
                newDailyLoginBonus.rewardAmount = 8000;
                break;
            case 26:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_BIGGOLD;
                newDailyLoginBonus.rewardAmount = 3;
                break;
            case 27:
                newDailyLoginBonus.rewardType = DailyRewardType.DT_GOLDCASE;
                newDailyLoginBonus.rewardAmount = 1;
                break;
         
        }

        return newDailyLoginBonus;
    }

    /// <summary>
    /// Waits for the end of the frame, then opens the panel, builds the calendar and countdown, and
    /// enables the Image on this object, which hide disables again.
    /// </summary>
    public System.Collections.IEnumerator displayDelayed()
    {
        yield return new WaitForEndOfFrame();
        containerBonus.SetActive(true);
        updateDays();
        UpdateTime();
        gameObject.GetComponent<Image>().enabled = true;
    }

    public static void display()
    {
        instance.StartCoroutine(instance.displayDelayed());
    }

    public void buttonCloseClicked()
    {
        // Play a click UI sound
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        hide();
    }

    public void hide()
    {
		gameObject.GetComponent<Image>().enabled = false;
        containerBonus.SetActive(false);
        collectButton.SetActive(false);
        // Lets MenuController go on to its next startup action once the panel is closed.
        MenuController.executeNextStartupAction();
    }
    #endregion


}

/// <summary>
/// bonusForDay fills only rewardType and rewardAmount.
/// </summary>
[Serializable]
public class DailyLoginBonus
{
    public Text dayLabel;       // Day display label

    public int rewardAmount;    // Reward amount the player should receive for the day

    public Text giftLabel;      // Reward display title label

    public DailyRewardType rewardType;  // Reward type to assign based on the day id and reward amount

}

/// <summary>
/// One icon and display scale for each reward type. updateDays applies the scale to all three axes
/// after SetNativeSize.
/// </summary>
[Serializable]
public class DailyBonusSprites
{
    public Sprite icon;

    public float scale;
}
