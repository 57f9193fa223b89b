/*
 * Runs the multiplayer opponent-matching screen. Display fills in the player's own name, country,
 * wins and car picture, then shows the container. The random-opponent button switches to a
 * searching state and asks the shared MultiplayerConnection for a match. While enabled, the
 * controller listens to MultiplayerConnection's GameReady and GameNotFound events: GameReady fills
 * in the opponent's side and swaps the find button for the race button, and GameNotFound restores
 * the find button and shows an error popup. startGame then loads the game scene as a multiplayer
 * game, and the car pictures rendered here are stored back on MultiplayerConnection.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using I2.Loc;
using System;
using CyraRex;


public class MultiPlayerMatchingController: MonoBehaviour
{
    public GameObject Container;

	
	public Text SelfName;
	public Text SelfCountry;
	public Text SelfWins;
	public RawImage SelfCarImage;

	public Text OpponenentName;
	public Text OpponenentCountry;
	public Text OpponenentWins;
	public RawImage OpponenentCarImage;

	public GameObject SearchingGO;


	public GameObject ButtonRace;
	public GameObject ButtonFind;


	public Text RoomText;
	public Text SafeCoinText;

    private static MultiPlayerMatchingController _instance;
	/// <summary>
	/// Falls back to searching the scene when Awake has not yet set the field, so the static hide
	/// can reach the controller early.
	/// </summary>
	public static MultiPlayerMatchingController instance
	{
		get
		{
			if( _instance == null)
			{
				_instance = FindObjectOfType<MultiPlayerMatchingController>();
			}
			return _instance;
		}
	}

	void Awake ()
	{
		_instance = this;
	}

	void OnEnable()
	{
		// Subscribing here and unsubscribing in OnDisable stops the static events from calling
		// into a disabled controller; the later -= with a new delegate still matches because
		// delegates compare by target and method.
		MultiplayerConnection.GameReady += new MultiplayerConnection.GameReadyHandler( OnGameReady );	
		MultiplayerConnection.GameNotFound += OnGameNotFound;
	}

	void OnDisable()
	{
		MultiplayerConnection.GameReady -= new MultiplayerConnection.GameReadyHandler( OnGameReady );
		MultiplayerConnection.GameNotFound -= OnGameNotFound;
	}

	private void OnGameReady( GameData gameData )
	{
		// Closes the store before the opponent side is filled in and the race button appears.
		StoreController.instance.hide( true );
		UpdateOpponent();
	}

	private void OnGameNotFound()
	{
        // Puts the buttons back in their pre-search state so the player can try again.
        ButtonFind.SetActive(true);
        ButtonRace.SetActive(false);
        SearchingGO.SetActive(false);

		PopupController.display ( ScriptLocalization.error, ScriptLocalization.multiplayer_servererror);
		PopupController.addButton( ScriptLocalization.ok, null, PopupButtonColor.YELLOW );
    }

    public void startGame()
    {
        ApplicationController.currentGameType = GameType.Multiplayer;
        Application.LoadLevel("game");
    }
	
	public void ButtonBackClicked()
	{

        // The search is cancelled first so a pending match cannot fire GameReady after the screen
        // has closed and the rooms screen is shown.
        ButtonCancelSearchClicked();
        hide();
        MultiPlayerRoomsController.instance.Display();

	}

    public void ButtonRandomOpponentClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        SearchingGO.SetActive(true);
        ButtonFind.SetActive(false);
        ButtonRace.SetActive(false);
        MultiplayerConnection.Instance.FindRandomOpponent();
        CyraRex.Analytics.LogEvent("Multiplayer", "Find Random", "Room: " + MultiplayerConnection.SelectedRoomType.Name);
    }

	public void ButtonFindFriendClicked()
	{
        CyraRex.Analytics.LogEvent("Multiplayer", "Find Friend", "Opponent");

		MenuSoundController.instance.playFromPool( AudioType.UI_CLICK );
		PopupController.display( ScriptLocalization.verysoon, ScriptLocalization.multiplayerfriendsoon );
		PopupController.addButton( ScriptLocalization.cancel, null , PopupButtonColor.GRAY );
		// The OK button invites by email when the synced mailInviteEnabled flag is set, and
		// otherwise shares the invite text on Twitter.
		PopupController.addButton( ScriptLocalization.ok, delegate() 
        {            
            CyraRex.Analytics.LogEvent("Multiplayer", "Clicked", "Email");
            if (ApplicationController.instance.syncedData.mailInviteEnabled)
            {
                CyraRex.Sharing.EmailInvite(ScriptLocalization.invitesubject, ScriptLocalization.invitetext + " http://invite.example");
            }
            else
            {
                CyraRex.Sharing.TwitterShare(ScriptLocalization.invitetext, "http://invite.example");
            }

            }, 
            PopupButtonColor.YELLOW );
	}

	public void ButtonCancelSearchClicked()
	{		
		// Only the find button is restored here; ButtonRace keeps whatever state it had.
		SearchingGO.SetActive( false );
		ButtonFind.SetActive( true );
		MultiplayerConnection.Instance.CancelFindRandomOpponent();

		if( loadUserImageEnumerator != null )
		{
			StopCoroutine( loadUserImageEnumerator );
		}
	}


    public void Display()
    {
        // The menu state is set before the contents are filled in and the container is shown.
        MenuController.menuState = MenuState.MATCHING;


        UpdateSelf();
        UpdateBottom();

        Container.SetActive(true);

        GarageCameraController.displayFlag();

        CyraRex.Analytics.LogScreen("Multiplayer Opponent Selection");
        

    }

	private void UpdateBottom()
	{
		RoomText.text = MultiplayerConnection.SelectedRoomType.Name;
	}

	private void UpdateSelf()
	{
		SelfName.text = DataController.instance.playerName;

		SelfCountry.text = ApplicationController.instance.syncedData.countryName;
		SelfWins.text = DataController.instance.wins.ToString();

		RenderCamTextureSet textureSet = new RenderCamTextureSet { orthoTexture = MultiPlayerRenderCamera.instance.getCarTexture( MultiplayerConnection.CarData ) };
		// The previous self picture is destroyed before a new one is rendered, so repeated Display
		// calls do not keep old textures alive.
		Destroy( MultiplayerConnection.SelfCarPicture );
		MultiplayerConnection.SelfCarPicture = textureSet.orthoTexture;
		// The initializer sets only orthoTexture, so the top picture stored here is null.
		MultiplayerConnection.SelfCarTopPicture = textureSet.topTexture;
		

		SelfCarImage.texture = MultiplayerConnection.SelfCarPicture;


        CarData customCarData = ApplicationController.getCarWithModel(MultiplayerConnection.CarData.CarModel);

	}

	private void UpdateOpponent()
	{
		OpponenentName.text = MultiplayerConnection.GameData.Opponent.Name;

		OpponenentCountry.text = MultiplayerConnection.GameData.Opponent.Country;
		OpponenentWins.text = MultiplayerConnection.GameData.Opponent.Wins.ToString();


		RenderCamTextureSet textureSet = new RenderCamTextureSet { orthoTexture = MultiPlayerRenderCamera.instance.getCarTexture( MultiplayerConnection.OpponentCarData ) };
		MultiplayerConnection.OpponentCarPicture = textureSet.orthoTexture;
		MultiplayerConnection.OpponentCarTopPicture = textureSet.topTexture;


		OpponenentCarImage.texture = MultiplayerConnection.OpponentCarPicture;

        CarData customCarData = ApplicationController.getCarWithModel(MultiplayerConnection.OpponentCarData.CarModel);

		// Leaves the searching state and offers only the race button.
		SearchingGO.SetActive( false);
		ButtonFind.SetActive( false );
		ButtonRace.SetActive( true);
	}
	
	/// <summary>
	/// Static so other menus can close the screen without holding a reference; it goes through the
	/// instance accessor.
	/// </summary>
	public static void hide()
	{
        instance.Container.SetActive(false);

		GarageCameraController.hideFlag();
	}

	/// <summary>
	/// Stopped by ButtonCancelSearchClicked when it is not null.
	/// </summary>
	private IEnumerator loadUserImageEnumerator;

}
