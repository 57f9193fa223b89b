/*
 * Runs the two-racer race HUD and the results screen for multiplayer races. Start disables the
 * component outside multiplayer; otherwise it caches the camera and both car controllers, and
 * SetPlayers clones a list row, a screen cursor and a progress point for each racer, with index 0
 * the player and 1 the opponent. Each Update ranks both racers by getDistance, reorders the rows,
 * moves the progress points and shows a cursor over the opponent when it is just ahead. When the
 * player crosses the target distance, endRacing fixes final positions and isWin, then hands off to
 * GameController. displayRaceEnd, after a delay, saves the result and any recording, fills the
 * result cards, and starts the end animation.
 */
using UnityEngine;
using I2.Loc;
using System;
using System.Linq;
using UnityEngine.UI;

public class MultiPlayerUIController : MonoBehaviour
{
	/// <summary>
	/// Width, in UI units, that a progress point travels from start to finish: 500 of 1000 distance
	/// units puts it at x = 127, the value also used as the bar's centre.
	/// </summary>
	private const float progressBarSize = 254;

	[Header("Race End UI")]
	public GameObject raceEndContainer;
	public GameObject particles;
	public GameObject winnerLabel;
	public GameObject loserLabel;
	public GameObject vsGO;
	public GameObject racersGO;
	public GameObject[] raceResults;
	public Sprite[] numberSprites;
	public Sprite starSprite;

	[Header("Racing UI")]
	public GameObject racingContainer;
	public GameObject racingProgress;
	public GameObject racerCursor;
	public GameObject listItem;
	public GameObject progressPoint;
	public RectTransform progressBar;
	public Text titleLabel;
	public Text playerPosition;
    public Sprite playerPointer;

	/// <summary>
	/// Static, so it is shared by every instance and kept across scene reloads until endRacing sets
	/// it again; displayRaceEndDelayed reads it.
	/// </summary>
	[HideInInspector] public static bool isWin = false;
	private RacerCursor[] racerCursors;
	private float totalRaceDistance;
	private float playerDistance;

	private float raceTime;
	private float raceTimer;
	private float bonusTime;
	private float bonusTimer;
	private Camera mainCamera;

	private CarController carController;
	private CarController opponentController;
	private static MultiPlayerUIController _instance;

	public static bool isOpen
	{
		get { return instance.raceEndContainer.activeSelf ; }
	}
		
