/*
 * Shows the daily race bonus panel: a six-row ladder of coin and ticket prizes, whether today's
 * bonus can be claimed and a countdown until it can. calculateBonus compares today's date with the
 * next bonus date and last claimed day stored in DataController to choose the next day, and passes
 * that day on to RacingController. updateDays runs that check and then refreshes the rows and
 * buttons. While the menu is in mode select, updateWaitTimeLeft refreshes the countdown once a
 * second and rebuilds the panel when the countdown reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class DailyBonusController : MonoBehaviour
{

    public GameObject container;
    public Image dailyBonusIcon;
    public Text dailyBonusLabel;
    public GameObject raceButton;
    public GameObject waitObj;
    public Text timerLabel; 

    public Sprite toggleActiveSprite;
    public Sprite toggleDeactiveSprite;
    public List<DailyBonus> dailyBonuses;
    [HideInInspector]
    public int nextBonusDayNumber;
    float lastUpdate;
    bool canClaim;


    /// <summary>
    /// Ticket prizes for the six rows. Start fills this array and updateDays reads it by row index,
    /// so dailyBonuses must hold no more than six entries.
    /// </summary>
    public static int[] dailyBonusTickets;


    #region STATIC VARIABLES
    private static DailyBonusController _instance;

    /// <summary>
    /// Found lazily in the scene on first access, and Start then sets it to this component.
    /// </summary>
    public static DailyBonusController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<DailyBonusController>();
            }
            return _instance;
        }
    }

    public static bool isOpen
    {
        get
        {
            return instance.container.activeSelf;
        }
    }
    #endregion


    void Start()
    {
        _instance = this;
        dailyBonusTickets = new int[] { 1, 1, 1, 1, 2, 3};
        updateDays();
    }

    void Update()
    {
        // update wait time left every 1 second
        if (MenuController.menuState == MenuState.MODESELECT)
        {
            if (lastUpdate < Time.time - 1)
            {
                lastUpdate = Time.time;
                updateWaitTimeLeft();
            }
        }
    }



    #region STATIC METHODS

    public static bool canClaimBonus
    {
        get
        {
            // Every read recomputes the state, and that can also reset the stored streak in
            // DataController.
            instance.calculateBonus();
            return instance.canClaim;
        }
    }

    void calculateBonus()
    {
        // Compares calendar dates only. If today equals the stored date, the next day can be
        // claimed. If today is earlier, the player is still waiting. If today is later, a day was
        // missed, so the streak restarts at day 1 with today as the bonus date.
        if (System.DateTime.Now.Date == DataController.instance.nextBonusDate.Date)
        {
            nextBonusDayNumber = DataController.instance.lastClaimedDailyBonusDayNumber + 1;
            canClaim = true;
        }
        else if (System.DateTime.Now.Date < DataController.instance.nextBonusDate.Date)
        {
            canClaim = false;
            nextBonusDayNumber = DataController.instance.lastClaimedDailyBonusDayNumber + 1;
        }
        else if (System.DateTime.Now.Date > DataController.instance.nextBonusDate.Date)
        {
            nextBonusDayNumber = 1;
            DataController.instance.nextBonusDate = System.DateTime.Now.Date;
            DataController.instance.lastClaimedDailyBonusDayNumber = 0;
            canClaim = true;
        }

        // Caps the day once it runs past the race list. For example, with six races and day 6 last
        // claimed, the next day works out to 7 and is stored as 6.
        if(nextBonusDayNumber > RacingController.instance.dailyRaces.Length)
        {
            nextBonusDayNumber = 6;
        }

        RacingController.instance.currentBonusDay = nextBonusDayNumber;
    }

    void updateDays()
    {
        calculateBonus();
        // update bonus for each day
        for (int i = 0; i < dailyBonuses.Count; i++)
        {
            int index = i;
            if (i == dailyBonuses.Count - 1)
            {
                // The last row shows the prize of the race for the next day when that day is
                // beyond 6. Day 8 reads race index 7, and any day up to 6 reads index 5.
                index = Mathf.Max(nextBonusDayNumber - 1, 5);
            }
            dailyBonuses[i].coinLabel.text = RacingController.instance.dailyRaces[index].prizeCoin.ToString();
            dailyBonuses[i].ticketLabel.text = dailyBonusTickets[i].ToString();
            // Highlights the row for the next day minus one, held on the sixth row for any later
            // day.
            dailyBonuses[i].selection.SetActive((Mathf.Min(nextBonusDayNumber - 1, 5)) == i);
            if (dailyBonuses[i].dayLabel != null)
            {
                dailyBonuses[i].dayLabel.text = I2.Loc.ScriptLocalization.Get("days").Replace("{0}", (i + 1).ToString());
            }
        }


        raceButton.SetActive(canClaim);
        waitObj.SetActive(!canClaim);

        dailyBonusIcon.sprite = canClaim ? toggleActiveSprite : toggleDeactiveSprite;

        updateWaitTimeLeft();
    }


    void updateWaitTimeLeft()
    {
        if (!canClaim)
        {
            DateTime bonusDate = DataController.instance.nextBonusDate.Date;
            TimeSpan span = bonusDate - System.DateTime.Now;
            // Counts down to midnight at the start of the bonus date, with days folded into hours,
            // so 1 day 2 h 5 min 9 s shows as 26:05:09. Once the span reaches zero, updateDays
            // runs the check again and the panel becomes claimable.
            timerLabel.text = string.Format("{0:00}:{1:00}:{2:00}", span.Hours + span.Days * 24, span.Minutes, span.Seconds);


            dailyBonusLabel.text = timerLabel.text;
            if (span.TotalSeconds <= 0)
            {
                updateDays();
            }
        }
        else
        {
            dailyBonusLabel.text = I2.Loc.ScriptLocalization.Get("modedailyracetitle");
        }
    }

    // get the bonus entry for a day
    DailyBonus bonusForDay(int daynumber)
    {
        // daynumber is a zero-based row index, and any index past the end of the list maps to the
        // last row.
        if(daynumber < dailyBonuses.Count)
        { 
            return dailyBonuses[daynumber];
        }
        return dailyBonuses[dailyBonuses.Count - 1];
    }
    #endregion



    #region PUBLIC METHODS
    public System.Collections.IEnumerator displayDelayed() { yield return new WaitForEndOfFrame(); container.SetActive(true); }

    public static void display()
    {
        instance.StartCoroutine(instance.displayDelayed());
    }

    public void hide()
    {
        container.SetActive(false);
        // Lets MenuController go on to its next startup action once the panel is closed.
        MenuController.executeNextStartupAction();
    }
    #endregion



    #region ENABLE DISABLE EVENT
    void OnEnable()
    {
        I2.Loc.LocalizationManager.OnLocalizeEvent += OnLocalize;
    }

    void OnDisable()
    {
        I2.Loc.LocalizationManager.OnLocalizeEvent -= OnLocalize;
    }

    void OnLocalize()
    {
        updateDays();
        updateWaitTimeLeft();
    }
    #endregion
}

[Serializable]
public class DailyBonus
{
    public GameObject selection;
    public Text dayLabel;
    public Text coinLabel;
    public Text ticketLabel;

}
