/*
 * Keeps the game's saved player state in ObscuredPrefs and serves it through one scene
 * MonoBehaviour reached via the static instance property. That state covers coins, XP level, VIP
 * points, settings, tutorial flags, car ownership and upgrades, offers and multiplayer progress.
 * Most properties read and write prefs on every access. A few frequently used values keep an
 * in-memory cache that is filled on first get; a sentinel (-1, null, NONE or a first-read flag)
 * marks it as not yet loaded. Setters that matter to the UI save first and then raise static
 * events, so listeners subscribe without holding the instance. Coin changes go only through
 * addCoins and removeCoins, which also append to a capped JSON transaction log and send an
 * analytics resource event.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Common;
using Newtonsoft.Json;
using CyraRex;

public class DataController : MonoBehaviour
{
    /// <summary>
    /// VIP thresholds in ascending order: a point total at or above entry i gives VIP level i+1.
    /// playerVipLevel, getVipProgress and getMaxVipPointForVipLevel index entries 0 to 4 directly,
    /// so the array needs at least five ascending values. Because the field is public, the
    /// Inspector can override these values on the component.
    /// </summary>
    public int[] vipLevelPoints = new int[]{10, 50, 100, 250, 500};
    /// <summary>
    /// Set in Awake; the instance getter falls back to a scene search while it is still null.
    /// </summary>
    private static DataController _instance;
    /// <summary>
    /// Cached balance where -1 means not yet read. Any negative cached value makes the coins getter
    /// reload from prefs.
    /// </summary>
    private ObscuredInt _coins = -1;
    private ObscuredInt _tickets = -1;
    /// <summary>
    /// Player level as a float: the integer part is the level and the fraction is progress toward
    /// the next one, e.g. 3.05 is level 3 with 5% of its XP earned.
    /// </summary>
    private ObscuredFloat _level = -1;
    private ObscuredInt _vipPoint = -1;
    /// <summary>
    /// Static caches behind the static launchCount and playCount properties; -1 forces a prefs
    /// read, and clearAll sets them back to -1.
    /// </summary>
    private static int _launchCount = -1;
    private static int _playCount = -1;
    private ObscuredInt _installTimeStamp = -1;
    /// <summary>
    /// Unix seconds of the last interstitial; -1 means unread, while the prefs default is 0.
    /// </summary>
    private ObscuredInt _lastInterstitialDisplayTime = -1;
    private string _pushToken;
    private ObscuredInt _pushID1 = -1;
    private ObscuredInt _pushID2 = -1;
    private ObscuredInt _pushID3 = -1;
    private ObscuredInt _pushID4 = -1;
    private ObscuredInt _pushID5 = -1;
    private int _qualityLevel = -1;
    /// <summary>
    /// NONE serves as the not-loaded marker for the cameraMode getter.
    /// </summary>
    private CameraMode _cameraMode = CameraMode.NONE;
    private bool _trafficDirRight = true;
    /// <summary>
    /// A bool has no spare value to use as a sentinel, so this flag records whether trafficDirRight
    /// has been loaded from prefs yet. _speedUnitFirstRead plays the same role for speedUnitKMH.
    /// </summary>
    private bool _trafficDirFirstRead;
    private bool _speedUnitKMH = true;
    private bool _speedUnitFirstRead;
    /// <summary>
    /// The volume and sensitivity caches use exactly -1 as the not-loaded marker, so a stored value
    /// of -1 would be reread from prefs on every get.
    /// </summary>
    private float _sfxVolume = -1;
    private float _sensitivity = -1;
    private float _musicVolume = -1;

    /// <summary>
    /// Static events, so listeners can subscribe without holding the instance; each is raised only
    /// after the new value has been written to prefs.
    /// </summary>
    public static event coinChangedDelegate coinsChanged;
    public static event ticketsChangedDelegate ticketsChanged;
    public static event levelChangedDelegate levelChanged;
    public static event vipLevelChangedDelegate vipLevelChanged;
    public static event sfxVolumeChangedDelegate sfxVolumeChanged;
    public static event musicVolumeChangedDelegate musicVolumeChanged;
    public static event sensitivityChangedDelegate sensitivityChanged;
    public static event controlChangedDelegate controlChanged;
    public static event accelerationChangedDelegate accelerationChanged;
    public static event cameraChangedDelegate cameraChanged;
    public static event speedUnitChangedDelegate speedUnitChanged;
    public static event playerNameChangedDelegate playerNameChanged;
    public static event playerAvatarChangedDelegate playerAvatarChanged;
    public static event qualityChangedDelegate qualityChanged;
    public static event carChangedHandler carChanged;

    public delegate void coinChangedDelegate();

    public delegate void ticketsChangedDelegate();

    public delegate void accelerationChangedDelegate();

    public delegate void cameraChangedDelegate();

    public delegate void controlChangedDelegate();

    public delegate void levelChangedDelegate();

    public delegate void musicVolumeChangedDelegate(float newVolume);

    public delegate void playerAvatarChangedDelegate();

    public delegate void playerNameChangedDelegate();

    public delegate void qualityChangedDelegate(int newQuality);

    public delegate void sensitivityChangedDelegate(float newSensitivity);

    public delegate void sfxVolumeChangedDelegate(float newVolume);

    public delegate void speedUnitChangedDelegate(bool newUnit);
    
    public delegate void vipLevelChangedDelegate();
    public delegate void carChangedHandler(string carModel);

    /// <summary>
    /// Returns the instance set in Awake. If read earlier, it searches the scene with
    /// FindObjectOfType and caches the result, which stays null when no DataController exists.
    /// </summary>
    public static DataController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<DataController>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Assigns the singleton unconditionally, so a DataController that wakes later replaces an
    /// earlier one as instance.
    /// </summary>
    private void Awake()
    {
        _instance = this;
        int _installTimeStamp = installTimeStamp; //ilk açılışta timestamp nesnesini oluşturmak için dokunuyorum. Bu nesne daha sonra referansalanabilmeli.
        GetMultiplayerStartDay();
    }

    /// <summary>
    /// Read-only balance, lazily loaded from the "coins" key, defaulting to 28000 when the key is
    /// absent. With no setter, every change passes through addCoins or removeCoins, keeping the
    /// transaction log and analytics in step with the balance.
    /// </summary>
    public int coins
    {
        get
        {
            if ((int) _coins < 0)
            {
                _coins = ObscuredPrefs.GetInt("coins", 28000);
            }
            return _coins;
        }
    }

    /// <summary>
    /// Ticket count, lazily loaded with a default of 1. The setter saves and raises ticketsChanged
    /// on every assignment, even when the value is unchanged.
    /// </summary>
    public int tickets
    {
        get
        {
            if ((int) _tickets < 0)
            {
                _tickets = ObscuredPrefs.GetInt("ticketCount", 1);
            }
            return _tickets;
        }
        set
        {
            _tickets = value;
            ObscuredPrefs.SetInt("ticketCount", _tickets);
            if (ticketsChanged != null) ticketsChanged();
        }
    }

    public float level
    {
        get
        {
            if ((float) _level < 0)
            {
                _level = ObscuredPrefs.GetFloat("playerLevel", 1);
            }
            return _level;
        }
        // Compares whole levels before and after, so levelChanged fires only when the integer part
        // rises (2.9 to 3.05 fires, 3.05 to 3.4 does not) and never on a decrease.
        set
        {
            float oldLevel = playerLevel;
            _level = value;
            ObscuredPrefs.SetFloat("playerLevel", _level);
            if (playerLevel > oldLevel)
            {
                if (levelChanged != null) levelChanged();
            }
        }
    }

    /// <summary>
    /// Turns an XP amount into level progress, walking level by level because each level has its
    /// own cap from getMaxXpForLevel. Trace from level 2.5 with 300 XP: the cap is 500 and 250 is
    /// earned, so 250 finishes level 2 (level 3.0, 50 XP left). Level 3's cap is 1000, so the rest
    /// adds 0.05, and 3.05 is saved through the level setter, firing levelChanged.
    /// </summary>
    public void addXP(int xp)
    {
        float currentLevel = level;
        //calculate xp for current level
        int xpForCurrentLevel = getXpForLevel(currentLevel);
        //calculate max xp for current level
        int maxXpForCurrentLevel = getMaxXpForLevel(currentLevel);
        // When the fraction is so close to 1 that the integer XP equals the cap, the remaining gap
        // would be zero. Rounding snaps to the next whole level so the loop works with that
        // level's fresh cap.
        if (maxXpForCurrentLevel == xpForCurrentLevel)
        {
            currentLevel = Mathf.Round(currentLevel);
            xpForCurrentLevel = getXpForLevel(currentLevel);
            maxXpForCurrentLevel = getMaxXpForLevel(currentLevel);
        }
        // Loops while the XP exceeds what is left on the current level; each pass completes that
        // level and carries the remainder over. XP exactly equal to the gap exits here, and the
        // step below adds it, landing on the next integer.
        while (xp > (maxXpForCurrentLevel - xpForCurrentLevel))
        {
            //add percentage for this level to current xp
            currentLevel = currentLevel + ((float) (maxXpForCurrentLevel - xpForCurrentLevel))/maxXpForCurrentLevel;
            //reduce xp levelup needed do this level
            xp = xp - (maxXpForCurrentLevel - xpForCurrentLevel);
            //calculate xp for next level
            xpForCurrentLevel = getXpForLevel(currentLevel);
            //calculate max xp for next level
            maxXpForCurrentLevel = getMaxXpForLevel(currentLevel);

            // Same snap as before the loop, since adding a float fraction can leave the level just
            // under a whole number.
            if (maxXpForCurrentLevel == xpForCurrentLevel)
            {
                currentLevel = Mathf.Round(currentLevel);
                xpForCurrentLevel = getXpForLevel(currentLevel);
                maxXpForCurrentLevel = getMaxXpForLevel(currentLevel);
            }
        }
        // Leftover XP becomes a fraction of the current level's cap; zero or negative XP leaves
        // the level unchanged.
        if (xp > 0)
            currentLevel = currentLevel + ((float) xp)/maxXpForCurrentLevel;

        level = currentLevel;
    }

    /// <summary>
    /// Fractional progress within the current level, from 0 up to below 1; a level of 3.05 gives
    /// about 0.05, subject to float rounding.
    /// </summary>
    public float xpPercent
    {
        get { return level - playerLevel; }
    }

    public int playerLevel
    {
        get { return Mathf.FloorToInt(level); }
    }

    /// <summary>
    /// XP earned inside the current level, not a lifetime total; at level 2.5 this is 250.
    /// </summary>
    public int playerXP
    {
        get { return getXpForLevel(level); }
    }

    /// <summary>
    /// VIP points, using the same -1 lazy-load pattern. The setter saves but raises no event, so
    /// addVipPoint is the path that notifies listeners.
    /// </summary>
    public int vipPoint
    {
        get
        {
            if ((int) _vipPoint < 0)
            {
                _vipPoint = ObscuredPrefs.GetInt("playerVipPoint", 0);
            }
            return _vipPoint;
        }
        set
        {
            float oldLevel = playerVipLevel;
            _vipPoint = value;
            ObscuredPrefs.SetInt("playerVipPoint", _vipPoint);
        }
    }

    /// <summary>
    /// Captures the VIP level before adding, so vipLevelChanged fires only when the total crosses a
    /// threshold. For example, going from 45 to 55 points moves from level 1 to 2 and fires; 55 to
    /// 60 does not.
    /// </summary>
    public void addVipPoint(int vp)
    {
        float oldVipLevel = playerVipLevel;
        vipPoint = vipPoint + vp;

        if (playerVipLevel > oldVipLevel && vipLevelChanged != null) {
            vipLevelChanged();
        }
    }
    /// <summary>
    /// Checks thresholds from highest to lowest and returns the first one met. With the default
    /// array, 60 points gives 2, 500 or more gives 5, and anything under 10 gives 0.
    /// </summary>
    public int playerVipLevel
    {
        get {
            if (vipPoint >= vipLevelPoints[4])
                return 5;
            
            if (vipPoint >= vipLevelPoints[3])
                return 4;
            
            if (vipPoint >= vipLevelPoints[2])
                return 3;
            
            if (vipPoint >= vipLevelPoints[1])
                return 2;
            
            if (vipPoint >= vipLevelPoints[0])
                return 1;

            return 0;

        }
    }

    public string playerName
    {
        get { return ObscuredPrefs.GetString("name", string.Empty); }
        set
        {
            ObscuredPrefs.SetString("name", value);
            if (playerNameChanged != null) playerNameChanged();
        }
    }

    public string playerAvatar {
        get { return ObscuredPrefs.GetString("playerAvatar", "player"); }
        set {
            ObscuredPrefs.SetString("playerAvatar", value);
            if (playerAvatarChanged != null) playerAvatarChanged();
        }
    }

    public string playerCountry
    {
        get { return ObscuredPrefs.GetString("playerCountry", string.Empty); }
        set { ObscuredPrefs.SetString("playerCountry", value); }
    }


    /// <summary>
    /// user_id and pass are among the values clearAll restores after wiping prefs.
    /// </summary>
    public int user_id
    {
        get { return ObscuredPrefs.GetInt("user_id", 0); }
        set { ObscuredPrefs.SetInt("user_id", value); }
    }

    /// <summary>
    /// Adds to the balance, saves it and notifies listeners. It then logs a positive transaction
    /// and reports an analytics source event carrying the amount plus the transaction type's name
    /// and numeric value. The new balance is returned.
    /// </summary>
    public int addCoins(int coin, CoinTransactionType coinType)
    {
        _coins = coins + coin;
        ObscuredPrefs.SetInt("coins", _coins);
        if (coinsChanged != null) coinsChanged();
        storeCoinTransaction(coin, coinType);
        GGAnalytics.instance.SendResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coin", coin, coinType.ToString(), ((int)coinType).ToString());
        return _coins;
    }

    /// <summary>
    /// Mirror of addCoins: subtracts, saves, notifies, and logs the amount negated in the
    /// transaction history. The analytics sink event receives the amount as passed, and the new
    /// balance is returned.
    /// </summary>
    public int removeCoins(int coin, CoinTransactionType coinType)
    {
        _coins = coins - coin;
        ObscuredPrefs.SetInt("coins", _coins);
        if (coinsChanged != null) coinsChanged();
        storeCoinTransaction(-coin, coinType);
        GGAnalytics.instance.SendResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coin", coin, coinType.ToString(), ((int)coinType).ToString());
        return _coins;

    }


    /// <summary>
    /// XP earned within a level is the level's cap times its fractional part, truncated to int;
    /// level 2.5 gives 500 × 0.5 = 250.
    /// </summary>
    public int getXpForLevel(float lvl)
    {
        return (int)((float)getMaxXpForLevel(lvl) * (lvl - Mathf.Floor(lvl)));
    }

    /// <summary>
    /// The cap depends only on the whole level: (10·floor(lvl))² + 100. Level 0 needs 100, level 1
    /// needs 200, level 2 needs 500 and level 3 needs 1000.
    /// </summary>
    public int getMaxXpForLevel(float lvl)
    {
        float currentLevel = Mathf.Floor(lvl)*10;
        return (int) (currentLevel*currentLevel) + 100;
    }


    /// <summary>
    /// Maps VIP points to one 0..1 progress value split into five equal bands, one per threshold,
    /// each filled linearly within its range. With the default thresholds, 30 points fills band one
    /// (10 of 10) and half of band two (20 of 40), giving 1.5 / 5 = 0.3. Totals of 500 or more give
    /// 1.
    /// </summary>
    public float getVipProgress()
    {
        int viplvl =playerVipLevel;
        float vp =  vipPoint;
        float temp = 0;
        float total = 0;
        
        float max = vipLevelPoints[0];//10
        // The first band uses >= 0, so zero points still passes through it (adding 0); a negative
        // total skips every band and yields 0.
        if(vp >= 0)
        {
            temp = Mathf.Min(vp, max)/max;
            total += temp;
            vp = vp - max;
        }
        

        // Each later band's width is the gap between consecutive thresholds. vp holds the points
        // left after the earlier bands, so a band is skipped once that remainder reaches zero.
        max = vipLevelPoints[1] - vipLevelPoints[0]; //50-10
        if(vp > 0)
        {
            temp = Mathf.Min(vp, max)/max;
            total += temp;
            vp = vp - max;
        }

        max = vipLevelPoints[2] - vipLevelPoints[1];
        if(vp > 0)
        {
            temp = Mathf.Min(vp, max)/max;
            total += temp;
            vp = vp - max;
        }

        max = vipLevelPoints[3] - vipLevelPoints[2];
        if(vp > 0)
        {
            temp = Mathf.Min(vp, max)/max;
            total += temp;
            vp = vp - max;
        }

        max = vipLevelPoints[4] - vipLevelPoints[3];
        if(vp > 0)
        {
            temp = Mathf.Min(vp, max)/max;
            total += temp;
            vp = vp - max;
        }

        // Points beyond the top threshold pin the total at a full 5; at exactly 500 the bands
        // already sum to 5.
        if (vp > 0)
        {
            total = 5;
        }

        return total/5;
    }

    /// <summary>
    /// Returns the point threshold that ends the given VIP level. Floor 0 gives the first
    /// threshold, 1 the second, and so on, with 4 and above all returning the top one; e.g. 2.7
    /// gives 100 with the default thresholds. A negative input matches no branch and returns 1.
    /// </summary>
    public int getMaxVipPointForVipLevel(float viplvl)
    {
        if(Mathf.Floor(viplvl) == 0)
        {
            return vipLevelPoints[0];
        }
        else if(Mathf.Floor(viplvl) == 1)
        {
            return vipLevelPoints[1];
        }
        else if(Mathf.Floor(viplvl) == 2)
        {
            return vipLevelPoints[2];
        }
        else if(Mathf.Floor(viplvl) == 3)
        {
            return vipLevelPoints[3];
        }
        else if(Mathf.Floor(viplvl) >= 4)
        {
            return vipLevelPoints[4];
        }
        return 1;
    }

    public LevelType selectedLevel {
        // Enum values are stored by name and parsed case-insensitively; Enum.Parse throws if the
        // stored string is not a member name. The same pattern is used for lane, game type, race
        // mode and weather.
        get { return (LevelType) Enum.Parse(typeof (LevelType), ObscuredPrefs.GetString("lastSelectedLevel", LevelType.Village.ToString()), true);}
        set { ObscuredPrefs.SetString("lastSelectedLevel", value.ToString());}
    }

    public LaneType selectedLaneType {
        get {return (LaneType) Enum.Parse(typeof (LaneType), ObscuredPrefs.GetString("lastSelectedLaneType", LaneType.Oneway.ToString()), true);}
        set {ObscuredPrefs.SetString("lastSelectedLaneType", value.ToString());}
    }

    public GameType selectedGameType {
        get {return (GameType) Enum.Parse(typeof(GameType), ObscuredPrefs.GetString("lastSelectedGameMode", GameType.Racing.ToString()), true);}
        set {ObscuredPrefs.SetString("lastSelectedGameMode", value.ToString());}
    }

    public int codes {
        get { return ObscuredPrefs.GetInt("codeCount", 0); }
        set { ObscuredPrefs.SetInt("codeCount", value); }
    }

    /// <summary>
    /// Saves the win count and queues the achievement for each threshold the new value meets (3,
    /// 10, 30); assigning 12 queues the first two. Queued achievements are then unlocked, and the
    /// total-wins event is incremented by one on every assignment, whatever the value.
    /// </summary>
    public int wins {
        get { return ObscuredPrefs.GetInt("wins", 0); }
        set {
            ObscuredPrefs.SetInt("wins", value);
            if(value >= 3) {
                Achievements.prepareAchievementForUnlock("ACHIEVEMENT_ID_EASY_DRIVER");
            }
            if(value >= 10) {
                Achievements.prepareAchievementForUnlock("ACHIEVEMENT_ID_TAXI_DRIVER");
            }
            if(value >= 30) {
                Achievements.prepareAchievementForUnlock("ACHIEVEMENT_ID_QUALIFIED_DRIVER");
            }

            Achievements.unlockPendingAchievements();
            PGS.IncrementEvent("EVENT_ID_TOTAL_RACE_WINS", 1);
        }
    }

    public string pass {
        get { return ObscuredPrefs.GetString("pass", string.Empty); }
        set { ObscuredPrefs.SetString("pass", value); }
    }

    /// <summary>
    /// Read-only pass-through to Analytics.AdvertisingID; nothing is stored.
    /// </summary>
    public string advertising_id { get { return Analytics.AdvertisingID;} }

    public bool contactsSynced {
        get { return ObscuredPrefs.GetBool("contactsSynced", false);}
        set { ObscuredPrefs.SetBool("contactsSynced", value);}
    }

    /// <summary>
    /// Any VIP level above 0 makes the player ad-free regardless of the stored flag, so the setter
    /// only has an effect for players at VIP level 0.
    /// </summary>
    public bool adFree {
        get
        {
            if (playerVipLevel > 0)
                return true;
            
            return ObscuredPrefs.GetBool("adFree", false);
        }
        set { ObscuredPrefs.SetBool("adFree", value);}
    }

    public string referrer {
        get
        {
            string storedReferrer = ObscuredPrefs.GetString("referrer", string.Empty);
            if (storedReferrer.Equals(string.Empty))
            {
                if (!storedReferrer.Equals(string.Empty))
                    ObscuredPrefs.SetString("referrer", storedReferrer);
            }

            return storedReferrer;
        }
        set { ObscuredPrefs.SetString("referrer", value);}
    }

    /// <summary>
    /// Generated on first read: an MD5 of a fixed prefix plus a random number from 100 to 999999 is
    /// saved and returned on every later read. clearAll deletes this key without restoring it, so a
    /// reset produces a new identifier.
    /// </summary>
    public static string deviceUniqueIdentifier {
        get {
            string str = ObscuredPrefs.GetString("deviceUniqueIdentifier", string.Empty);
            if (str.Equals(string.Empty)) {
                str = Utilities.md5("DUID" + UnityEngine.Random.Range(100, 1000000));
                ObscuredPrefs.SetString("deviceUniqueIdentifier", str);
            }
            return str;
        }
    }

    /// <summary>
    /// Static, so it can be read without the instance. The setter updates cache and prefs together,
    /// so an increment like launchCount++ reads, adds and persists in one statement.
    /// </summary>
    public static int launchCount {
        get {
            if (_launchCount < 0) _launchCount = ObscuredPrefs.GetInt("launchCount", 0);
            return _launchCount;
        }
        set {
            _launchCount = value;
            ObscuredPrefs.SetInt("launchCount", _launchCount);
        }
    }

    public static int playCount {
        get {
            if (_playCount < 0) _playCount = ObscuredPrefs.GetInt("playCount", 0);
            return _playCount;
        }
        set {
            _playCount = value;
            ObscuredPrefs.SetInt("playCount", _playCount);
        }
    }

    public bool rejectedSignIn {
        get { return ObscuredPrefs.GetBool("rejectedSignIn", false);}
        set { ObscuredPrefs.SetBool("rejectedSignIn", value);}
    }

    public bool wasSignedIn {
        get { return ObscuredPrefs.GetBool("wasSignedIn", false);}
        set { ObscuredPrefs.SetBool("wasSignedIn", value);}
    }

    public int featureUsageDailyBonus {
        get { return ObscuredPrefs.GetInt("featureUsageDailyBonus", 0); }
        set { ObscuredPrefs.SetInt("featureUsageDailyBonus", value); }
    }

    public int featureUsageQuests {
        get { return ObscuredPrefs.GetInt("featureUsageQuests", 0); }
        set { ObscuredPrefs.SetInt("featureUsageQuests", value); }
    }

    public int featureUsagePasscode {
        get { return ObscuredPrefs.GetInt("featureUsagePasscode", 0); }
        set { ObscuredPrefs.SetInt("featureUsagePasscode", value); }
    }

    public int featureUsageShareCar {
        get { return ObscuredPrefs.GetInt("featureUsageShareCar", 0); }
        set { ObscuredPrefs.SetInt("featureUsageShareCar", value); }
    }

    /// <summary>
    /// Install time in Unix seconds. On the first get with no stored key, the current time is used
    /// as the default and written back at once, so later reads return that same moment rather than
    /// a new now. The setter overrides both cache and prefs.
    /// </summary>
    public int installTimeStamp {
        get {
            if ((int) _installTimeStamp < 0) {
                // Seconds since the Unix epoch in UTC, truncated to int.
                int currentTimestamp = (int) (System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds);
                _installTimeStamp = ObscuredPrefs.GetInt("installTimeStamp", currentTimestamp);
                ObscuredPrefs.SetInt("installTimeStamp", _installTimeStamp);
            }
            return _installTimeStamp;
        }
        set {
            _installTimeStamp = value;
            ObscuredPrefs.SetInt("installTimeStamp", _installTimeStamp);
        }
    }

    public int adImpressions {
        get { return ObscuredPrefs.GetInt("interstitialImpressions", 0);}
        set { ObscuredPrefs.SetInt("interstitialImpressions", value);}
    }

    public int adClicks {
        get { return ObscuredPrefs.GetInt("interstitialClicks", 0); }
        set { ObscuredPrefs.SetInt("interstitialClicks", value);}
    }

    public string purchasedSKUS {
        get { return ObscuredPrefs.GetString("purchasedSKUS", string.Empty);}
    }

    public int lastFreeStoreVisitTime {
        get { return ObscuredPrefs.GetInt("lastFreeStoreVisitTime", 0);}
        set { ObscuredPrefs.SetInt("lastFreeStoreVisitTime", value);}
    }
	
	public int lastVersionRemindTime {
        get { return ObscuredPrefs.GetInt("lastVersionRemindTime", 0);}
        set { ObscuredPrefs.SetInt("lastVersionRemindTime", value);}
    }

    /// <summary>
    /// Stored as DateTime.ToString text and read back with DateTime.Parse, both in the current
    /// culture. When unset, the current local time is stored first, so a never-set date is "now"
    /// and already reached.
    /// </summary>
    public System.DateTime nextFreePremiumCaseDate {
        get 
        {
            string prefString = ObscuredPrefs.GetString("nextFreePremiumCaseDate", "-");
            if (prefString.Equals("-"))
            {
                prefString = System.DateTime.Now.ToString();
                ObscuredPrefs.SetString("nextFreePremiumCaseDate", prefString);
            }
            return System.DateTime.Parse(prefString);
        }
        set { ObscuredPrefs.SetString("nextFreePremiumCaseDate", value.ToString()); }
    }

    public int lastClaimedDailyBonusDayNumber {
        get { return ObscuredPrefs.GetInt("lastClaimedDailyBonusDayNumber", 0);}
        set { ObscuredPrefs.SetInt("lastClaimedDailyBonusDayNumber", value);}
    }

    /// <summary>
    /// Stores only the date via ToShortDateString. An unset value becomes today's date and is
    /// saved, so the first check treats the bonus as due today; nextLoginBonusDate works the same
    /// way.
    /// </summary>
    public System.DateTime nextBonusDate {
        get
        {
            string prefString = ObscuredPrefs.GetString("nextBonusDate", "-");
            if (prefString.Equals("-"))
            {
                prefString = System.DateTime.Now.ToShortDateString();
                ObscuredPrefs.SetString("nextBonusDate", prefString);
            }
            return System.DateTime.Parse(prefString);
        }
        set { ObscuredPrefs.SetString("nextBonusDate", value.ToShortDateString()); }
    }

    public int lastClaimedDailyLoginBonusDayNumber {
        get { return ObscuredPrefs.GetInt("lastClaimedDailyLoginBonusDayNumber", 0);}
        set { ObscuredPrefs.SetInt("lastClaimedDailyLoginBonusDayNumber", value);}
    }

    public System.DateTime nextLoginBonusDate {
        get 
        {
            string prefString = ObscuredPrefs.GetString("nextLoginBonusDate", "-");
            if (prefString.Equals("-"))
            {
                prefString = System.DateTime.Now.ToShortDateString();
                ObscuredPrefs.SetString("nextLoginBonusDate", prefString);
            }
            return System.DateTime.Parse(prefString);
        }
        set { ObscuredPrefs.SetString("nextLoginBonusDate", value.ToShortDateString()); }
    }

    /// <summary>
    /// Computed on every get from GetMultiplayerStartDay rather than read from prefs, so it always
    /// reflects the current 3-day cycle.
    /// </summary>
    public System.DateTime multiplayerResetDate {
        get
        {
            string prefString = GetMultiplayerStartDay();
            return System.DateTime.Parse(prefString);
        }
        set { ObscuredPrefs.SetString("multiplayerResetDate", value.ToShortDateString());}
    }

    /// <summary>
    /// When unset, defaults to the current reset date and saves it, so a fresh player appears to
    /// have participated in the present cycle's boundary.
    /// </summary>
    public System.DateTime multiplayerLastParticipateDate {
        get 
        {
            string prefString = ObscuredPrefs.GetString("multiplayerLastParticipateDate", "-");
            if (prefString.Equals("-"))
            {
                prefString = multiplayerResetDate.ToShortDateString();
                ObscuredPrefs.SetString("multiplayerLastParticipateDate", prefString);
            }
            return System.DateTime.Parse(prefString);
        }
        set { ObscuredPrefs.SetString("multiplayerLastParticipateDate", value.ToShortDateString()); }
    }


    public int multiplayerMap1WonCount {
        get { return ObscuredPrefs.GetInt("multiplayerMap1WonCount", 0); }
        set { ObscuredPrefs.SetInt("multiplayerMap1WonCount", value); }
    }

    public int multiplayerMap2WonCount {
        get { return ObscuredPrefs.GetInt("multiplayerMap2WonCount", 0); }
        set { ObscuredPrefs.SetInt("multiplayerMap2WonCount", value); }
    }

    public int multiplayerMap3WonCount {
        get { return ObscuredPrefs.GetInt("multiplayerMap3WonCount", 0); }
        set { ObscuredPrefs.SetInt("multiplayerMap3WonCount", value); }
    }

    public int multiplayerMap4WonCount {
        get { return ObscuredPrefs.GetInt("multiplayerMap4WonCount", 0); }
        set { ObscuredPrefs.SetInt("multiplayerMap4WonCount", value); }
    }

    /// <summary>
    /// Keys are "reward_" plus the reward string, so each distinct string has its own flag.
    /// </summary>
    public bool isMultiPlayerRewardCollected(string reward)
    {
        return ObscuredPrefs.GetBool("reward_" + reward, false);
    }

    public void SetMultiPlayerRewardCollected(string reward, bool isCollected)
    {
        ObscuredPrefs.SetBool("reward_" + reward, isCollected);
    }

    /// <summary>
    /// Counts days from a fixed start date in 3-day cycles and returns, as a short date string, the
    /// first cycle boundary strictly after today. On day 7 of the count, 7 % 3 = 1 and the result
    /// is two days ahead; on a boundary day (remainder 0) it is three days ahead.
    /// </summary>
    public string GetMultiplayerStartDay() {
        System.DateTime dateOfStart = new System.DateTime(2018, 1, 1);
        TimeSpan daySpan = System.DateTime.Now.Date - dateOfStart.Date;
        return System.DateTime.Now.AddDays(3 - (daySpan.Days % 3)).ToShortDateString();
    }
    
    public int lastInterstitialDisplayTime {
        get {
            if ((int) _lastInterstitialDisplayTime < 0)
            {
                _lastInterstitialDisplayTime = ObscuredPrefs.GetInt("lastInterstitialDisplayTime", 0);
            }
            return _lastInterstitialDisplayTime;
        }
        set {
            _lastInterstitialDisplayTime = value;
            ObscuredPrefs.SetInt("lastInterstitialDisplayTime", _lastInterstitialDisplayTime);
        }
    }

    /// <summary>
    /// True when the last display time lies ahead of now, as happens if the device clock moves
    /// back. It is also true when the server-synced minimum interval has elapsed and the play count
    /// exceeds the synced minimum. With a stored 0 (never shown), only the play-count condition
    /// holds back the first ad.
    /// </summary>
    public bool shouldDisplayInterstitials {
        get {
            return lastInterstitialDisplayTime > Utilities.currentTimestamp || (lastInterstitialDisplayTime < Utilities.currentTimestamp - ApplicationController.instance.syncedData.interstitialsMinInterval && playCount > ApplicationController.instance.syncedData.interstitialsMinPlay);
        }
    }

    /// <summary>
    /// Same rule using the multiplayer interval from the synced data; the play-count threshold is
    /// shared with the single-player check.
    /// </summary>
    public bool shouldDisplayInterstitialsForMulti {
        get {
            return lastInterstitialDisplayTime > Utilities.currentTimestamp || (lastInterstitialDisplayTime < Utilities.currentTimestamp - ApplicationController.instance.syncedData.interstitialsMinIntervalMulti && playCount > ApplicationController.instance.syncedData.interstitialsMinPlay);
        }
    }

    /// <summary>
    /// Bumps the impression counter and stamps the current time, which restarts the interval both
    /// shouldDisplay checks measure.
    /// </summary>
    public void recordInterstitialDisplay() {
        adImpressions ++;
        lastInterstitialDisplayTime = Utilities.currentTimestamp;
    }

    /// <summary>
    /// Tutorial and trainer flags default to true, meaning "still to show"; setting false records
    /// that the step was seen. clearAll removes them all, so a reset shows them again.
    /// </summary>
    public bool shouldDisplayTutorialForControls {
        get { return ObscuredPrefs.GetBool("tutorialControls", true);}
        set { ObscuredPrefs.SetBool("tutorialControls", value);}
    }

    public bool shouldDisplayTutorialForHighSpeed {
        get { return ObscuredPrefs.GetBool("tutorialHighSpeed", true);}
        set { ObscuredPrefs.SetBool("tutorialHighSpeed", value);}
    }

    public bool shouldDisplayTutorialForFrontLift {
        get { return ObscuredPrefs.GetBool("tutorialFrontLift", true);}
        set { ObscuredPrefs.SetBool("tutorialFrontLift", value);}
    }

    public bool shouldDisplayTutorialForNitro {
        get { return ObscuredPrefs.GetBool("tutorialNitro", true);}
        set { ObscuredPrefs.SetBool("tutorialNitro", value);}
    }

    /// <summary>
    /// Static, unlike its neighbours, so it can be read without the instance.
    /// </summary>
    public static bool shouldDisplayScenarioVideo {
        get { return ObscuredPrefs.GetBool("scenarioVideo", true); }
        set { ObscuredPrefs.SetBool("scenarioVideo", value);}
    }

    public bool shouldDisplayTrainerForScenario {
        get { return ObscuredPrefs.GetBool("trainingScenario", true);}
        set { ObscuredPrefs.SetBool("trainingScenario", value);}
    }

    public bool shouldDisplayTrainerForMap {
        get { return ObscuredPrefs.GetBool("trainingMap", true); }
        set { ObscuredPrefs.SetBool("trainingMap", value);}
    }

    public bool shouldDisplayTrainerForFreeMode {
        get { return ObscuredPrefs.GetBool("trainingFreeMode", true);}
        set { ObscuredPrefs.SetBool("trainingFreeMode", value);}
    }

    public bool shouldDisplayTrainerForPoliceMode {
        get { return ObscuredPrefs.GetBool("trainingPoliceMode", true);}
        set { ObscuredPrefs.SetBool("trainingPoliceMode", value);}
    }

    public bool shouldDisplayTrainerForCustomizableMode {
        get { return ObscuredPrefs.GetBool("trainingCustomizableMode", true);}
        set { ObscuredPrefs.SetBool("trainingCustomizableMode", value);}
    }
    
    public bool shouldDisplayTrainerForOnlineMode {
        get { return ObscuredPrefs.GetBool("trainingOnlineMode", true);}
        set { ObscuredPrefs.SetBool("trainingOnlineMode", value);}
    }

    public bool shouldDisplayTrainerForCaseOpen {
        get { return ObscuredPrefs.GetBool("trainingCaseOpen", true);}
        set { ObscuredPrefs.SetBool("trainingCaseOpen", value);}
    }

    public bool shouldDisplayTrainerForPolice {
        get { return ObscuredPrefs.GetBool("trainingPolice", true); }
        set { ObscuredPrefs.SetBool("trainingPolice", value);}
    }

    public bool shouldDisplayTrainerForUpgrade {
        get { return ObscuredPrefs.GetBool("trainingUpgrade", true);}
        set { ObscuredPrefs.SetBool("trainingUpgrade", value);}
    }

    public bool shouldDisplayTrainerForFinalRace {
        get { return ObscuredPrefs.GetBool("trainingFinalRace", true);}
        set { ObscuredPrefs.SetBool("trainingFinalRace", value);}
    }

    public bool shouldDisplayTrainerForTheEnd {
        get { return ObscuredPrefs.GetBool("trainingTheEnd", true);}
        set { ObscuredPrefs.SetBool("trainingTheEnd", value);}
    }

    /// <summary>
    /// Cached with null as the not-loaded marker; an absent key loads as an empty string, which
    /// still counts as loaded.
    /// </summary>
    public string pushToken {
        get
        {
            if (_pushToken == null) _pushToken = ObscuredPrefs.GetString("pushToken", string.Empty);
            return _pushToken;
        }
        set {
            _pushToken = value;
            ObscuredPrefs.SetString("pushToken", _pushToken);
        }
    }

    /// <summary>
    /// Push IDs use the -1 lazy pattern with a prefs default of 0; all five are carried across
    /// clearAll.
    /// </summary>
    public int pushID1 {
        get
        {
            if ((int) _pushID1 < 0) _pushID1 = ObscuredPrefs.GetInt("pushID1", 0);
            return _pushID1;
        }
        set {
            _pushID1 = value;
            ObscuredPrefs.SetInt("pushID1", _pushID1);
        }
    }

    public int pushID2 {
        get
        {
            if ((int) _pushID2 < 0) _pushID2 = ObscuredPrefs.GetInt("pushID2", 0);
            return _pushID2;
        }
        set {
            _pushID2 = value;
            ObscuredPrefs.SetInt("pushID2", _pushID2);
        }
    }

    public int pushID3 {
        get
        {
            if ((int) _pushID3 < 0) _pushID3 = ObscuredPrefs.GetInt("pushID3", 0);
            return _pushID3;
        }
        set {
            _pushID3 = value;
            ObscuredPrefs.SetInt("pushID3", _pushID3);
        }
    }

    public int pushID4 {
        get
        {
            if ((int) _pushID4 < 0) _pushID4 = ObscuredPrefs.GetInt("pushID4", 0);
            return _pushID4;
        }
        set {
            _pushID4 = value;
            ObscuredPrefs.SetInt("pushID4", _pushID4);
        }
    }

    public int pushID5 {
        get
        {
            if ((int) _pushID5 < 0) _pushID5 = ObscuredPrefs.GetInt("pushID5", 0);
            return _pushID5;
        }
        set {
            _pushID5 = value;
            ObscuredPrefs.SetInt("pushID5", _pushID5);
        }
    }

    /// <summary>
    /// Locked unless the player reaches VIP level 5 or the stored flag has been set false. Storing
    /// true cannot lock a VIP-5 player, while storing false unlocks the mode at any VIP level.
    /// </summary>
    public bool customizableModeLocked {
        get
        {
            bool locked = playerVipLevel < 5;
            if (ObscuredPrefs.GetBool("customizableModeIsLocked", true) == false)
            {
                locked = false;
            }
            return locked;
        }
        set { ObscuredPrefs.SetBool("customizableModeIsLocked", value);}
    }

    public bool customizableModeTried {
        get
        {
            return ObscuredPrefs.GetBool("customizableModeIsTried", false);
        }
        set { ObscuredPrefs.SetBool("customizableModeIsTried", value);}
    }

    public bool customizableModeIsRacing {
        get { return ObscuredPrefs.GetBool("customizableModeIsRacing", false);}
        set { ObscuredPrefs.SetBool("customizableModeIsRacing", value);}
    }

    public string customizableModeWeatherMode {
        get { return ObscuredPrefs.GetString("customizableModeWeatherMode", "open");}
        set { ObscuredPrefs.SetString("customizableModeWeatherMode", value.ToString());}
    }

    /// <summary>
    /// Customizable-mode settings are stored directly with fixed defaults: 0.5 for traffic rate,
    /// speed, mobility and difficulty, 0 police, distance 5, one racer, time 30. No range is
    /// enforced in this class.
    /// </summary>
    public float customizableModeTrafficRate {
        get { return ObscuredPrefs.GetFloat("customizableModeTrafficRate", .5f);}
        set { ObscuredPrefs.SetFloat("customizableModeTrafficRate", value);}
    }

    public float customizableModeTrafficSpeed {
        get { return ObscuredPrefs.GetFloat("customizableModeTrafficSpeed", .5f);}
        set { ObscuredPrefs.SetFloat("customizableModeTrafficSpeed", value);}
    }

    public float customizableModeTrafficMobility {
        get { return ObscuredPrefs.GetFloat("customizableModeTrafficMobility", .5f);}
        set { ObscuredPrefs.SetFloat("customizableModeTrafficMobility", value);}
    }

    public float customizableModePoliceRate {
        get { return ObscuredPrefs.GetFloat("customizableModePoliceRate", .0f);}
        set { ObscuredPrefs.SetFloat("customizableModePoliceRate", value);}
    }

    public RaceMode customizableModeRaceMode {
        get {return (RaceMode) Enum.Parse(typeof(RaceMode), ObscuredPrefs.GetString("customizableModeRaceType", RaceMode.Normal.ToString()), true);}
        set {ObscuredPrefs.SetString("customizableModeRaceType", value.ToString());}
    }

    public float customizableModeRaceDifficulty {
        get { return ObscuredPrefs.GetFloat("customizableModeRaceDifficulty", 0.5f);}
        set { ObscuredPrefs.SetFloat("customizableModeRaceDifficulty", value);}
    }

    public float customizableModeRaceDistance {
        get { return ObscuredPrefs.GetFloat("customizableModeRaceDistance", 5);}
        set { ObscuredPrefs.SetFloat("customizableModeRaceDistance", value);}
    }

    public float customizableModeRacerCount {
        get { return ObscuredPrefs.GetFloat("customizableModeRacerCount", 1);}
        set { ObscuredPrefs.SetFloat("customizableModeRacerCount", value);}
    }

    public float customizableModeRaceTime {
        get { return ObscuredPrefs.GetFloat("customizableModeRaceTime", 30);}
        set { ObscuredPrefs.SetFloat("customizableModeRaceTime", value);}
    }

    /// <summary>
    /// The setter keeps the larger of the new and stored value, so these high scores never drop
    /// through the property; highscoreForSpeed and highscoreForMaxDistance do the same.
    /// </summary>
    public int highscore {
        get { return ObscuredPrefs.GetInt("highscore", 0);}
        set { ObscuredPrefs.SetInt("highscore", Mathf.Max(value, highscore));}
    }

    public int highscoreForSpeed {
        get { return ObscuredPrefs.GetInt("highscoreForSpeed", 0);}
        set { ObscuredPrefs.SetInt("highscoreForSpeed", Mathf.Max(value, highscoreForSpeed));}
    }

    public float highscoreForMaxDistance {
        get { return ObscuredPrefs.GetFloat("highscoreForMaxDistance", 0);}
        set { ObscuredPrefs.SetFloat("highscoreForMaxDistance", Mathf.Max(value, highscoreForMaxDistance));}
    }

    /// <summary>
    /// Builds a pipe-separated list: the first SKU is stored alone, and later ones are appended
    /// after a '|'. Duplicates are not filtered, so the same SKU added twice appears twice.
    /// </summary>
    public void addPurchasedSKU(string sku){
        string val = ObscuredPrefs.GetString("purchasedSKUS", string.Empty);
        if(val.Equals(string.Empty)){
            ObscuredPrefs.SetString("purchasedSKUS", sku);
        }else{
            ObscuredPrefs.SetString("purchasedSKUS", val + "|" + sku);
        }
    }
    
    public string latestCointransactions {
        get { return ObscuredPrefs.GetString("cointransactions", string.Empty);}
    }

    /// <summary>
    /// Keeps a JSON list of recent coin transactions. A missing entry starts an empty list, and
    /// text that fails to deserialize is replaced with an empty list instead of throwing. The new
    /// entry gets a UTC time, the oldest entries are dropped from the front until at most 30
    /// remain, and the list is saved back.
    /// </summary>
    private void storeCoinTransaction(int coin, CoinTransactionType coinType)
    {
        string transactions = ObscuredPrefs.GetString("cointransactions", string.Empty);
        List<StoredTransaction> ct = new List<StoredTransaction>();

        if (transactions.Equals(string.Empty))
        {
            ObscuredPrefs.SetString("cointransactions", JsonConvert.SerializeObject(new List<StoredTransaction>()));
        }
        else
        {
            try
            {
                ct = JsonConvert.DeserializeObject<List<StoredTransaction>>(transactions);
            }
            catch
            {
                ObscuredPrefs.SetString("cointransactions", JsonConvert.SerializeObject(new List<StoredTransaction>()));
                ct = new List<StoredTransaction>();
            }
        }

        ct.Add(new StoredTransaction {coins = coin, date = DateTime.UtcNow, transactionType = coinType});
        // One entry is added per call, so this usually removes at most one, but the loop also
        // trims a longer stored list down to 30.
        while (ct.Count > 30)
            ct.RemoveAt(0);

        ObscuredPrefs.SetString("cointransactions", JsonConvert.SerializeObject(ct));
    }
    
    public bool isOfferAppStarted(string package)
    {
        return ObscuredPrefs.GetBool("offerAppStarted" + package, false);
    }

    public void setOfferAppStarted(string package, bool started)
    {
        ObscuredPrefs.SetBool("offerAppStarted" + package, started);
    }
    
    public string offerAppCompleted {
        get { return ObscuredPrefs.GetString("offerApp", string.Empty);}
        set { ObscuredPrefs.SetString("offerApp", value);}
    }

    /// <summary>
    /// Completed packages are stored as ":a:b", each with a leading colon. Appending a trailing
    /// colon lets the search match whole names only, so "ab" does not match "a". With nothing
    /// stored the text is ":" and no package matches.
    /// </summary>
    public bool isOfferAppCompleted(string package) {
        if ((offerAppCompleted + ":").IndexOf(":" + package + ":", StringComparison.Ordinal) == -1)
            return false;
        
        return true;
    }

    /// <summary>
    /// Appends without checking for duplicates; a repeated name is stored again, which
    /// isOfferAppCompleted handles the same as one entry.
    /// </summary>
    public void setOfferAppCompleted(string package) {
        offerAppCompleted = offerAppCompleted + ":" + package;
    }

    public bool offerFacebookCompleted {
        get { return ObscuredPrefs.GetBool("offerFBComplete", false);}
        set { ObscuredPrefs.SetBool("offerFBComplete", value);}
    }

    public bool offerTwitterCompleted {
        get { return ObscuredPrefs.GetBool("offerTwitterComplete", false);}
        set { ObscuredPrefs.SetBool("offerTwitterComplete", value);}
    }

    public bool offerMailCompleted {
        get { return ObscuredPrefs.GetBool("offerMailComplete", false);}
        set { ObscuredPrefs.SetBool("offerMailComplete", value);}
    }

    public bool offerSigninCompleted {
        get { return ObscuredPrefs.GetBool("offerGoogleComplete", false);}
        set { ObscuredPrefs.SetBool("offerGoogleComplete", value);}
    }

    public bool offerRateCompleted {
        get { return ObscuredPrefs.GetBool("offerRateComplete", false);}
        set { ObscuredPrefs.SetBool("offerRateComplete", value);}
    }

    public bool offerMultiplayerCompleted {
        get { return ObscuredPrefs.GetBool("offerMultiplayerCompleted", false);}
        set { ObscuredPrefs.SetBool("offerMultiplayerCompleted", value);}
    }

    /// <summary>
    /// Saves the selection, then passes the model name to carChanged listeners.
    /// </summary>
    public string lastSelectedCarModel {
        get { return ObscuredPrefs.GetString("lastSelectedCarModel", string.Empty);}
        set {
            ObscuredPrefs.SetString("lastSelectedCarModel", value);
            if(carChanged != null) carChanged(value);
        }
    }

    /// <summary>
    /// A car counts as owned when bought, or while a free period from setCarFreeUntil still has
    /// time left. The call may delete an expired free-period key via hoursLeftForFreeCar.
    /// </summary>
    public bool isCarPurchased(string carModel) {
        return ObscuredPrefs.GetBool("carPurchased_" + carModel, false) || hoursLeftForFreeCar(carModel) > 0;
    }
    
    /// <summary>
    /// Counts over ApplicationController's car list using each car's isPurchased.
    /// </summary>
    public int getPurchasedCarCount() {
        int count = 0;
        for (int i = 0; i < ApplicationController.instance.cars.Count; i++) {
            if (ApplicationController.instance.cars[i].isPurchased) {
                count++;   
            }
        }
       
        return count;
    }
    
    public int miniGameSpinCount {
        get { return ObscuredPrefs.GetInt("miniGameSpinCount", 0);}
        set { ObscuredPrefs.SetInt("miniGameSpinCount", value);}
    }

    public bool guaranteedCarWon {
        get { return ObscuredPrefs.GetBool("guaranteedCarWon", false);}
        set { ObscuredPrefs.SetBool("guaranteedCarWon", value);}
    }

    /// <summary>
    /// Achievements and the cars-bought event are handled only when PGS.IsSignedIn; while signed
    /// out, only the flag is saved. The purchased count is recomputed for each threshold (3, 5, 8).
    /// </summary>
    public void setCarPurchased(string carModel, bool isPurchased) {
        ObscuredPrefs.SetBool("carPurchased_" + carModel, isPurchased);
        if (isPurchased && PGS.IsSignedIn) {
            PGS.IncrementEvent("EVENT_ID_TOTAL_CARS_BOUGHT", 1);
            
            if (getPurchasedCarCount() >= 3)
                Achievements.prepareAchievementForUnlock("ACHIEVEMENT_ID_AMATEUR_GARAGE");

            if (getPurchasedCarCount() >= 5)
                Achievements.prepareAchievementForUnlock("ACHIEVEMENT_ID_EXPERIENCED_GARAGE");
            
            if (getPurchasedCarCount() >= 8)
                Achievements.prepareAchievementForUnlock("ACHIEVEMENT_ID_IMPRESSIVE_GARAGE");

            Achievements.unlockPendingAchievements();
        }
    }

    public int getLastSelectedColorForCar(string carModel) {
        return ObscuredPrefs.GetInt("carLastSelectedColor_" + carModel, 0);
    }

    public void setLastSelectedColorForCar(string carModel, int index) {
        ObscuredPrefs.SetInt("carLastSelectedColor_" + carModel, index);
    }

    public int getLastSelectedDecalForCar(string carModel) {
        return ObscuredPrefs.GetInt("carLastSelectedDecal_" + carModel, 0);
    }

    public void setLastSelectedDecalForCar(string carModel, int index) {
        ObscuredPrefs.SetInt("carLastSelectedDecal_" + carModel, index);
    }

    public int getLastSelectedTiresForCar(string carModel) {
        return ObscuredPrefs.GetInt("carLastSelectedTires_" + carModel, 0);
    }

    public void setLastSelectedTiresForCar(string carModel, int index) {
        ObscuredPrefs.SetInt("carLastSelectedTires_" + carModel, index);
    }

    /// <summary>
    /// "_EMPTY_" marks an absent key. On the first read a default plate is saved for that car and
    /// returned, so later reads find a stored value.
    /// </summary>
    public string getPlateForCar(string carModel) {
        string plate = ObscuredPrefs.GetString("carPlate_" + carModel, "_EMPTY_");
        if (plate.Equals("_EMPTY_")) {
            setPlateForCar(carModel, "GARNODOR");
            return "GARNODOR";
        }
        return plate;
    }

    public void setPlateForCar(string carModel, string newPlate) {
        ObscuredPrefs.SetString("carPlate_" + carModel, newPlate);
    }

    public void setCarFreeUntil(string carModel, int untilTimeStamp) {
        ObscuredPrefs.SetInt("carFree_" + carModel, untilTimeStamp);
    }

    /// <summary>
    /// Returns whole hours left, rounded up: 5400 seconds remaining gives 2. A stored 0 means no
    /// free period, and an expired timestamp is deleted and gives 0.
    /// </summary>
    public int hoursLeftForFreeCar(string carModel) {
        int untilTimeStamp = ObscuredPrefs.GetInt("carFree_" + carModel, 0);
        int currentTimestamp = (int) (System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds);

        if (untilTimeStamp == 0) {
            return 0;
        }

        if (untilTimeStamp < currentTimestamp) {
            ObscuredPrefs.DeleteKey("carFree_" + carModel);
            return 0;
        }
        return Mathf.CeilToInt((untilTimeStamp - currentTimestamp) / 3600f);
    }

    public int getMaxSpeedUpgradeLevelForCar(string carModel) {
        return ObscuredPrefs.GetInt("carMaxSpeed_" + carModel, 0);
    }

    public int getBrakingUpgradeLevelForCar(string carModel) {
        return ObscuredPrefs.GetInt("carBrakingSpeed_" + carModel, 0);
    }

    /// <summary>
    /// Handling is stored under the "carStrafeSpeed_" key, the same key
    /// increaseStrafeSpeedUpgradeLevel writes.
    /// </summary>
    public int getHandlingUpgradeLevelForCar(string carModel) {
        return ObscuredPrefs.GetInt("carStrafeSpeed_" + carModel, 0);
    }

    public int getAccelerationUpgradeLevelForCar(string carModel) {
        return ObscuredPrefs.GetInt("carAcceleration_" + carModel, 0);
    }

    public int getNitroUpgradeLevelForCar(string carModel) {
        return ObscuredPrefs.GetInt("carNitro_" + carModel, 0);
    }

    /// <summary>
    /// Each increase reads the current level and writes it plus one; no upper limit is applied in
    /// this class.
    /// </summary>
    public void increaseMaxSpeedUpgradeLevel(string carModel) {
        ObscuredPrefs.SetInt("carMaxSpeed_" + carModel, getMaxSpeedUpgradeLevelForCar(carModel) + 1);
    }

    public void increaseBrakingSpeedUpgradeLevel(string carModel) {
        ObscuredPrefs.SetInt("carBrakingSpeed_" + carModel, getBrakingUpgradeLevelForCar(carModel) + 1);
    }

    public void increaseStrafeSpeedUpgradeLevel(string carModel) {
        ObscuredPrefs.SetInt("carStrafeSpeed_" + carModel, getHandlingUpgradeLevelForCar(carModel) + 1);
    }

    public void increaseAccelerationUpgradeLevel(string carModel) {
        ObscuredPrefs.SetInt("carAcceleration_" + carModel, getAccelerationUpgradeLevelForCar(carModel) + 1);
    }

    public void increaseNitroUpgradeLevel(string carModel) {
        ObscuredPrefs.SetInt("carNitro_" + carModel, getNitroUpgradeLevelForCar(carModel) + 1);
    }

    /// <summary>
    /// Keys join level name and race id, e.g. "Village_2_loseRaceCount"; addLoseRaceForRace reads
    /// and writes the same key.
    /// </summary>
    public int getLoseRaceCountForRace(LevelType levelType, int raceId) {
        return ObscuredPrefs.GetInt(levelType + "_" + raceId + "_loseRaceCount", 0);
    }

    public void addLoseRaceForRace(LevelType levelType, int raceId) {
        ObscuredPrefs.SetInt(levelType + "_" + raceId + "_loseRaceCount", ObscuredPrefs.GetInt(levelType + "_" + raceId + "_loseRaceCount", 0) + 1);
    }

    /// <summary>
    /// Loads the stored index list for that car and item type, then appends 0, so index 0 counts as
    /// purchased for every car and type.
    /// </summary>
    public bool isGarageItemPurchased(string carModel, GarageItem item) {
        List<int> garageItems = ObscuredPrefs.GetList<List<int>>("carItems_" + carModel + "_" + item.type);
        garageItems.Add(0);

        if (garageItems.IndexOf(item.index) >= 0) {
            return true;
        }
        return false;
    }

    public void setGarageItemPurchased(string carModel, GarageItem item) {
        ObscuredPrefs.AddListItem("carItems_" + carModel + "_" + item.type, item.index);
    }

    /// <summary>
    /// The Village level starts at race 0, while every other level returns -1 until a race id is
    /// stored.
    /// </summary>
    public int getCurrentRaceIdForLevel(LevelType level) {
        if (level == LevelType.Village) return ObscuredPrefs.GetInt(level + "_currentRace", 0);
        return ObscuredPrefs.GetInt(level + "_currentRace", -1);
    }

    public void setCurrentRaceIdForLevel(LevelType level, int id) {
        ObscuredPrefs.SetInt(level + "_currentRace", id);
    }

    public bool getRaceBonusState(LevelType level, int raceId) {
        return ObscuredPrefs.GetBool(level + "_race" + raceId + "_bonus", false);
    }

    public void setRaceBonusState(LevelType level, int raceId, bool state) {
        ObscuredPrefs.SetBool(level + "_race" + raceId + "_bonus", state);
    }

    public WeatherType getSelectedWeatherForLevel(LevelType level) {
        return (WeatherType) Enum.Parse(typeof(WeatherType), ObscuredPrefs.GetString(level + "_lastSelectedWeather", WeatherType.Day.ToString()), true);
    }

    public void setSelectedWeatherForLevel(LevelType level, WeatherType weatherName) {
        ObscuredPrefs.SetString(level + "_lastSelectedWeather", weatherName.ToString());
    }

    /// <summary>
    /// One key per level, weather and lane combination, joined with underscores. Unlike highscore,
    /// the setter here overwrites unconditionally.
    /// </summary>
    public int getHighScore(LevelType level, WeatherType weatherName, LaneType laneType) {
        return ObscuredPrefs.GetInt(level + "_" + weatherName + "_" + laneType + "_highScore", 0);
    }

    public void setHighScore(LevelType level, WeatherType weatherName, LaneType laneType, int score) {
        ObscuredPrefs.SetInt(level + "_" + weatherName + "_" + laneType + "_highScore", score);
    }

    /// <summary>
    /// Only the Village/Day pair is unlocked by default; every other pair needs
    /// unlockWeatherForLevel.
    /// </summary>
    public bool isWeatherUnlockedForLevel(LevelType level, WeatherType weather) {
        return ObscuredPrefs.GetBool(level + "_" + weather + "_Unlocked", level == LevelType.Village && weather == WeatherType.Day);
    }

    public void unlockWeatherForLevel(LevelType level, WeatherType weather) {
        ObscuredPrefs.SetBool(level + "_" + weather + "_Unlocked", true);
    }

    /// <summary>
    /// With no stored value, the default comes from Utilities.calculateDeviceQualityLevel. The
    /// setter saves and raises qualityChanged only when the value differs from the cache.
    /// </summary>
    public int qualityLevel {
        get {
            if (_qualityLevel < 0) _qualityLevel = ObscuredPrefs.GetInt("qualityLevel", Utilities.calculateDeviceQualityLevel());
            return _qualityLevel;
        }
        set {
            if (_qualityLevel != value) {
                _qualityLevel = value;
                ObscuredPrefs.SetInt("qualityLevel", _qualityLevel);
                if (qualityChanged != null) qualityChanged(_qualityLevel);
            }
        }
    }

    public bool isPromotionPromoted(string id) {
        return ObscuredPrefs.GetBool("isPromotionPromoted" + id, false);
    }

    public void setPromotionPromoted(string id, bool isPromoted) {
        ObscuredPrefs.SetBool("isPromotionPromoted" + id, isPromoted);
    }


    /// <summary>
    /// Returns null when no price has been stored for the SKU.
    /// </summary>
    public string getPriceOf(string sku)
    {
        return ObscuredPrefs.GetString("skuPrice" + sku, null);
    }

    public void setPriceOf(string sku, string price)
    {
        ObscuredPrefs.SetString("skuPrice" + sku, price);
    }

    /// <summary>
    /// Enum values are stored as ints, and the default comes from Utilities.defaultControlMode.
    /// controlChanged fires on every assignment.
    /// </summary>
    public ControlMode controlMode {
        get {
                return (ControlMode) ObscuredPrefs.GetInt("controlMode", (int) Utilities.defaultControlMode);}
        set {
            ObscuredPrefs.SetInt("controlMode", (int) value);
            if (controlChanged != null) controlChanged();
        }
    }

    public AccelerationMode accelerationMode {
        get { return (AccelerationMode) ObscuredPrefs.GetInt("accelerationMode", (int) AccelerationMode.MANUEL);}
        set {
            ObscuredPrefs.SetInt("accelerationMode", (int) value);
            if (accelerationChanged != null) accelerationChanged();
        }
    }

    /// <summary>
    /// Lazily loaded with BACK as the default; cameraChanged fires on every set, even when the mode
    /// is unchanged.
    /// </summary>
    public CameraMode cameraMode {
        get {
            if (_cameraMode == CameraMode.NONE)
                _cameraMode = (CameraMode) ObscuredPrefs.GetInt("cameraMode", (int) CameraMode.BACK);
            return _cameraMode;
        }
        set {
            _cameraMode = value;
            ObscuredPrefs.SetInt("cameraMode", (int) _cameraMode);
            if (cameraChanged != null)
                cameraChanged();
        }
    }

    /// <summary>
    /// The setter saves and updates the cache but raises no event; speedUnitKMH below notifies
    /// speedUnitChanged on every set.
    /// </summary>
    public bool trafficDirRight {
        get {
            if (_trafficDirFirstRead == false) {
                _trafficDirRight = ObscuredPrefs.GetBool("trafficDirRight", true);
                _trafficDirFirstRead = true;
            }
            return _trafficDirRight;
        }
        set {
            _trafficDirRight = value;
            ObscuredPrefs.SetBool("trafficDirRight", _trafficDirRight);
        }
    }

    public bool speedUnitKMH {
        get {
            if (_speedUnitFirstRead == false) {
                _speedUnitKMH = ObscuredPrefs.GetBool("speedUnitKMH", true);
                _speedUnitFirstRead = true;
            }
            return _speedUnitKMH;
        }
        set {
            _speedUnitKMH = value;
            ObscuredPrefs.SetBool("speedUnitKMH", _speedUnitKMH);
            if(speedUnitChanged != null)
                speedUnitChanged(value);
        }
    }

    /// <summary>
    /// The setter skips saving and the event when the value equals the cache; sensitivity and
    /// musicVolume follow the same pattern.
    /// </summary>
    public float sfxVolume {
        get {
            if (_sfxVolume == -1)
                _sfxVolume = ObscuredPrefs.GetFloat("sfx", 1.0f);
            return _sfxVolume;
        }
        set {
            if (_sfxVolume != value) {
                _sfxVolume = value;
                ObscuredPrefs.SetFloat("sfx", value);
                if (sfxVolumeChanged != null)
                    sfxVolumeChanged(value);
            }
        }
    }

    public float sensitivity {
        get {
            if (_sensitivity == -1)
                _sensitivity = ObscuredPrefs.GetFloat("sensitivity", 6.0f);
            return _sensitivity;
        }
        set {
            if (_sensitivity != value) {
                _sensitivity = value;
                ObscuredPrefs.SetFloat("sensitivity", value);
                if (sensitivityChanged != null)
                    sensitivityChanged(value);
            }
        }
    }


    public float musicVolume {
        get {
            if (_musicVolume == -1)
                _musicVolume = ObscuredPrefs.GetFloat("music", 1.0f);
            return _musicVolume;
        }
        set {
            if (_musicVolume != value) {
                _musicVolume = value;
                ObscuredPrefs.SetFloat("music", value);
                if (musicVolumeChanged != null)
                    musicVolumeChanged(value);
            }
        }
    }

    /// <summary>
    /// Wipes all ObscuredPrefs while keeping account, offer, push and VIP values: they are read
    /// into locals first, DeleteAll runs, then each is written back. Every other key, including
    /// coins, level, cars and tutorial flags, is removed from prefs.
    /// </summary>
    public void clearAll() {
        bool currentSignIn = offerSigninCompleted;
        bool currentFB = offerFacebookCompleted;
        bool currentTwitter = offerTwitterCompleted;
        bool currentMail = offerMailCompleted;
        bool currentRate = offerRateCompleted;
        string currentOfferApps = offerAppCompleted;
        int currentPID1 = pushID1;
        int currentPID2 = pushID2;
        int currentPID3 = pushID3;
        int currentPID4 = pushID4;
        int currentPID5 = pushID5;
        int currentUserId = user_id;
        string currentPass = pass;
        int currentVipPoint = vipPoint;
        // Holds the getter's combined result, not the raw flag, so for a VIP-5 player false is
        // written back and the mode stays unlocked after the reset.
        bool customizableLockedPrefs = customizableModeLocked;

        ObscuredPrefs.DeleteAll();
        offerRateCompleted = currentRate;
        offerFacebookCompleted = currentFB;
        offerTwitterCompleted = currentTwitter;
        offerMailCompleted = currentMail;
        offerSigninCompleted = currentSignIn;
        offerAppCompleted = currentOfferApps;
        pushID1 = currentPID1;
        pushID2 = currentPID2;
        pushID3 = currentPID3;
        pushID4 = currentPID4;
        pushID5 = currentPID5;
        user_id = currentUserId;
        pass = currentPass;
        vipPoint = currentVipPoint;
        customizableModeLocked = customizableLockedPrefs;
        // The static caches are reset to -1 so the next read reloads from the cleared prefs.
        _launchCount = -1;
        _playCount = -1;
        // Puts ApplicationController's current selections back to the same values the
        // selected-level, game and lane properties use as defaults.
        ApplicationController.currentLevelType = LevelType.Village;
        ApplicationController.currentWeatherType = WeatherType.Day;
        ApplicationController.currentGameType = GameType.Racing;
        ApplicationController.currentLaneType = LaneType.Oneway;
    }
}