	/// <summary>
	/// Finds the controller in the scene on first use if Start has not assigned it yet.
	/// </summary>
	public static MultiPlayerUIController instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MultiPlayerUIController)FindObjectOfType(typeof(MultiPlayerUIController));
			}
			return _instance;
		}
	}

	void Start()
	{
		// Assigned before the game-type check, so instance resolves to this object even when it
		// disables itself.
		_instance = this;

		// only active for multiplayer games
		if (ApplicationController.currentGameType != GameType.Multiplayer)
		{
			// With the component disabled, Update never runs and racerCursors stays null.
			this.enabled = false;
			return;
		}
		mainCamera = Camera.main;
		carController = GameController.carController;
		opponentController = GameController.opponentController;
		racingContainer.SetActive(true);
		SetPlayers();
	}

	void SetPlayers()
	{
		// Index 0 is always the player and index 1 the opponent; getRacePosition maps those
		// indexes to carController and opponentController.
		racerCursors = new RacerCursor[2];
		// Each pass clones the row, cursor and point templates and parents the clones beside them;
		// the templates are hidden after the loop so only the clones show.
		for (int i = racerCursors.Length - 1; i >= 0; i--)
		{
			GameObject rowObject = Instantiate(listItem) as GameObject;
			rowObject.transform.SetParent(listItem.transform.parent);
			rowObject.transform.localScale = Vector3.one;
			rowObject.SetActive(true);

			GameObject cursorObject = Instantiate(racerCursor) as GameObject;
			cursorObject.transform.SetParent(racerCursor.transform.parent);
			cursorObject.transform.localScale = Vector3.one;
			cursorObject.SetActive(true);

			GameObject pointObject = Instantiate(progressPoint) as GameObject;
			pointObject.transform.SetParent(progressPoint.transform.parent);
			pointObject.transform.localScale = Vector3.one;
			pointObject.transform.localPosition = Vector3.zero;
			pointObject.SetActive(true);

			racerCursors[i] = new RacerCursor()
			{
				id = i
			};
			if (i == 0)
			{
				RacerData racerData = RacingController.instance.getPlayerData();

				racerCursors[i].label = RacerLabels.Player;
				racerCursors[i].name = racerData.avatar.name;

				GetChild.Text(rowObject, "name").color = GameColors.racePlayerColor;
				GetChild.Text(rowObject, "position").color = GameColors.racePlayerColor;
				GetChild.Image(rowObject, "left_bg").color = GameColors.racePlayerColor;
				GetChild.Image(rowObject, "right_bg").color = GameColors.racePlayerColor;

				GetChild.Image(rowObject, "photo").sprite = racerData.avatar.photo;
				rowObject.GetComponent<LayoutElement>().preferredWidth = 350;

                pointObject.GetComponent<Image>().sprite = playerPointer;
                pointObject.GetComponent<Image>().SetNativeSize();
                pointObject.GetComponent<Image>().color = GameColors.racePlayerColor;
            }
			else
			{
				racerCursors[i].label = RacerLabels.Racer1;
				racerCursors[i].name = MultiplayerConnection.GameData.Opponent.Name;
				GetChild.Text(rowObject, "position").text = (i + 1).ToString();
			}
			GetChild.Text(rowObject, "name").text = racerCursors[i].name;

			racerCursors[i].cursorGroup = cursorObject.GetComponent<CanvasGroup>();
			racerCursors[i].cursorRect = cursorObject.GetComponent<RectTransform>();
			racerCursors[i].listRect = rowObject.GetComponent<RectTransform>();

			racerCursors[i].listFlag = GetChild.Object(rowObject, "flag");
			racerCursors[i].listCross = GetChild.Object(rowObject, "cross");
			racerCursors[i].listPos = GetChild.Text(rowObject, "position");
			racerCursors[i].progressPoint = pointObject.GetComponent<RectTransform>();

			// Starting labels before the first ranking: the player (i = 0) shows 2 - 0 = 2 and the
			// opponent shows 1.
			racerCursors[i].listPos.text = (racerCursors.Length - i).ToString();
		}
		titleLabel.text = ScriptLocalization.multiplayer;

		listItem.SetActive(false);
		racerCursor.SetActive(false);
		progressPoint.SetActive(false);
		racingProgress.SetActive(true);
		progressBar.anchoredPosition = new Vector2(0, 180);

		// resetRace walks racerCursors, so it can run only after this loop has filled the array.
		resetRace();
		GGAnalytics.instance.SendDesignEvent("MultiPlayer:" + ApplicationController.currentLevelType + ":Started", 1);
	}

	public void resetRace()
	{
		playerPosition.text = "0";
		// The selected room's target distance; 0 switches UpdateCursor to the relative layout that
		// centres the player on the bar.
		totalRaceDistance = MultiplayerConnection.SelectedRoomType.TargetDistance;

		for (int i = racerCursors.Length - 1; i >= 0; i--)
		{
			racerCursors[i].raceEnded = false;
			racerCursors[i].eliminated = false;
			// A finalPos of 0 means not yet placed; getRacePosition skips positions already held,
			// and since ranks start at 1 a 0 never blocks one.
			racerCursors[i].finalPos = 0;
			racerCursors[i].finalTime = 0;

			// Parks the screen cursor far off-screen until UpdateCursor anchors it over the
			// opponent.
			racerCursors[i].cursorRect.anchoredPosition = new Vector3(0, -5000, 0);
			racerCursors[i].listCross.SetActive(false);
			racerCursors[i].listFlag.SetActive(false);
			racerCursors[i].progressPoint.gameObject.SetActive(true);
			racerCursors[i].cursorRect.gameObject.SetActive(true);

			// reset colors
			if (racerCursors[i].label == RacerLabels.Player)
			{
				GetChild.Text(racerCursors[i].listRect.gameObject, "name").color = GameColors.racePlayerColor;
				GetChild.Text(racerCursors[i].listRect.gameObject, "position").color = GameColors.racePlayerColor;
				GetChild.Image(racerCursors[i].listRect.gameObject, "left_bg").color = GameColors.racePlayerColor;
				GetChild.Image(racerCursors[i].listRect.gameObject, "right_bg").color = GameColors.racePlayerColor;
			}
			else
			{
				GetChild.Text(racerCursors[i].listRect.gameObject, "name").color = Color.white;
				GetChild.Text(racerCursors[i].listRect.gameObject, "position").color = Color.white;
				GetChild.Image(racerCursors[i].listRect.gameObject, "left_bg").color = Color.white;
				GetChild.Image(racerCursors[i].listRect.gameObject, "right_bg").color = Color.white;
			}
		}
	}

	void Update()
	{
		UpdateRacerCursors();
	}

	private void UpdateRacerCursors()
	{
		// Once the player has finished, the HUD position text is left frozen at its last value.
		if (!racerCursors[0].raceEnded)
		{
			playerPosition.text = getRacePosition(0).ToString();
		}
		for (int i = 0; i < racerCursors.Length; i++)
		{
			if (!racerCursors[i].raceEnded)
			{
				int racePos = getRacePosition(i);
				UpdateCursor(racerCursors[i], racePos);
			}
		}
	}

	private void UpdateCursor(RacerCursor racerCursor, int racePos)
	{
		// update table position
		if (GameController.gameStatus == GameStatus.INGAME)
		{
			racerCursor.listPos.text = racePos.ToString();
			racerCursor.listRect.SetSiblingIndex(racePos - 1);
		}

		// Update progress bar
		float distance;
		if (racerCursor.label == RacerLabels.Player)
		{
			distance = carController.getDistance();
			// Index 0 is processed first in UpdateRacerCursors, so the opponent's dif in the same
			// frame uses this frame's player distance.
			playerDistance = distance;
		}
		else
		{
			distance = opponentController.getDistance();
		}
		// Crossing the distance only ends the whole race for the player; racerReachedFinish just
		// marks the opponent as done.
		if (!racerCursor.raceEnded && distance >= totalRaceDistance)
		{
			racerReachedFinish(racerCursor);
		}
		float dif = distance - playerDistance;
		Vector3 progressPos = racerCursor.progressPoint.localPosition;
		// With a target distance, x scales linearly: 750 of 1000 gives 254 × 0.75 = 190.5.
		if (totalRaceDistance > 0)
		{
			progressPos.x = progressBarSize * (distance / totalRaceDistance);
		}
		else if (racerCursor.label == RacerLabels.Player)
		{
			progressPos.x = 127;
		}
		else if (dif > -0.5f && dif < 0.5f)
		{
			racerCursor.progressPoint.gameObject.SetActive(true);
			progressPos.x = progressBarSize * (0.5f + (distance - playerDistance));
		}
		else
		{
			racerCursor.progressPoint.gameObject.SetActive(false);
		}
		racerCursor.progressPoint.localPosition = progressPos;

		// Update on screen cursor
		if (racerCursor.label == RacerLabels.Player || dif < 0f || dif > 0.15f)
		{
			racerCursor.cursorGroup.alpha = 0f;
			return;
		}
		// Projects a point 2 units above the opponent's car; x is clamped so the cursor stays at
		// the screen edge, while y is not clamped.
		Vector3 targetViewportPosition = mainCamera.WorldToViewportPoint(opponentController.carTransform.position + new Vector3(0, 2, 0));
		targetViewportPosition.x = Mathf.Clamp(targetViewportPosition.x, 0, 1);

		racerCursor.cursorRect.anchorMin = targetViewportPosition;
		racerCursor.cursorRect.anchorMax = targetViewportPosition;

		// Size and fade follow 30 / viewport depth: at 60 units both are 0.5, at 30 units or
		// nearer alpha is 1 and scale is capped at 0.9, and behind the camera the negative depth
		// clamps to 0, which hides it.
		float distanceToScreen = Mathf.Clamp(30 / targetViewportPosition.z, 0, 1);
		racerCursor.cursorRect.localScale = Vector3.one * Mathf.Clamp(distanceToScreen, 0, 0.9f);
		racerCursor.cursorGroup.alpha = distanceToScreen;

		// Rotation beyond 45° from upright lifts the cursor by sin(angle - 45°) × 45: a z rotation
		// of 90° gives sin 45° × 45 ≈ 31.8.
		float angleToFacingCenter = Mathf.Max((Mathf.Abs(Mathf.DeltaAngle(racerCursor.cursorRect.localEulerAngles.z, 0)) - 45f), 0);
		racerCursor.cursorRect.anchoredPosition = new Vector3(0, Mathf.Sin(angleToFacingCenter * Mathf.Deg2Rad) * 45, 0);
	}

	private void racerReachedFinish(RacerCursor racerCursor)
	{
		// The guard keeps the first finish time and position; endRacing later skips racers already
		// marked as ended.
		if (!racerCursor.raceEnded)
		{
			racerCursor.finalTime = GameController.gameTime;
			racerCursor.finalPos = getRacePosition(racerCursor.id);
			racerCursor.raceEnded = true;

			racerCursor.listFlag.SetActive(true);
			racerCursor.cursorRect.gameObject.SetActive(false);

			if (racerCursor.label == RacerLabels.Player)
			{
				// Only the player's own finish ends the race, through endRacing with
				// RaceState.None.
				endRacingDelayed();
			}
		}
	}
	private void endRacingDelayed()
	{
        // These three wrappers differ only in the state they pass, and each calls endRacing right
        // away.
        endRacing(RaceState.None);
    }
    private void winRacingDelayed()
    {
        endRacing(RaceState.Win);
    }
    public void lostRacingDelayed()
	{
        endRacing(RaceState.Lost);
    }
    public void endRacing(RaceState state)
    {
		// Any racer still running is placed from current distances. Index 0 is handled first, so
		// the opponent's rank then skips the position the player has just taken.
		for (int i = 0; i < racerCursors.Length; i++)
		{
			if (!racerCursors[i].raceEnded)
			{
				racerCursors[i].finalPos = getRacePosition(racerCursors[i].id);
				racerCursors[i].raceEnded = true;

				racerCursors[i].listFlag.SetActive(true);
				racerCursors[i].cursorRect.gameObject.SetActive(false);

				if (racerCursors[i].label == RacerLabels.Player)
				{
					racerCursors[i].finalTime = GameController.multiplayerSelfFinishTime;
				}
				else
				{
					racerCursors[i].finalTime = GameController.multiplayerOpponentFinishTime;
				}
			}
		}
        if (state == RaceState.Win)
        {
            isWin = true;
        }
        else if (state == RaceState.Lost)
        {
            isWin = false;
        }
        else
        {
            // With no forced state, the player wins only by holding final position 1.
            isWin = false;
            for (int i = 0; i < racerCursors.Length; i++)
            {
                RacerCursor pos = getRacerCursorForFinalPosition(i + 1);
                if (pos.label == RacerLabels.Player && pos.finalPos == 1)
                {
                    isWin = true;
                }

            }
        }
		// The analytics event is suffixed :Won or :Lose from the isWin just decided.
		GameController.instance.displayRaceEnd(false);
		string raceWon = isWin ? ":Won" : ":Lose";
		GGAnalytics.instance.SendDesignEvent("MultiPlayer:" + ApplicationController.currentLevelType + raceWon, 1);
	}

	#region raceEnd
	public void displayRaceEnd()
	{
		// Invoke calls by method name after 1 second, so renaming displayRaceEndDelayed stops it
		// being called, without any compile error.
		Invoke("displayRaceEndDelayed", 1f);
	}

	public void displayRaceEndDelayed()
	{
		// Send score and replay
		if (isWin)
        {
            // Every win raises the total; a per-map counter is raised only for the four level
            // types listed.
            DataController.instance.wins++;

            if (ApplicationController.currentLevelType == LevelType.City)
            {
                DataController.instance.multiplayerMap1WonCount++;
            }
            else if (ApplicationController.currentLevelType == LevelType.Desert)
            {
                DataController.instance.multiplayerMap2WonCount++;
            }
            else if (ApplicationController.currentLevelType == LevelType.Winter)
            {
                DataController.instance.multiplayerMap3WonCount++;
            }
            else if (ApplicationController.currentLevelType == LevelType.Village)
            {
                DataController.instance.multiplayerMap4WonCount++;
            }
        }

		if (GameController.isRecording)
		{
			// The byte count is the element count × 4 and the copy is a raw block copy, so each
			// element is taken as 4 bytes; MultiplayerData reads the result back as 20-byte
			// position records.
			byte[] m_positions = new byte[GameController.multiplayerDataCar.ToArray().Length * 4];
			Buffer.BlockCopy(GameController.multiplayerDataCar.ToArray(), 0, m_positions, 0, m_positions.Length);

			byte[] m_events = new byte[GameController.multiplayerDataEvents.ToArray().Length * IngameData.LENGTH];
			for (int i = 0; i < GameController.multiplayerDataEvents.Count; i++)
			{
				// Events are packed back to back at i × LENGTH: 3 events fill bytes 0–32 of a
				// 33-byte array.
				Buffer.BlockCopy(GameController.multiplayerDataEvents[i].Serialize(), 0, m_events, i * IngameData.LENGTH, IngameData.LENGTH);
			}
			MultiplayerConnection.Instance.SaveGame(m_positions, m_events, isWin, true);
			GameController.isRecording = false;
		}
		else
		{
			// Without a recording, null streams are saved, which MultiplayerData treats as having
			// no events.
			MultiplayerConnection.Instance.SaveGame(null, null, isWin, true);
		}

		CarData myCar = ApplicationController.getCarWithModel(MultiplayerConnection.CarData.CarModel);
		CarData opponentCar = ApplicationController.getCarWithModel(MultiplayerConnection.OpponentCarData.CarModel);

        for (int i = 0; i < raceResults.Length; i++)
        {
            raceResults[i].SetActive(false);
        }

        // Result card i shows racer i, so card 0 is the player and raceResults needs at least two
        // entries.
        for (int i = 0; i < racerCursors.Length; i++)
		{
			RacerCursor racerCursor = racerCursors[i];
			raceResults[i].SetActive(true);
			if (racerCursor.label == RacerLabels.Player)
			{
				RacerData playerData = RacingController.instance.getPlayerData();

				//Profile Pic
				GetChild.Image(raceResults[i], "photo").sprite = playerData.avatar.avatar;
				//Player name
				GetChild.Text(raceResults[i], "name").text = playerData.avatar.name;
				//race pos
				GetChild.Image(raceResults[i], "number").sprite = numberSprites[racerCursor.finalPos - 1];
				GetChild.Image(raceResults[i], "number").SetNativeSize();
				//finishTime
				GetChild.Text(raceResults[i], "time").text = timeToString(racerCursor.finalTime, false);

				//star
				GetChild.Image(raceResults[i], "info", "stars").sprite = starSprite;
				GetChild.Image(raceResults[i], "info", "stars").SetNativeSize();

				//flag and level
				GetChild.Image(raceResults[i], "info", "flag").sprite = playerData.avatar.flag;
				GetChild.Text(raceResults[i], "info", "level").text = ScriptLocalization.Level + " " + DataController.instance.playerLevel;

				//car
				GetChild.RawImage(raceResults[i], "car").texture = ApplicationController.playerCarPhoto;
				//pr
				GetChild.Text(raceResults[i], "pr").text = carController.carData.currentPR.ToString();


				// highlight on winner / loser
				GetChild.Object(raceResults[i], "youwin").SetActive(isWin);
				GetChild.Object(raceResults[i], "youlose").SetActive(!isWin);

				//yellow or red
				if (isWin)
				{
                    GetChild.Image(raceResults[i], "numberbg").color = GameColors.racerWinnerColors;
                    GetChild.Image(raceResults[i], "frame").color = GameColors.racerWinnerColors;
                    GetChild.Object(raceResults[i], "frame").SetActive(false);
                }
                else
                {
                    GetChild.Image(raceResults[i], "numberbg").color = GameColors.racerLoserColors;
                    GetChild.Image(raceResults[i], "frame").color = GameColors.racerLoserColors;
                    GetChild.Object(raceResults[i], "frame").SetActive(true);
                    
				}
			}
			else
			{
                //name
                GetChild.Text(raceResults[i], "name").text = MultiplayerConnection.GameData.Opponent.Name;
                //race pos
                GetChild.Image(raceResults[i], "number").sprite = numberSprites[racerCursor.finalPos - 1];
                GetChild.Image(raceResults[i], "number").SetNativeSize();
                //finishTime
                GetChild.Text(raceResults[i], "time").text = timeToString(racerCursor.finalTime, false);

				//flagandlevel
				GetChild.Image(raceResults[i], "info", "flag").sprite =
				ApplicationController.instance.getCountryFromCode(MultiplayerConnection.GameData.Opponent.Country).flag;
				GetChild.Text(raceResults[i], "info", "level").text =
					ScriptLocalization.Level + " " + MultiplayerConnection.GameData.Opponent.Level;

				//car
				GetChild.RawImage(raceResults[i], "car").texture = MultiplayerConnection.OpponentCarPicture;
				//pr
				GetChild.Text(raceResults[i], "pr").text =
					MultiplayerConnection.GameData.Opponent.CarData.CarPR.ToString();
			}

			//Order racers
			if (racerCursor.finalPos == 1)
			{
                //highlight
                GetChild.Object(raceResults[i], "glow").SetActive(racerCursors.Length > 1 ? true : isWin);
				// racerCursors always has two entries here, so the winner's glow and frame are
				// always shown.
				GetChild.Object(raceResults[i], "frame").SetActive(racerCursors.Length > 1 ? true : isWin);
                GetChild.Image(raceResults[i], "frame").color = GameColors.racerWinnerColors;
                GetChild.Image(raceResults[i], "numberbg").color = GameColors.racerWinnerColors;

                //resize
                raceResults[i].transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
			}
			else
			{
				GetChild.Object(raceResults[i], "glow").SetActive(false);
                //we are losers
                GetChild.Object(raceResults[i], "frame").SetActive(racerCursor.label == RacerLabels.Player && !isWin);
                //color
                GetChild.Image(raceResults[i], "frame").color = GameColors.racerLoserColors;
                GetChild.Image(raceResults[i], "numberbg").color = GameColors.racerLoserColors;

                raceResults[i].transform.localScale = new Vector3(1f, 1f, 1f);
			}
		}
        vsGO.SetActive(racerCursors.Length == 2);
        particles.SetActive(isWin);
        winnerLabel.SetActive(isWin);
        loserLabel.SetActive(!isWin);

        raceEndContainer.SetActive(true);
        // Another 0.5 s delay by method name before the end animation plays, traffic is hidden and
        // the player's car is stopped.
        Invoke("enableRaceEndMenus", 0.5f);
    }

    public void enableRaceEndMenus()
    {
        raceEndContainer.GetComponent<Animator>().Play("raceEnd");
        TrafficController.hideTraffic();
        carController.stopCar();

    }

	/// <summary>
	/// Returns the first racer holding the given final position, or null if none holds it.
	/// </summary>
	private RacerCursor getRacerCursorForFinalPosition(int position)
	{
		for (int i = 0; i < racerCursors.Length; i++)
		{
			if (racerCursors[i].finalPos == position)
			{
				return racerCursors[i];
			}
		}
		return null;
	}

	public void buttonContinueClicked()
	{
        //Hide Menus
        raceEndContainer.transform.FindChild("racers").GetComponent<CanvasGroup>().alpha = 0f;
        raceEndContainer.transform.FindChild("clickArea").gameObject.SetActive(false);

		raceEndContainer.SetActive(false);

        GameController.instance.displayGameOver();
    }
    #endregion

    /// <summary>
    /// The rank is 1 plus the number of other racers strictly farther along, so a tie shares the
    /// better rank. It then moves past any position already held as a finalPos. For example, if the
    /// player finished first and the opponent later passes the player's distance, the opponent's
    /// raw rank of 1 is taken and becomes 2.
    /// </summary>
    private int getRacePosition(int racerIndex)
	{
		int position = 1;
		float distance = 0f;
		float otherDistance = 0f;

		distance = racerIndex == 0 ? carController.getDistance() : opponentController.getDistance();

		for (int i = 0; i < racerCursors.Length; i++)
		{
			otherDistance = i == 0 ? carController.getDistance() : opponentController.getDistance();
			if (i != racerIndex && distance < otherDistance)
			{
				position++;
			}
		}

		bool positionTaken = true;
		while (positionTaken)
		{
			positionTaken = false;
			for (int i = 0; i < racerCursors.Length; i++)
			{
				if (position == racerCursors[i].finalPos)
				{
					position++;
					positionTaken = true;
					break;
				}
			}
		}

		return position;
	}

	private int getActiveRacerCount()
	{
		int count = 0;
		for (int i = 0; i < racerCursors.Length; i++)
		{
			if (!racerCursors[i].raceEnded)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Formats minutes:seconds:hundredths from the TimeSpan components: 83.5 s is 83500 ms, which
	/// gives "01:23:50". Whole hours are not shown.
	/// </summary>
	public string timeToString(float time, bool showZero = true)
	{
		if (time > 0 || showZero)
		{
			TimeSpan t = TimeSpan.FromMilliseconds((double)(time * 1000));
			return string.Format("{0:00}:{1:00}:{2:00}", t.Minutes, t.Seconds, t.Milliseconds / 10);
		}
		return "--:--:--";
	}
}
