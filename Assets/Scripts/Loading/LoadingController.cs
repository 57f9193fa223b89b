/*
 * Shows and hides a loading screen in two forms: a plain loading panel, or a race panel filled
 * with details of the player and their opponents. Callers use the static display and hide methods,
 * which reach the scene's controller through the lazily found instance. A race display first runs
 * setRacers, which reads the current race from RacingController and, online, the opponent from
 * MultiplayerConnection, then renders car textures through MultiPlayerRenderCamera. RacerLoadingUI
 * groups the widgets of one racer card.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class LoadingController : MonoBehaviour
{
    public GameObject loadingContainer;
    public GameObject racingContainer;
    public GameObject flagContainer;

    public GameObject vsContainer;

    static LoadingController _instance;
    public Text prize;
    public Text title;
    public Text comment;
    public Sprite star;

    public RawImage playerCar;
    public RawImage opponentCar;

    public RacerLoadingUI player;
    public RacerLoadingUI opponent;

    public RacerLoadingUI[] racers;

    /// <summary>
    /// True while either the plain or the race panel is active; the flag panel does not count.
    /// </summary>
    public static bool isOpen { get { return instance.loadingContainer.activeSelf || instance.racingContainer.activeSelf; } }

    public static LoadingController instance
    {
        get
        {
            // Falls back to a scene search when nothing is cached yet, for example when called
            // before Awake has run; the result is still null if the scene has no controller.
            if (_instance == null)
            {
                _instance = FindObjectOfType<LoadingController>();
            }
            return _instance;
        }
    }
    private void Awake()
    {
        // Overwrites any cached controller, so the most recently awakened one is used.
        _instance = this;
    }

    public static void display(bool isRace = false, bool isOnline = false)
    {
        if (instance.flagContainer != null)
        {
            instance.flagContainer.SetActive(true);
        }

        if (isRace)
        {
            // The cards are filled before the race panel is activated, so it never appears with
            // stale contents.
            instance.setRacers(isOnline);
            instance.racingContainer.SetActive(true);
        }
        else
        {
            instance.loadingContainer.SetActive(true);
        }
    }

    public static void hide()
    {
        // loadingContainer must be assigned here, while the race and flag panels are optional and
        // checked for null.
        instance.loadingContainer.SetActive(false);

        if (instance.racingContainer != null)
        {
            instance.racingContainer.SetActive(false);
        }

        if (instance.flagContainer != null)
        {
            instance.flagContainer.SetActive(false);
        }
    }

    void setRacers(bool isOnlineMode = false)
    {
        if (isOnlineMode)
        {
            // Online races show no prize, title or comment, so the previous race's text is
            // cleared.
            prize.text = string.Empty;
            title.text = string.Empty;
            comment.text = string.Empty;
        }
        else
        {
            prize.text = RacingController.instance.currentRace.prizeCoin.ToString("N0");
            // The localization key is built from the lowercased race mode; for example, a mode
            // named Sprint gives the key race_opt_sprint.
            title.text = ScriptLocalization.Get("race_opt_" + RacingController.instance.currentRace.raceMode.ToString().ToLower(), false);
            comment.text = ScriptLocalization.Get("race_comment_" + RacingController.instance.currentRace.raceMode.ToString().ToLower(), false);
        }

        // This reads currentRace in both modes, so the VS panel shows only when the current race
        // lists at least one racer.
        vsContainer.SetActive(RacingController.instance.currentRace.racers.Length > 0);

        RacerData playerData = RacingController.instance.getPlayerData();

        player.container.SetActive(true);

        player.photo.sprite = playerData.avatar.avatar;
        player.name.text = playerData.avatar.name;
        player.flag.sprite = playerData.avatar.flag;

        player.level.text = ScriptLocalization.Level + " " + DataController.instance.playerLevel;

        player.stars.sprite = star;
        player.stars.SetNativeSize();

        player.pr.text = MultiplayerConnection.CarData.CarPR.ToString();

        // The rendered texture is kept on ApplicationController as well as shown in playerCar.
        ApplicationController.playerCarPhoto = MultiPlayerRenderCamera.instance.getCarTexture(MultiplayerConnection.CarData);
        playerCar.texture = ApplicationController.playerCarPhoto;

        opponent.container.SetActive(false);

        // Every card is hidden first, so cards left over from an earlier race with more racers do
        // not stay visible; the offline branch then re-enables one card per listed racer.
        for (int i = 0; i < racers.Length; i++)
        {
            racers[i].container.SetActive(false);
        }

        if (isOnlineMode)
        {
            opponent.container.SetActive(true);

            opponent.name.text = MultiplayerConnection.GameData.Opponent.Name;
            opponent.flag.sprite = ApplicationController.instance.getCountryFromCode(MultiplayerConnection.GameData.Opponent.Country).flag;
            opponent.level.text = ScriptLocalization.Level + " " + MultiplayerConnection.GameData.Opponent.Level.ToString();
            opponent.stars.sprite = star;
            opponent.stars.SetNativeSize();

            MultiplayerConnection.OpponentCarPicture = MultiPlayerRenderCamera.instance.getCarTexture(MultiplayerConnection.OpponentCarData);

            opponentCar.texture = MultiplayerConnection.OpponentCarPicture;

            var car = ApplicationController.getCarWithModel(MultiplayerConnection.OpponentCarData.CarModel);

            opponent.pr.text = MultiplayerConnection.GameData.Opponent.CarData.CarPR.ToString();
        }
        else
        {
            // The same index addresses both arrays, so a race must not list more racers than the
            // racers array has cards.
            for (int i = 0; i < RacingController.instance.currentRace.racers.Length; i++)
            {
                var racerData = RacingController.instance.getRacerDataFromName(RacingController.instance.currentRace.racers[i]);

                racers[i].container.SetActive(true);

                racers[i].name.text = racerData.avatar.name.ToString();
                racers[i].stars.sprite = racerData.stars;
                racers[i].stars.SetNativeSize();
                racers[i].level.text = string.Empty;

                racers[i].photo.sprite = racerData.avatar.avatar;
                racers[i].flag.sprite = racerData.avatar.flag;

                // The shown PR adds difficulty times 70, rounded; for example, vehiclePR 300 at
                // difficulty 1.5 shows 300 + 105 = 405.
                racers[i].pr.text = (racerData.vehiclePR + Mathf.RoundToInt(RacingController.instance.currentRace.difficulty * 70f)).ToString();
                racers[i].car.sprite = racerData.vehiclePhoto;
            }
        }
    }
}
[System.Serializable]
public class RacerLoadingUI
{
    public GameObject container;
    public Text name;
    public Image stars;
    public Text level;

    public Image photo;
    public Image flag;

    public Image car;
    public Text pr;
}
