/*
 * Holds the race catalogue (maps with their races, daily races and the racer roster) and tracks
 * the player's progress through each map as one object kept across scenes. Each Maps entry carries
 * lastRaceId, the furthest unlocked race loaded from DataController, where -1 means locked and
 * races.Length means cleared, and currentRaceId, that value clamped to a playable index.
 * currentRace picks from daily races, the customised race or the current map according to
 * currentRacingType. setToNextRace advances and saves progress after a race and unlocks the next
 * map in the City, Desert, Winter cycle.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class RacingController : MonoBehaviour
{
    [Header("Maps and Races")]
    public Maps[] maps;

    [Header("Daily Races")]
    public RaceData[] dailyRaces;

    [Header("Racers Data")]
    public RacerData[] racers;

    [HideInInspector]
    public int currentMapId;

    [HideInInspector]
    public int currentBonusDay = 0;

    [HideInInspector]
    public RacingType currentRacingType;

    [HideInInspector]
    public RaceData customizedRace;

    public Maps currentMap
    {
        get
        {
            return maps[currentMapId];
        }
    }

    public RaceData currentRace
    {
        get
        {
            if (currentRacingType == RacingType.DailyRacing)
            {
                // currentBonusDay is one-based here: day 1 selects dailyRaces[0].
                return dailyRaces[currentBonusDay - 1];
            }
            else if (currentRacingType == RacingType.Customized)
            {
                return customizedRace;
            }
            else
            {
                return currentMap.races[currentMap.currentRaceId];
            }
        }
    }

    private static RacingController _instance;

    public static RacingController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<RacingController>();
            }

            return _instance;
        }
    }

    void Awake()
    {
        // Keeps a single instance across scene loads; a later copy destroys itself before touching
        // progress.
        if (_instance != null)
        {
            Destroy(gameObject);
            return;
        }
        
        _instance = this;
        DontDestroyOnLoad(gameObject);

        foreach (Maps map in maps)
        {
            map.lastRaceId = DataController.instance.getCurrentRaceIdForLevel(map.levelType);
            // Example with 5 races: lastRaceId -1 gives currentRaceId 0, 3 gives 3, and 5
            // (cleared) gives 4.
            map.currentRaceId = Mathf.Clamp(map.lastRaceId, 0, map.races.Length - 1);
        }

        // One-time pass, remembered under the "RacesCorrected" flag, that unlocks and saves the
        // map following each cleared one in array order if it is still locked.
        if (!ObscuredPrefs.GetBool("RacesCorrected", false))
        {
            for (int i = 0; i < maps.Length; i++)
            {
                if (maps[i].lastRaceId >= maps[i].races.Length)
                { // cleared all races in this map
                    if (i < maps.Length - 1)
                    { // we have another map to unlock, but it's currently locked
                        if (maps[i + 1].lastRaceId == -1)
                        { // if true, we didn't correct this map yet
                            maps[i + 1].lastRaceId = 0;
                            maps[i + 1].currentRaceId = Mathf.Clamp(maps[i + 1].lastRaceId, 0, maps[i + 1].races.Length - 1);
                            DataController.instance.setCurrentRaceIdForLevel(maps[i + 1].levelType, maps[i + 1].lastRaceId);
                        }
                    }
                }
            }

            ObscuredPrefs.SetBool("RacesCorrected", true);
        }
    }

    public void setCurrentMap(int id)
    {
        currentMapId = id;

        // Progress is reloaded from DataController on each map selection, so values saved
        // elsewhere are picked up.
        currentMap.lastRaceId = DataController.instance.getCurrentRaceIdForLevel(currentMap.levelType);
        currentMap.currentRaceId = Mathf.Clamp(currentMap.lastRaceId, 0, currentMap.races.Length - 1);
    }

    /// <summary>
    /// Returns true while races remain after currentRaceId and false once the map's last race was
    /// run; currentRaceId itself is not moved here.
    /// </summary>
    public bool setToNextRace()
    {
        if (currentMap.currentRaceId < currentMap.races.Length - 1)
        { // current map is not clear
            // lastRaceId only advances when the race just run is the frontier one. Example with 5
            // races: current 2 and last 2 give last 3; replaying race 1 with last 3 leaves it at
            // 3.
            if (currentMap.currentRaceId == currentMap.lastRaceId)
            {
                currentMap.lastRaceId++;
            }

            DataController.instance.setCurrentRaceIdForLevel(currentMap.levelType, currentMap.lastRaceId);
            
            return true;
        }
        else
        { // current map is clear
            // Finishing the last race as the frontier sets lastRaceId to races.Length, the cleared
            // mark, e.g. 4 becomes 5.
            if (currentMap.currentRaceId == currentMap.lastRaceId)
            {
                currentMap.lastRaceId++;
                DataController.instance.setCurrentRaceIdForLevel(currentMap.levelType, currentMap.lastRaceId);
            }

            if (currentMap.levelType == LevelType.City)
            {
                Maps desertMap = getMapFromLevelType(LevelType.Desert);

                // Only a locked map (-1) is opened at race 0; one already in progress keeps its
                // value.
                if (desertMap.lastRaceId == -1)
                {
                    desertMap.lastRaceId = 0;
                    DataController.instance.setCurrentRaceIdForLevel(desertMap.levelType, desertMap.lastRaceId);
                }
            }
            else if (currentMap.levelType == LevelType.Desert)
            {
                Maps winterMap = getMapFromLevelType(LevelType.Winter);

                if (winterMap.lastRaceId == -1)
                {
                    winterMap.lastRaceId = 0;
                    DataController.instance.setCurrentRaceIdForLevel(winterMap.levelType, winterMap.lastRaceId);
                }
            }
            else if (currentMap.levelType == LevelType.Winter)
            {
                // Winter wraps back to City, so clearing any of the three opens the next in the
                // cycle.
                Maps cityMap = getMapFromLevelType(LevelType.City);

                if (cityMap.lastRaceId == -1)
                {
                    cityMap.lastRaceId = 0;
                    DataController.instance.setCurrentRaceIdForLevel(cityMap.levelType, cityMap.lastRaceId);
                }
            }
        }

        return false;
    }

    public RaceData getRaceData(int id)
    {
        return currentMap.races[id];
    }

    public RacerData getRacerDataFromName(RacerLabels name)
    {
        foreach (RacerData racer in racers)
        {
            if (racer.label == name)
            {
                return racer;
            }
        }

        return null;
    }

    public AIController getAiControllerForRacer(RacerLabels name)
    {
        RacerData racer = getRacerDataFromName(name);

        if (racer != null)
        {
            // AI cars are matched by object name against the racer's vehicleName; the first match
            // wins, and null comes back when the label is unknown or no active AI has that name.
            foreach (AIController ai in TrafficController.instance.activeAI)
            {
                if (ai.transform.name == racer.vehicleName)
                {
                    return ai;
                }
            }
        }

        return null;
    }

    public Maps getMapFromLevelType(LevelType type)
    {
        foreach (Maps map in maps)
        {
            if (map.levelType == type)
            {
                return map;
            }
        }

        // null when no map has that level type.
        return null;
    }

    public RacerData getPlayerData()
    {
        return getRacerDataFromName(RacerLabels.Player);
    }
}

[Serializable]
public class Maps
{
    public string name;
    public LevelType levelType;
    public RaceData[] races;

    /// <summary>
    /// Not serialized: both indices are filled at runtime from DataController, never from the
    /// inspector.
    /// </summary>
    [NonSerialized]
    public int currentRaceId;

    [NonSerialized]
    public int lastRaceId;
}

[Serializable]
public class RaceData
{
    public int id;
    public RacingType racingType;
    public RaceMode raceMode;

    public WeatherType weatherType;
    public bool rain;
    public bool snow;

    /// <summary>
    /// Range attributes cap these values to 0–1 in the inspector only; code can still assign
    /// others.
    /// </summary>
    [Range(0,1)]
    public float difficulty;

    [Tooltip("Race Lenght (Meter)")]
    public float distance;

    [Range(0,1)]
    public float trafficRate;
    [Range(0,1)]
    public float trafficMobility;

    [Range(0, 1)]
    public float policeRate;

    public float time;   
     
    public RacerLabels[] racers;

    public int prizeCoin;
    public int prizeXP;

    public RaceBonusType bonusType;
    public float bonusTime;
    public int bonusCoin;
}

[Serializable]
public class RacerData
{
    [NonSerialized]
    public int id;

    public RacerLabels label;      
    public Sprite stars;

    public AvatarData avatar;

    [Tooltip("AI Car Name")]
    public string vehicleName;
    public int vehiclePR;
    public Sprite vehiclePhoto;
}

[Serializable]
public class AvatarData
{
    /// <summary>
    /// For the player's entry, name and flag are overwritten from the profile by
    /// ProfileEditorController.applyChanges.
    /// </summary>
    public string name;
    public Sprite avatar, photo, flag;
    public Color color;
}
