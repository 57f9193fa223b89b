/*
 * Pools the AI car objects found under this object and spawns, recycles and queries them around
 * the player's car along the z axis. Start sorts each child into a usable pool by type and calls
 * resetTraffic, which derives traffic caps, speeds and police settings from the game type, the
 * custom settings or the current race. resetTraffic then returns every active car to its pool,
 * destroys the pools the mode will not use and places an opening wave. Update draws cars from the
 * pools while the caps allow, placeCar moves a car from its pool into activeAI, and makeReusable
 * moves it back. Coroutines raise the caps over time, and the query methods let each AIController
 * find cars ahead, free lanes and nearby police.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TrafficController : MonoBehaviour {
    /// <summary>
    /// Spawn offsets are relative to the player's z. Update draws a behind-the-player offset
    /// between -100 and this value, then adds maxSpawnDistance to put the car ahead instead, which
    /// gives 200 to 280 units in front.
    /// </summary>
    private const float minSpawnDistance = -20f;
    private const float maxSpawnDistance = 300f;

    [HideInInspector]
    public List<AIController> activeAI;
    [HideInInspector]
    public float policeDifficulty = 0f;

    [HideInInspector]
    public List<AIController> usableNormalAI;
    [HideInInspector]
    public List<AIController> usableSportAI;
    [HideInInspector]
    public List<AIController> usablePoliceAI;
    [HideInInspector]
    public List<AIController> usableRacerAI;

    private CarController carController;
    /// <summary>
    /// Update compares this with activeAI.Count, which includes police, sport and racer cars, so it
    /// caps all active cars and not just normal ones.
    /// </summary>
    private int maxAICount = 0;
    private int maxSportAICount = 0;
    private float AISpawnInterval = 1f;
    private float nextAISpawnTime = 0f;
    private float nextSportAISpawnTime;
    /// <summary>
    /// A value of 0 means police spawning is waiting: Update only spawns when this is above 0, and
    /// the police coroutine or a racing spawn re-arms it.
    /// </summary>
    private float nextPoliceSpawnTime = 1f;
    private bool policeActive = false;
    private int activePoliceCount = 0;
    private int maxPoliceCount = 0;
    private int activeSportAICount = 0;
    /// <summary>
    /// Counted once in Start. It is not lowered when normal cars are destroyed for a race.
    /// </summary>
    private int totalNormalAI = 0;
    private float trafficSpeed = 1f;
    private float trafficMobility = 0.5f;

    /// <summary>
    /// Filled by recalculateCurrentRaceDifficultyForLoseRaces only in racing games; other modes
    /// keep whatever values were last set.
    /// </summary>
    private float calculatedRaceDifficulty = 0f;
    private float calculatedRaceTrafficRate = 0f;
    private float calculatedRaceTrafficMobility = 0f;
    private float calculatedRacePoliceDifficulty = 0f;

    /// <summary>
    /// X centres of lanes 0 to 3. The lane index also decides which half of the road counts as
    /// oncoming in placeCar.
    /// </summary>
    public static float[] lanePositions = { -4.5f, -1.45f, 1.45f, 4.5f };
    public static float laneWidth = 2.9f;
    public static float laneHalfWidth = 1.45f;

    private static TrafficController _instance;
    public static TrafficController instance {
        get {
            // Lazy lookup for callers that run before Start; Start then assigns this object
            // directly.
            if (_instance == null) {
                _instance = (TrafficController)FindObjectOfType(typeof(TrafficController));
            }

            return _instance;
        }
    }

    void Start() {
        _instance = this;
        carController = GameController.carController;

        // Every child must carry an AIController, since the result is used without a null check.
        for (int i = 0; i < this.transform.childCount; i++) {
            AIController ai = this.transform.GetChild(i).GetComponent<AIController>();
            if (ai.sirenLights != null) {
                // Siren audio is enabled only when the effects volume is above zero;
                // sfxVolumeChanged keeps it in step afterwards.
                ai.sirenLights.audio.enabled = DataController.instance.sfxVolume > 0f;
            }
            if (ai.type == AIType.POLICE) {
                usablePoliceAI.Add(ai);
            } else if (ai.type == AIType.RACER) {
                usableRacerAI.Add(ai);
            } else if (ai.type == AIType.SPORT) {
                usableSportAI.Add(ai);
            } else {
                usableNormalAI.Add(ai);
                totalNormalAI++;
            }

            // The back-reference is set before setup so the car can use it there.
            ai.trafficController = this;
            ai.setup();
        }

        resetTraffic();
    }

    public void resetTraffic() {
        // Reactivates the object after hideTraffic so coroutines can be started below.
        if (!instance.gameObject.activeSelf) {
            instance.gameObject.SetActive(true);
        }

        // recalculate difficulty and some other properties after user losed the current race several times
        if (ApplicationController.currentGameType == GameType.Racing) {
            // This must run before the race values are read further down and in setRacers.
            recalculateCurrentRaceDifficultyForLoseRaces();
        }

        AISpawnInterval = 1f;
        nextAISpawnTime = 0f;
        maxAICount = 15;
        maxSportAICount = 0;
        activeSportAICount = 0;
        // The first sport car can appear no sooner than 30 seconds after a reset.
        nextSportAISpawnTime = Time.time + 30f;
        nextPoliceSpawnTime = 1f;
        maxPoliceCount = 0;
        activePoliceCount = 0;
        trafficSpeed = 1f;
        trafficMobility = 0.5f;

        // Stops the growth coroutines of an earlier reset so they do not run twice.
        StopAllCoroutines();
        CancelInvoke();

        // update maxAICount and traffic speeds for custom game mode
        if (GameController.customizedGame) {
            // For example, a traffic rate of 0.5 with 20 normal cars gives a cap of 10.
            maxAICount = Mathf.RoundToInt(DataController.instance.customizableModeTrafficRate * totalNormalAI);
            // For example, an upgraded top speed of 360 gives 0.8, and a traffic speed setting of
            // 0.75 doubles to 1.5, giving 1.2, which lies inside the 0.1 to 2 range.
            trafficSpeed = Mathf.Clamp(carController.cachedCarData.upgradedMaxSpeed / 450f * (DataController.instance.customizableModeTrafficSpeed * 2f), 0.1f, 2f);
            trafficMobility = DataController.instance.customizableModeTrafficMobility;
            if (trafficMobility > 0.5f) {
                // A mobility of 0.8 allows 4 sport cars; a mobility of 0.5 or less leaves the
                // sport cap at 0.
                maxSportAICount = Mathf.RoundToInt(DataController.instance.customizableModeTrafficMobility * 5f);
            }
        } else {
            // Traffic speed scales with the player's upgraded top speed: 360 / 450 = 0.8, capped
            // at 1.
            trafficSpeed = Mathf.Clamp(carController.cachedCarData.upgradedMaxSpeed / 450f, 0.1f, 1f);
            trafficMobility = 0.6f;
        }

        // push all active ai to pools
        for (int i = activeAI.Count - 1; i >= 0; i--) {
            makeReusable(activeAI[i]);
        }

        // set max traffic count for race mode
        if (ApplicationController.currentGameType == GameType.Racing) {
            if (RacingController.instance.currentRace.raceMode == RaceMode.NoTraffic) {
                maxAICount = 0;
            } else {
                // This replaces the custom or default cap, for example 0.5 × 20 normal cars = 10.
                maxAICount = Mathf.RoundToInt(calculatedRaceTrafficRate * totalNormalAI);
                trafficMobility = calculatedRaceTrafficMobility;
            }
        }

        // increase max traffic count by time
        if (ApplicationController.currentGameType == GameType.FreeRoam || ApplicationController.currentGameType == GameType.Police) {
            // Custom games keep their fixed caps; free-roam and police games start low and grow.
            if (!GameController.customizedGame) {
                StartCoroutine(increaseMaxAICount());
                StartCoroutine(increaseMaxSportAICount());
            }
        }

        // start police ai settings
        if (ApplicationController.currentGameType == GameType.Police) {
            // Only police games raise the police cap over time; a race with police keeps the cap
            // set below, and Update re-arms its timer.
            StartCoroutine(increaseMaxPoliceCount());
        }

        if (ApplicationController.currentGameType == GameType.Police || 
            (ApplicationController.currentGameType == GameType.Racing && calculatedRacePoliceDifficulty > 0f)) {
            policeActive = true;
            activePoliceCount = 0;
            nextPoliceSpawnTime = 1f;

            if (ApplicationController.currentGameType == GameType.Racing) {
                policeDifficulty = calculatedRacePoliceDifficulty;
            } else if (GameController.customizedGame) {
                policeDifficulty = DataController.instance.customizableModePoliceRate;
            } else {
                policeDifficulty = 0.1f;
            }

            // For example, a difficulty of 0.25 gives floor(2.5) = 2. The cap starts at no more
            // than 2 here; the coroutine later allows up to 5.
            maxPoliceCount = Mathf.Clamp(Mathf.FloorToInt(policeDifficulty * 10f), 0, 2);
        }

        if (!policeActive) {
            // Pools are filled only in Start, so police cars destroyed here do not return on later
            // resets.
            for (int i = usablePoliceAI.Count - 1; i >= 0; i--) {
                DestroyObject(usablePoliceAI[i].gameObject);
                usablePoliceAI.Remove(usablePoliceAI[i]);
            }
        }

        // remove extra ai cars from unused car lists
        if (ApplicationController.currentGameType == GameType.Racing) {
            // Racing destroys the sport cars, and it also destroys the normal cars when the race
            // has a traffic rate of zero.
            for (int i = usableSportAI.Count - 1; i >= 0; i--) {
                DestroyObject(usableSportAI[i].gameObject);
                usableSportAI.Remove(usableSportAI[i]);
            }

            if (calculatedRaceTrafficRate == 0f) {
                for (int i = usableNormalAI.Count - 1; i >= 0; i--) {
                    DestroyObject(usableNormalAI[i].gameObject);
                    usableNormalAI.Remove(usableNormalAI[i]);
                }
            }
        } else {
            // Outside racing, the racer cars are destroyed.
            for (int i = usableRacerAI.Count - 1; i >= 0; i--) {
                DestroyObject(usableRacerAI[i].gameObject);
                usableRacerAI.Remove(usableRacerAI[i]);
            }
        }

        // spawn ai cars at first
        int firstAICount = Random.Range(Mathf.Min(maxAICount, totalNormalAI / 2), maxAICount);
        for (int i = 0; i < firstAICount; i++) {
            // Placements that fail isPositionSuitable are skipped, so fewer cars than drawn may
            // appear, each 50 to 150 units ahead.
            int laneIndex = Random.Range(0, 4);
            // The index is re-drawn on every pass because placeCar shrinks usableNormalAI.
            int aiIndex = Random.Range(0, usableNormalAI.Count);
            float distance = Random.Range(50f, 150f);
            if (usableNormalAI[aiIndex].type != AIType.SPORT && isPositionSuitable(laneIndex, carController.carTransform.position.z + distance, usableNormalAI[aiIndex])) {
                placeCar(usableNormalAI[aiIndex], laneIndex, distance);
            }
        }

        if (ApplicationController.currentGameType == GameType.Racing) {
            // Racers are placed after the opening traffic, level with or behind the player.
            setRacers(RacingController.instance.currentRace);
        }
    }

    public void resetAllPoliceAIs() {
        // The count is zeroed first so makeReusable neither counts these cars in eliminatedPolice
        // nor takes the count below zero.
        activePoliceCount = 0;
        for (int i = activeAI.Count - 1; i >= 0; i--) {
            if (activeAI[i].type == AIType.POLICE) {
                makeReusable(activeAI[i]);
            }
        }
    }

    /// <summary>
    /// Only campaign races lost more than once get easier. With 4 losses, difficulty is scaled by
    /// 0.76, traffic rate by 0.84, and mobility and police rate by 0.8. Each reduction stops at one
    /// half.
    /// </summary>
    private void recalculateCurrentRaceDifficultyForLoseRaces() {
        float loseCount = DataController.instance.getLoseRaceCountForRace(ApplicationController.currentLevelType, RacingController.instance.currentRace.id);
        if (RacingController.instance.currentRace.racingType == RacingType.CampaignRacing && loseCount > 1f) {
            calculatedRaceDifficulty = RacingController.instance.currentRace.difficulty * (1f - Mathf.Clamp(loseCount * 0.06f, 0f, 0.5f));
            calculatedRaceTrafficRate = RacingController.instance.currentRace.trafficRate * (1f - Mathf.Clamp(loseCount * 0.04f, 0f, 0.5f));
            calculatedRaceTrafficMobility = RacingController.instance.currentRace.trafficMobility * (1f - Mathf.Clamp(loseCount * 0.05f, 0f, 0.5f));
            calculatedRacePoliceDifficulty = RacingController.instance.currentRace.policeRate * (1f - Mathf.Clamp(loseCount * 0.05f, 0f, 0.5f));
        } else {
            calculatedRaceDifficulty = RacingController.instance.currentRace.difficulty;
            calculatedRaceTrafficRate = RacingController.instance.currentRace.trafficRate;
            calculatedRaceTrafficMobility = RacingController.instance.currentRace.trafficMobility;
            calculatedRacePoliceDifficulty = RacingController.instance.currentRace.policeRate;
        }
    }

    public static void hideTraffic() {
        // resetTraffic turns the object back on.
        instance.gameObject.SetActive(false);
    }

    public void setRacers(RaceData race) {
        int laneIndex = 0;
        float distance = 0f;
        if (race.racers.Length == 1) {
            // A lone rival starts in lane 1 instead of lane 0.
            laneIndex = 1; // start from second line for single racing game
        }

        // clear the unused racers out of game
        for (int i = 0; i < usableRacerAI.Count; i++) {
            usableRacerAI[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < race.racers.Length; i++) {
            for (int j = 0; j < usableRacerAI.Count; j++) {
                // Matches the car's GameObject name against the vehicle name of each racer in the
                // race, placing every match and advancing the lane cursor.
                if (usableRacerAI[j].name == RacingController.instance.getRacerDataFromName(race.racers[i]).vehicleName) {
                    usableRacerAI[j].gameObject.SetActive(true);
                    usableRacerAI[j].actionMode = true;
                    usableRacerAI[j].raceDistance = RacingController.instance.currentRace.distance;
                    usableRacerAI[j].actionDifficulty = calculatedRaceDifficulty;
                    // A racer starts at the player's current speed so it does not fall behind at
                    // once.
                    usableRacerAI[j].speed = carController.currentSpeed;
                    placeCar(usableRacerAI[j], laneIndex, distance);
                    laneIndex++;
                    // The front row skips lane 2. With four racers, the placements are lanes 0, 1
                    // and 3 at distance 0, then lane 0 at -10.
                    if (laneIndex == 2 && distance == 0f) {
                        laneIndex++;
                    }
                    if (laneIndex > 3) {
                        laneIndex = 0;
                        distance -= 10f;
                    }
                }
            }
        }

        // Racers not named in this race are destroyed, so they are gone for the rest of the
        // session.
        for (int i = usableRacerAI.Count - 1; i >= 0; i--) {
            if (!usableRacerAI[i].gameObject.activeSelf) {
                DestroyObject(usableRacerAI[i].gameObject);
                usableRacerAI.Remove(usableRacerAI[i]);
            }
        }
    }

    /// <summary>
    /// Moves every active car back by moveSize and adds the level length to its totalDistance, so
    /// the distance a car has covered is kept across the jump in z.
    /// </summary>
    public virtual void moveTraffic(float moveSize) {
        for (int i = activeAI.Count - 1; i >= 0; i--) {
            activeAI[i].totalDistance += LevelController.instance.levelLength;
            activeAI[i].transform.position = new Vector3(activeAI[i].transform.position.x, activeAI[i].transform.position.y, activeAI[i].transform.position.z - moveSize);
        }
    }

    /// <summary>
    /// Adds one car to the cap every 20 seconds until it reaches the number of normal cars; for
    /// example, it goes from 15 to 20 in 100 seconds.
    /// </summary>
    IEnumerator increaseMaxAICount() {
        while (true) {
            yield return new WaitForSeconds(20f);
            maxAICount++;
            if (maxAICount > totalNormalAI) {
                maxAICount = totalNormalAI;
            }
        }
    }

    /// <summary>
    /// Adds one sport car every 30 seconds, up to 5.
    /// </summary>
    IEnumerator increaseMaxSportAICount() {
        while (true) {
            yield return new WaitForSeconds(30f);
            maxSportAICount++;
            if (maxSportAICount > 5) {
                maxSportAICount = 5;
            }
        }
    }

    /// <summary>
    /// Raises difficulty by 0.01 every 2 seconds. Starting from 0.1, the cap of 5 police is reached
    /// at about 0.5, after roughly 80 seconds.
    /// </summary>
    IEnumerator increaseMaxPoliceCount() {
        while (true) {
            yield return new WaitForSeconds(2f);
            policeDifficulty += 0.01f;
            if (policeDifficulty > 1f) {
                policeDifficulty = 1f;
            }
            maxPoliceCount = Mathf.Clamp(Mathf.FloorToInt(policeDifficulty * 10f), 0, 5);
            // Re-arms a waiting timer while below the cap. A difficulty of 0.3 gives a delay of
            // 0.7 × 5 = 3.5 seconds.
            if (activePoliceCount < maxPoliceCount && nextPoliceSpawnTime == 0f) {
                nextPoliceSpawnTime = Time.time + (1f - policeDifficulty) * 5f;
            }
        }
    }

    void Update() {
        if (GameController.gameStatus != GameStatus.INGAME) {
            return;
        }

        // At most one normal car is placed per frame, and only after the spawn timer has passed.
        if (activeAI.Count < maxAICount && usableNormalAI.Count > 0 && Time.time > nextAISpawnTime) {
            bool suitable = true;
            int laneIndex = Random.Range(0, 4);
            int aiIndex = Random.Range(0, usableNormalAI.Count);

            // City levels take only normal cars of level 3 or higher. Another pick is drawn on the
            // next frame.
            if (ApplicationController.currentLevelType == LevelType.City && usableNormalAI[aiIndex].level < 3) {
                suitable = false;
            }

            if (suitable) {
                float distance = Random.Range(-100f, minSpawnDistance);

                // Cars slower than the player spawn ahead so the player catches them; faster ones
                // come from behind.
                if (usableNormalAI[aiIndex].topSpeed < carController.currentSpeed) {
                    distance += maxSpawnDistance;
                }

                if (isPositionSuitable(laneIndex, carController.carTransform.position.z + distance, usableNormalAI[aiIndex])) {
                    if (carController.currentSpeed > 0f && trafficSpeed > 0f) {
                        // The interval shortens as the player speeds up: at speed 100 it is 0.5,
                        // at 250 it is 0.2, and at 2000 it is held at the minimum of 0.03.
                        AISpawnInterval = Mathf.Clamp(50f / carController.currentSpeed, 0.03f, 0.5f);
                    } else {
                        AISpawnInterval = 1f;
                    }
                    // The timer advances only on a successful placement, so a rejected spot is
                    // retried on the next frame.
                    nextAISpawnTime = Time.time + AISpawnInterval;
                    placeCar(usableNormalAI[aiIndex], laneIndex, distance);
                }
            }
        }

        if (activeSportAICount < maxSportAICount && usableSportAI.Count > 0 && Time.time > nextSportAISpawnTime) {
            int laneIndex = Random.Range(0, 4);
            int aiIndex = Random.Range(0, usableSportAI.Count);
            float distance = Random.Range(-100f, minSpawnDistance);
            // Roughly a 20 percent chance that the sport car spawns ahead instead of behind.
            distance += Random.Range(0f, 1f) > 0.8f ? maxSpawnDistance : 0f;
            if (isPositionSuitable(laneIndex, carController.carTransform.position.z + distance, usableSportAI[aiIndex])) {
                // Each placed sport car delays the next one by 30 seconds.
                nextSportAISpawnTime = Time.time + 30f;
                activeSportAICount++;
                placeCar(usableSportAI[aiIndex], laneIndex, distance);
            }
        }

        if (policeActive && nextPoliceSpawnTime > 0f && Time.time > nextPoliceSpawnTime && activePoliceCount < maxPoliceCount && usablePoliceAI.Count > 0) {
            int laneIndex = Random.Range(0, 4);
            int aiIndex = Random.Range(0, usablePoliceAI.Count);
            bool suitable = true;
            int level = usablePoliceAI[aiIndex].level;

            // Difficulty bands gate police levels: below 0.2 only level 1; 0.2 to 0.4 levels 1 and
            // 2; 0.4 to 0.6 only level 2; 0.6 to 0.8 level 2 and up; 0.8 and above only level 3. A
            // pick of the wrong level waits for the next frame.
            if (policeDifficulty < 0.2f) {
                if (level != 1) {
                    suitable = false;
                }
            } else if (policeDifficulty >= 0.2f && policeDifficulty < 0.4f) {
                if (level > 2) {
                    suitable = false;
                }
            } else if (policeDifficulty >= 0.4f && policeDifficulty < 0.6f) {
                if (level != 2) {
                    suitable = false;
                }
            } else if (policeDifficulty >= 0.6f && policeDifficulty < 0.8f) {
                if (level < 2) {
                    suitable = false;
                }
            } else if (policeDifficulty >= 0.8f) {
                if (level != 3) {
                    suitable = false;
                }
            }

            if (suitable) {
                float distance = Random.Range(-100f, minSpawnDistance);
                // The first police car, or one slower than the player, spawns ahead.
                if (activePoliceCount < 1 || usablePoliceAI[aiIndex].speed < carController.currentSpeed) {
                    distance += maxSpawnDistance;
                }

                if (!isPositionSuitable(laneIndex, carController.carTransform.position.z + distance, usablePoliceAI[aiIndex])) {
                    // Returning ends Update, but this block comes last, so no other spawn is
                    // skipped.
                    return;
                }

                // Races re-arm the timer at once. Other modes set it to 0 and wait for the police
                // coroutine to re-arm it while below the cap.
                if (ApplicationController.currentGameType == GameType.Racing) {
                    nextPoliceSpawnTime = Time.time + (1f - policeDifficulty) * 5f;
                } else {
                    nextPoliceSpawnTime = 0f;
                }
                activePoliceCount++;
                usablePoliceAI[aiIndex].actionMode = true;
                usablePoliceAI[aiIndex].actionDifficulty = policeDifficulty;
                placeCar(usablePoliceAI[aiIndex], laneIndex, distance);
            }
        }
    }

    private void placeCar(AIController ai, int laneIndex, float distance) {
        // The car leaves its type's pool and joins activeAI; makeReusable reverses this.
        if (ai.type == AIType.POLICE) {
            usablePoliceAI.Remove(ai);
        } else if (ai.type == AIType.RACER) {
            usableRacerAI.Remove(ai);
        } else if (ai.type == AIType.SPORT) {
            usableSportAI.Remove(ai);
        } else {
            usableNormalAI.Remove(ai);
        }
        activeAI.Add(ai);

        ai.currentLaneIndex = laneIndex;
        ai.targetLaneIndex = laneIndex;
        // Cars above level 2 get up to 0.4 units of random sideways offset within the lane.
        ai.nextLanePosition = lanePositions[laneIndex] + (ai.level > 2 ? Random.Range(-0.4f, 0.4f) : 0f);
        ai.transform.position = new Vector3(ai.nextLanePosition, 0f, carController.carTransform.position.z + distance);

        bool twowayTraffic = false;
        // With right-hand traffic lanes 0 and 1 count as oncoming; otherwise lanes 2 and 3 do.
        if (DataController.instance.trafficDirRight && laneIndex < 2) {
            twowayTraffic = true;
        }
        if (!DataController.instance.trafficDirRight && laneIndex > 1) {
            twowayTraffic = true;
        }
        // Only two-way roads have oncoming traffic. Such cars run at 0.4 of the traffic speed, for
        // example 0.8 becomes 0.32.
        if (ApplicationController.currentLaneType == LaneType.Twoway && twowayTraffic) {
            ai.trafficSpeed = trafficSpeed * 0.4f;
            ai.trafficMobility = trafficMobility;
            ai.setProperties(false);
        } else {
            if (ai.type == AIType.SPORT) {
                // Sport cars run at a traffic speed between 0.7 and 1 with doubled mobility capped
                // at 1, so a mobility of 0.6 becomes 1.
                ai.trafficSpeed = Mathf.Clamp(trafficSpeed, 0.7f, 1f);
                ai.trafficMobility = Mathf.Clamp01(trafficMobility * 2f);
            } else {
                ai.trafficSpeed = trafficSpeed;
                ai.trafficMobility = trafficMobility;
            }
            ai.setProperties(true);
        }

        // Crash and light state are cleared before the car is marked active.
        resetAI(ai);
        ai.isActive = true;
    }

    /// <summary>
    /// Clears crash, blink and score state, turns stop and signal lights off and re-enables every
    /// renderer, making a pooled car look new.
    /// </summary>
    private void resetAI(AIController ai) {
        ai.isCrashed = false;
        ai.yRotation = 0f;
        ai.currentBlinkDuration = 0f;
        ai.totalBlinkDuration = 0f;
        ai.canGiveScore = true;
        ai.switchStops(false);
        ai.switchSignals(false);
        int numberOfObjectRenderers = ai.renderers.Length;
        for (int i = 0; i < numberOfObjectRenderers; i++) {
            ai.renderers[i].enabled = true;
        }
    }

    public bool getNextCar(AIController thisCar, out float positionZ, out float speed, out bool isPolice) {
        int laneIndex = thisCar.currentLaneIndex;
        float thisCarPositionZ = thisCar.aiTransform.position.z;
        float minDistance = float.MaxValue;
        AIController minAI = null;
        float aiPositionZ = 0f;
        for (int i = 0; i < activeAI.Count; i++) {
            if (activeAI[i].currentLaneIndex == laneIndex) {
                aiPositionZ = activeAI[i].aiTransform.position.z;
                if (thisCar.isSameDirection) {
                    // A car going the player's way looks for the closest car at a higher z; an
                    // oncoming car looks toward a lower z.
                    if (aiPositionZ > thisCarPositionZ && aiPositionZ - thisCarPositionZ < minDistance) {
                        minDistance = (aiPositionZ - thisCarPositionZ);
                        minAI = activeAI[i];
                    }
                } else {
                    if (aiPositionZ < thisCarPositionZ && thisCarPositionZ - aiPositionZ < minDistance) {
                        minDistance = (thisCarPositionZ - aiPositionZ);
                        minAI = activeAI[i];
                    }
                }
            }
        }
        // The player counts only for same-direction cars, and only when strictly closer than the
        // nearest AI car ahead.
        if (carController.currentLaneIndex == laneIndex && thisCar.isSameDirection && carController.getPosition().z > thisCarPositionZ && carController.getPosition().z - thisCarPositionZ < minDistance) {
            // Returns the rear bumper z of the car ahead, not its centre.
            positionZ = carController.getPosition().z - carController.halfLength;
            speed = carController.currentSpeed;
            isPolice = false;
            return true;
        }
        if (minAI != null) {
            positionZ = minAI.aiTransform.position.z - minAI.halfLength;
            speed = minAI.speed;
            isPolice = (minAI.type == AIType.POLICE);
            return true;
        }
        positionZ = 0f;
        speed = 0f;
        isPolice = false;
        // Returns false with zeroed outputs when nothing is ahead in the lane.
        return false;
    }

    public bool getAICarInArea(int laneIndex, AIController aiCar, out float speed, out float distance) {
        // The check window runs from 1 unit behind aiCar's rear to 1 unit past its front. It is
        // stretched backwards by how much faster the other car is and forwards by how much faster
        // aiCar is, each by up to 200. For example, a car at z 100 with a half length of 2 checks
        // 97 to 103, and a car behind that is 10 faster stretches the rear bound to 87.
        float aiPositionZ = aiCar.positionZ + aiCar.halfLength;
        float aiPositionZ2 = aiCar.positionZ - aiCar.halfLength;
        float checkPositionZ = aiPositionZ2 - 1f;
        float checkPositionZ2 = aiPositionZ + 1f;
        float aiPositionZ3 = 0f;
        float aiPositionZ4 = 0f;
        float minDistanceSpeed = float.MaxValue;
        float minDistance = float.MaxValue;
        bool clearArea = true;
        float speedDifference;
        float speedDifference2;
        for (int i = 0; i < activeAI.Count; i++) {
            if (activeAI[i].currentLaneIndex == laneIndex) {
                speedDifference = Mathf.Clamp(activeAI[i].speed - aiCar.speed, 0f, 200f);
                speedDifference2 = Mathf.Clamp(aiCar.speed - activeAI[i].speed, 0f, 200f);
                aiPositionZ3 = activeAI[i].transform.position.z + activeAI[i].halfLength;
                aiPositionZ4 = activeAI[i].transform.position.z - activeAI[i].halfLength;
                if (aiPositionZ3 >= checkPositionZ - speedDifference && aiPositionZ4 <= checkPositionZ2 + speedDifference2) {
                    clearArea = false;
                    break;
                }
                // minDistance holds the lowest rear bumper z ahead of aiCar, a position rather
                // than a gap, and it is returned as distance.
                if (aiPositionZ4 > aiPositionZ && aiPositionZ4 < minDistance) {
                    minDistance = aiPositionZ4;
                    minDistanceSpeed = activeAI[i].speed;
                }
            }
        }
        // Police cars ignore the player here when judging a lane change.
        if (carController.currentLaneIndex == laneIndex && aiCar.type != AIType.POLICE) {
            speedDifference = Mathf.Clamp(carController.currentSpeed - aiCar.speed, 0f, 200f);
            speedDifference2 = Mathf.Clamp(aiCar.speed - carController.currentSpeed, 0f, 200f);
            aiPositionZ3 = carController.getPosition().z + carController.halfLength;
            aiPositionZ4 = carController.getPosition().z - carController.halfLength;
            if (aiPositionZ3 >= checkPositionZ - speedDifference && aiPositionZ4 <= checkPositionZ2 + speedDifference2) {
                clearArea = false;
            } else if (aiPositionZ4 > aiPositionZ && aiPositionZ4 < minDistance) {
                minDistance = aiPositionZ4;
                minDistanceSpeed = carController.currentSpeed;
            }
        }
        if (clearArea) {
            // When the lane is clear and nothing is ahead, both outputs stay at float.MaxValue.
            distance = minDistance;
            speed = minDistanceSpeed;
            return true;
        }
        speed = 0f;
        distance = 0f;
        return false;
    }

    public bool checkLaneAvailable(int laneIndex, AIController aiCar) {
        // Same overlap test as getAICarInArea but without the speed stretch, and the player always
        // counts.
        float checkAreaZ = aiCar.positionZ + aiCar.halfLength;
        float checkAreaZ2 = aiCar.positionZ - aiCar.halfLength;
        float checkDownZ = checkAreaZ2 - 1f;
        float checkUpZ = checkAreaZ + 1f;
        float aiCarZ = 0f;
        float aiCarZ2 = 0f;
        bool available = true;
        for (int i = 0; i < activeAI.Count; i++) {
            if (activeAI[i].currentLaneIndex == laneIndex) {
                aiCarZ = activeAI[i].transform.position.z + activeAI[i].halfLength;
                aiCarZ2 = activeAI[i].transform.position.z - activeAI[i].halfLength;
                if (aiCarZ >= checkDownZ && aiCarZ2 <= checkUpZ) {
                    available = false;
                    break;
                }
            }
        }
        if (carController.currentLaneIndex == laneIndex) {
            aiCarZ = carController.getPosition().z + carController.halfLength;
            aiCarZ2 = carController.getPosition().z - carController.halfLength;
            if (aiCarZ >= checkDownZ && aiCarZ2 <= checkUpZ) {
                available = false;
            }
        }

        return available;
    }

    /// <summary>
    /// Returns the gap to the nearest police car at or behind the player, 100 if none is closer.
    /// Police of every level are counted regardless of distance.
    /// </summary>
    public float getPoliceDistance(out int level1Count, out int level2Count, out int level3Count) {
        level1Count = level2Count = level3Count = 0;

        float policeDistance = 100f;
        for (int i = 0; i < activeAI.Count; i++) {
            if (activeAI[i].type == AIType.POLICE) {
                float distanceDiff = carController.carTransform.position.z - activeAI[i].transform.position.z;
                if (distanceDiff >= 0f && distanceDiff < policeDistance) {
                    policeDistance = distanceDiff;
                }

                if (activeAI[i].level == 1) {
                    level1Count++;
                } else if (activeAI[i].level == 2) {
                    level2Count++;
                } else if (activeAI[i].level == 3) {
                    level3Count++;
                }
            }
        }

        return policeDistance;
    }

    /// <summary>
    /// Rejects a spot whose length, widened by 50 units each way, overlaps any active car in the
    /// lane. For example, with half lengths of 2 and a car at z 100, centres from 46 to 154 are
    /// refused. The player's car is not checked.
    /// </summary>
    private bool isPositionSuitable(int laneIndex, float positionZ, AIController ai) {
        float halfLength = ai.halfLength;

        for (int i = 0; i < activeAI.Count; i++) {
            float length2 = activeAI[i].halfLength;
            if (activeAI[i].currentLaneIndex == laneIndex) {
                float positionZ2 = activeAI[i].aiTransform.position.z;
                float safeDistance = 50f;
                if ((positionZ - halfLength) <= (positionZ2 + length2 + safeDistance)
                   && (positionZ + halfLength) >= (positionZ2 - length2 - safeDistance)) {
                    return false;
                }
            }
        }
        return true;
    }

    public virtual void makeReusable(AIController ai) {
        ai.resetAI();
        activeAI.Remove(ai);
        if (ai.type == AIType.POLICE) {
            // A police car leaving play counts as eliminated only in police games and only while
            // some were counted as active.
            if (ApplicationController.currentGameType == GameType.Police && activePoliceCount > 0) {
                GameController.eliminatedPolice++;
            }
            activePoliceCount = Mathf.Max(activePoliceCount - 1, 0);
            usablePoliceAI.Add(ai);
        } else if (ai.type == AIType.RACER) {
            usableRacerAI.Add(ai);
        } else if (ai.type == AIType.SPORT) {
            activeSportAICount = Mathf.Max(activeSportAICount - 1, 0);
            usableSportAI.Add(ai);
        } else {
            usableNormalAI.Add(ai);
        }
    }

    /// <summary>
    /// Keeps siren audio in step with the effects volume for every child, pooled or active.
    /// </summary>
    void sfxVolumeChanged(float volume) {
        for (int i = 0; i < this.transform.childCount; i++) {
            AIController ai = this.transform.GetChild(i).GetComponent<AIController>();
            if (ai.sirenLights != null) {
                ai.sirenLights.audio.enabled = volume > 0f;
            }
        }
    }

    private void OnEnable() {
        // Subscribes only while enabled, so hidden traffic does not receive volume changes.
        DataController.sfxVolumeChanged += sfxVolumeChanged;
    }

    private void OnDisable() {
        DataController.sfxVolumeChanged -= sfxVolumeChanged;
    }
}
