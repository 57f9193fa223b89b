/*
 * Shows the multiplayer room list, built from the synced game types, and routes a room tap to
 * buying the level, buying coins or starting matchmaking. Rows are rebuilt when the screen opens
 * and whenever MultiplayerConnection raises its settings event while this object is enabled. A tap
 * first checks that the level is unlocked for Day weather, then that coins cover the room's bet,
 * and only then stores the chosen room and hands over to the matching screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CyraRex;
using I2.Loc;

public class MultiPlayerRoomsController : MonoBehaviour
{
    public GameObject Container;
    public GameObject RoomPrefab;
    public GameObject RoomsContainer;
	public Text StatusText;
    /// <summary>
    /// Purchase cost per level, looked up by the level enum's name; looking up a level not listed
    /// here makes the indexer throw KeyNotFoundException.
    /// </summary>
    readonly Dictionary<string,int> levelPrices = new Dictionary<string,int>
    {
        {"Village",0},
        {"Desert",5000},
        {"City",10000},
        {"Winter",20000}
    };
    #region Singleton
    private static MultiPlayerRoomsController _instance;
    public static MultiPlayerRoomsController instance
    {
        get
        {
            if (_instance == null)
            {
                // Falls back to a scene search when accessed before Awake has run; Awake then sets
                // the field directly.
                _instance = FindObjectOfType<MultiPlayerRoomsController>();
            }
            return _instance;
        }
    }
    #endregion

    void Awake()
    {
        _instance = this;
    }

    void OnEnable()
    {
        // Subscribing only while enabled and unsubscribing in OnDisable keeps the static event
        // from calling back into a disabled or destroyed controller.
        MultiplayerConnection.MultiPlayerSettingsReceived += OnMultiPlayerSettingsReceived;
    }

    void OnDisable()
    {
        MultiplayerConnection.MultiPlayerSettingsReceived -= OnMultiPlayerSettingsReceived;
    }

    public void Display()
    {
        // Rows are rebuilt before the container is shown, so stale rows are not displayed.
        updateContents();
        Container.SetActive(true);
        GarageCameraController.displayFlag();

        Analytics.LogScreen("Multiplayer Room Selection");
    }

    /// <summary>
    /// Hide Room Selection Screen
    /// </summary>
    public static void Hide()
	{
		// Re-shows the status text so the next Display shows it until game types arrive.
		instance.StatusText.gameObject.SetActive(true);
		instance.Container.SetActive(false);

		GarageCameraController.hideFlag();
	}

    public void ButtonBackClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        Hide();
        MapController.instance.display(false);
    }

    private void OnMultiPlayerSettingsReceived()
    {
        updateContents();
    }

    private void updateContents()
    {
        // clear previous
        for (int i = RoomsContainer.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(RoomsContainer.transform.GetChild(i).gameObject);
        }
        // render
        if (ApplicationController.instance.syncedData.gameTypes != null)
        {
        	// When gameTypes is null, the status text stays visible and the list stays empty.
        	StatusText.gameObject.SetActive(false);
        	foreach (MultiPlayerGameType roomType in ApplicationController.instance.syncedData.gameTypes)
            {
                GameObject container = Instantiate(RoomPrefab) as GameObject;
                Room room = container.GetComponent<Room>();
                Button button = container.GetComponent<Button>();
                // The lambda reads room.GameType when clicked, not the loop variable.
                button.onClick.AddListener(() => { RoomClicked(room.GameType); });

                room.Setup(roomType);
                // Passing false keeps the prefab's local layout under the container.
                container.transform.SetParent(RoomsContainer.transform, false);
            }
        }
    }

    void RoomClicked(MultiPlayerGameType room)
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        // check level unlocked
        if (!DataController.instance.isWeatherUnlockedForLevel(room.Level, WeatherType.Day))
        {
            PopupController.display(ScriptLocalization.warning, string.Format(ScriptLocalization.roomnotunlocked, room.Level.ToString(), levelPrices[room.Level.ToString()]));
            PopupController.addButton(ScriptLocalization.no, null, PopupButtonColor.GRAY);
            PopupController.addButton(ScriptLocalization.yes, () =>
            {
                // For example, Desert costs 5000: with 4000 coins this shows the coin store offer;
                // with 6000 it deducts 5000, leaving 1000.
                if (DataController.instance.coins < levelPrices[room.Level.ToString()])
                {
                    PopupController.display(ScriptLocalization.warning, ScriptLocalization.notenoughcoinsforroom);
                    PopupController.addButton(ScriptLocalization.no, null, PopupButtonColor.GRAY);
                    PopupController.addButton(ScriptLocalization.yes, () => { StoreController.instance.display(StoreTypes.Coins); }, PopupButtonColor.YELLOW);
                }
                else
                {
                    DataController.instance.removeCoins(levelPrices[room.Level.ToString()], CoinTransactionType.LEVELPURCHASE);
                    DataController.instance.unlockWeatherForLevel(room.Level, WeatherType.Day);
                    MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);
                    // Rebuilds the rows so the room shows its new unlocked state.
                    updateContents(); // refresh locked/not lock
                }
            }, PopupButtonColor.YELLOW);
        }
        else if (DataController.instance.coins < room.Bet)
        {
            PopupController.display(ScriptLocalization.warning, ScriptLocalization.notenoughcoinsforroom);
            PopupController.addButton(ScriptLocalization.no, null, PopupButtonColor.GRAY);
            PopupController.addButton(ScriptLocalization.yes, () => { StoreController.instance.display(StoreTypes.Coins); }, PopupButtonColor.YELLOW);
        }
        else // proceed on select room
        {
            // Selection and level are stored before Hide and the matching screen opens, so both
            // are set when that screen appears.
            MultiplayerConnection.SelectedRoomType = room;
            ApplicationController.currentLevelType = room.Level;

            Hide();
            MultiPlayerMatchingController.instance.Display();
        }
    }
}
