/*
 * Keeps one persistent matchmaking object across scene loads and holds the multiplayer state in
 * static fields: the player's car data, the current GameData and the selected room type, which the
 * coroutines both read and replace. A search posts the user, level, room and car data to the
 * findgame endpoint, waits a random extra delay, parses the JSON reply into GameData and raises
 * GameReady or GameNotFound. A rematch posts to the same endpoint with type "rematch" and reports
 * through a callback instead of events. SaveGame posts the race result to the savegame endpoint,
 * and both it and the rematch read the GameData set by an earlier successful search.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using CyraRex;
using Newtonsoft.Json;

public class MultiplayerConnection : MonoBehaviour {

	public delegate void GameReadyHandler(GameData gameData);
	public static event GameReadyHandler GameReady;

	public delegate void GameNotFoundHandler();
	public static event GameNotFoundHandler GameNotFound;

	public delegate void MultiPlayerSettingsReceivedHandler();
	public static event MultiPlayerSettingsReceivedHandler MultiPlayerSettingsReceived;

	public static MultiplayerConnection Instance;
	public static bool isConnected = true;

	void Awake () {
		// Unity objects convert to false once destroyed, so only the first instance survives scene
		// loads and later copies remove themselves.
		if (Instance)
		{
			DestroyObject(gameObject);
		}
		else
		{
			DontDestroyOnLoad(gameObject);
			Instance = this;
		}
	}

	public static MultiPlayerCarData CarData;
	public static GameData GameData;
	public static MultiPlayerGameType SelectedRoomType;

	public static MultiPlayerCarData OpponentCarData
	{
		get
		{
			// Before any game has been found there is no opponent, so callers get null rather than
			// an exception.
			if(GameData == null)
			{
				return null;
			}
			return GameData.Opponent.CarData;
		}
	}

	public void SaveGame(byte[] carPositions , byte[] ingameData , bool didWin , bool didFinish)
	{
		StartCoroutine(SaveGameEnumerator(carPositions , ingameData , didWin , didFinish));
	}
	
	void OnEnable() {
		GarnodorManager.connectivityChangedEvent += connectivityChanged;
	}

	void OnDisable() {
		GarnodorManager.connectivityChangedEvent -= connectivityChanged;
	}

	void connectivityChanged(bool nowConnected) {
		isConnected = nowConnected;
	}

	/// <summary>
	/// Form fields are strings or ints, so flags go as "1"/"0", car data as JSON and the byte
	/// arrays as base64; a null array leaves its field out.
	/// </summary>
	public IEnumerator SaveGameEnumerator(byte[] carPositions , byte[] ingameData , bool didWin , bool didFinish)
	{
		WWWForm form = new WWWForm();
		form.AddField("user_id" , DataController.instance.user_id);
		form.AddField("user_level" , DataController.instance.playerLevel);
    	form.AddField("version" , 35);
		form.AddField("game_id" , GameData.GameID);
		form.AddField("room_id" , GameData.RoomID);
		form.AddField("seed" , GameData.Seed);
		form.AddField("speed" , GameData.Speed.ToString());
		form.AddField("is_P1" , GameData.IsPlayer1 ? "1" : "0");
		form.AddField("did_win" , didWin ? "1" : "0");
		form.AddField("did_finish" , didFinish ? "1" : "0");
		form.AddField("car_data" , JsonConvert.SerializeObject(CarData));

		if(carPositions != null)
		{
			form.AddField("car_positions" , System.Convert.ToBase64String(carPositions));
		}
		if(ingameData != null)
		{
			form.AddField("ingame_data" , System.Convert.ToBase64String(ingameData));
		}

		var www = new WWW("http://racing-server.example/cmd/savegame" , form);
		yield return www;
		// A failed save is only logged: no event is raised and nothing is retried.
		if(www.error != null)
		{
			Debug.Log(www.error);
		}
	}

	public static Coroutine FindGameCoroutine;
	public static Texture2D SelfCarPicture;
	public static Texture2D OpponentCarPicture;
	public static Texture2D SelfCarTopPicture, OpponentCarTopPicture;

	public void CancelFindRandomOpponent()
	{
		// No search has been started, so there is nothing to stop.
		if(Coroutine.Equals(FindGameCoroutine , null))
		{
			return;
		}
		// A stopped search raises neither GameReady nor GameNotFound, and its closing reset of
		// isSearching never runs, so that flag is cleared here instead.
		StopCoroutine(FindGameCoroutine);
		FindGameCoroutine = null;
		isSearching = false;
		return;
	}

	public void FindRandomOpponent()
	{
		FindGameCoroutine = StartCoroutine(FindRandomOpponentEnumerator());
	}

	public delegate void RematchResultDelegate(bool isSuccess , GameData gameData);
	public static bool IsRematchRequested = false;
	public IEnumerator RematchOpponent(RematchResultDelegate rematchResult)
	{
		// Only one rematch request may be in flight; a second call fails at once through the
		// callback.
		if(IsRematchRequested == true)
		{
			rematchResult(false , null);
			yield break;
		}
		IsRematchRequested = true;
		// Waits a random 2 to 5 seconds before sending the request.
		yield return new WaitForSeconds(Random.Range(2f , 5f));
		WWWForm form = new WWWForm();
		form.AddField("user_id" , DataController.instance.user_id);
		form.AddField("game_id" , GameData.GameID);
		form.AddField("room_id" , GameData.RoomID);
		form.AddField("car_data" , JsonConvert.SerializeObject(CarData));
		form.AddField("opponent_id" , JsonConvert.SerializeObject(GameData.Opponent.UserID));
		form.AddField("opponent_car" , JsonConvert.SerializeObject(OpponentCarData));
		form.AddField("type" , "rematch");
		var www = new WWW("http://racing-server.example/cmd/findgame" , form);
		yield return www;
		// Cleared as soon as the reply arrives, whatever its outcome, so a new rematch can be
		// asked for.
		IsRematchRequested = false;
		if(www.error == null)
		{
			try
			{
				GameData gameData = JsonConvert.DeserializeObject<GameData>(www.text);
				if(gameData != null)
				{
					IsRematchRequested = false;
					// The deserialized game holds no texture, so the already loaded opponent
					// picture is carried over into the new GameData.
					Texture2D opponentPictureCache = GameData.Opponent.PictureTexture;
					GameData = gameData;
					if(opponentPictureCache != null)
					{
						GameData.Opponent.PictureTexture = opponentPictureCache;
					}
					GameData.MultiplayerData.ResetIndexes();
					rematchResult (true , GameData);
				}
				else
				{
					rematchResult(false , null);
				}
			}
			catch
			{
				rematchResult(false , null);
			}
		}
		else
		{
			rematchResult(false , null);
		}
		yield break;
	}

	public static bool isSearching = false;
	
	public IEnumerator FindRandomOpponentEnumerator()
	{
		isSearching = true;
		WWWForm form = new WWWForm();
		form.AddField("user_id" , DataController.instance.user_id);
		form.AddField("user_level" , DataController.instance.playerLevel);
		form.AddField("room_id" , SelectedRoomType.RoomID);
		form.AddField("car_data" , JsonConvert.SerializeObject(CarData));
		var www = new WWW("http://racing-server.example/cmd/findgame" , form);
		yield return www;
		// The extra wait grows with the room: RoomID 2 gives 1–3 plus 2, so 3 to 5 seconds after
		// the reply.
		yield return new WaitForSeconds(Random.Range(1f , 3f) + SelectedRoomType.RoomID);
		if(www.error == null)
		{
			try
			{
				GameData gameData = JsonConvert.DeserializeObject<GameData>(www.text);
				if(gameData != null)
				{
          			isConnected = true;
          			// A found game marks the player online and turns the connection monitor back
          			// on.
          			CyraRex.Tools.enableConnectionMonitor();
					IsRematchRequested = false;
					GameData = gameData;
					GameData.MultiplayerData.ResetIndexes();
					// Events with no subscribers are null, so each raise is guarded.
					if(GameReady != null)
					{
						GameReady(gameData);
					}
				}
				else
				{
					if(GameNotFound != null)
					{
						GameNotFound();
					}
				}
			}
			catch(System.Exception ex)
			{
				Debug.Log(ex.Message);
				if(GameNotFound != null)
				{
					GameNotFound();
				}
			}
		}
		else
		{
			if(GameNotFound != null)
			{
				GameNotFound();
			}
		}
		// Reached on every path that is not stopped from outside, so the flag falls back after
		// success, failure or a parse error.
		isSearching = false;
		yield break;
	}
}
