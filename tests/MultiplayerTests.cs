/*
 * Checks the online mode: room info, searching and matching, results and bets, the reward track,
 * and the rooms list after leaving a race. ToOnlineMode finishes onboarding with a name and opens
 * multiplayer from the map. Logs are cut with Regex.Split on "scene " rather than "scene
 * mainmenu", so each piece starts with its scene name and pieces from the loading and game scenes
 * can be checked with StartsWith. Saved results are read back through BootTests.Prefs.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

public class MultiplayerTests
{
	static string[] ToOnlineMode(params string[] commands)
	{
		// Names the player, then goes to the garage and the map, and taps the multiplayer button;
		// the test's own commands follow.
		return BootTests.ThroughScenario("tap ProfileEditorController.nameChanged Bob", "tap ProfileEditorController.buttonOkClicked",
			"tap MenuController.buttonGarageClicked", "tap GarageController.buttonNextClicked", "tap MapController.buttonMultiplayerClicked").Concat(commands).ToArray();
	}

	[Fact]
	public void SearchShowsTheSyncedRoomThenTheMatchAndLoadsTheRace()
	{
		string[] screens = Regex.Split(Play.Run("loader", ToOnlineMode("show", "tap MapController.buttonFindClicked", "wait 1",
			"tap MapController.buttonCancelSearchClicked", "wait 5", "show", "tap MapController.buttonFindClicked", "wait 3", "show", "wait 4", "show")), "scene ");
		Assert.Contains("text /Map/container/roomInfo/title: Rookie", screens[1]);
		Assert.Contains("text /Map/container/roomInfo/prize: 100", screens[1]);
		Assert.Contains("text /Map/container/roomInfo/distance: 1 KM", screens[1]);
		Assert.StartsWith("mainmenu", screens[2]);
		Assert.Contains("open LoadingController", screens[3]);
		Assert.Contains("text /Loading/racing/opponent/name: Rider", screens[3]);
		Assert.StartsWith("game", screens[4]);
		Assert.Contains("text /MultiPlayer/racing/list/item(Clone)/name: Rider", screens[4]);
		Assert.Contains("text /MultiPlayer/racing/list/item(Clone)/name: Bob", screens[4]);
	}

	[Fact]
	public void RoomDistanceIsShownInMilesWhenMilesAreSet()
	{
		string output = Play.Run("loader", BootTests.ThroughScenario("tap MenuController.buttonSettingsClicked", "wait 0.1", "tap SettingsController.speedUnitChanged False",
			"tap SettingsController.buttonCloseClicked", "tap MenuController.buttonGarageClicked", "tap GarageController.buttonNextClicked", "tap MapController.buttonMultiplayerClicked", "show"));
		// The 1 KM room reads 0.6213712 MI once miles are set: 1 × 0.6213712, printed without
		// rounding.
		Assert.Contains("text /Map/container/roomInfo/distance: 0.6213712 MI", output);
	}

	[Fact]
	public void SearchWithTheServerDownShowsTheServerErrorPopup()
	{
		string folder = Play.NewDataFolder();
		// An online first run sets up the folder and synced data. The offline run then still shows
		// the Rookie room, but finding a match fails with the server popup.
		Play.RunIn(folder, "loader", BootTests.ThroughScenario());
		string output = Play.RunOffline(folder, "loader", "wait 2", "tap MenuController.buttonGarageClicked", "tap GarageController.buttonNextClicked",
			"tap MapController.buttonMultiplayerClicked", "tap MapController.buttonFindClicked", "wait 5", "show");
		Assert.Contains("text /Map/container/roomInfo/title: Rookie", output);
		Assert.Contains("text /Popup/Container/Message: The game server can't be reached. Please try again later.", output);
		Assert.DoesNotContain("scene game", output);
	}

	[Fact]
	public void WinCountsAndPaysThePrizeThenTheRecordedRacerWinsAndRematchTakesTheBet()
	{
		string folder = Play.NewDataFolder();
		// Enumerable.Repeat gives 8 references to the same two-command array, and SelectMany
		// flattens them into 16 commands.
		string[] restarts = Enumerable.Repeat(new[] { "tap InputController.restartClicked", "wait 6" }, 8).SelectMany(c => c).ToArray();
		string output = Play.RunIn(folder, "loader", ToOnlineMode(new[] { "tap MapController.buttonFindClicked", "wait 7", "tap InputController.gasPressed", "wait 50",
			"tap InputController.restartClicked", "show", "tap MultiPlayerUIController.buttonContinueClicked", "wait 3", "show", "tap InputController.nextClicked", "wait 3",
			"tap MapController.buttonFindClicked", "wait 7", "show", "wait 25", "tap InputController.gasPressed", "wait 20" }.Concat(restarts).Concat(new[] { "show" }).ToArray()));
		string[] screens = Regex.Split(output, "scene ");
		// The first game piece shows the win and the wait-for-opponent popup. The next piece pays
		// 100 coins.
		Assert.Contains("text /MultiPlayer/raceEnd/winner: You win", screens[1]);
		Assert.Contains("text /Popup/Container/Message: Please wait for your opponent.", screens[1]);
		Assert.Contains("text /GameOver/Container/ScoreCoins: 100C", screens[2]);
		Assert.Matches("text /MultiPlayer/racing/list/item\\(Clone\\)/name: Rider \\d+", screens[3]);
		Assert.Contains("MultiPlayer:Village:Lose", output);
		Assert.Contains("Sink Coin 100 MULTIPLAYERBET", output);
		// Three races start and three findgame requests are sent. One save request and a 100-coin
		// bet sink are logged along the way.
		Assert.Equal(3, Regex.Matches(output, "MultiPlayer:Village:Started").Count);
		Assert.Equal(3, Regex.Matches(output, "POST http://racing-server.example/cmd/findgame").Count);
		Assert.Contains("POST http://racing-server.example/cmd/savegame", output);
		string prefs = BootTests.Prefs(folder);
		Assert.Contains("\"wins\":1", prefs);
		Assert.Contains("\"multiplayerMap4WonCount\":1", prefs);
	}

	[Fact]
	public void RewardTrackPaysEachRewardOnceAndResetsWhenThePeriodEnds()
	{
		string folder = Play.NewDataFolder();
		// Seeds the preferences with 25 wins on the map, so the track has rewards to collect.
		File.WriteAllText(Path.Combine(folder, "PlayerPrefs.json"), "{\"multiplayerMap4WonCount\": 25}");
		string output = Play.RunIn(folder, "loader", ToOnlineMode("tap MultiPlayerController.CollectReward 0", "show", "tap MultiPlayerController.CollectReward 0", "show",
			"tap MultiPlayerController.CollectReward 1", "show"));
		Assert.Contains("currentMapWinCount : 25", output);
		Assert.Contains("open MiniGameController", output);
		string prefs = BootTests.Prefs(folder);
		// Collecting reward 0 twice pays only once, and reward 1 is paid as well; 30500 coins and
		// both reward flags set show the result.
		Assert.Contains("\"coins\":30500", prefs);
		Assert.Contains("\"reward_0_0\":1", prefs);
		Assert.Contains("\"reward_0_1\":1", prefs);

		JObject saved = JObject.Parse(prefs);
		// Puts an old participation date in the saved preferences so that the next launch finds
		// the period over.
		saved["multiplayerLastParticipateDate"] = "1/1/2020";
		File.WriteAllText(Path.Combine(folder, "PlayerPrefs.json"), saved.ToString());
		Play.RunIn(folder, "loader", "wait 3");
		prefs = BootTests.Prefs(folder);
		// After that launch the win count and the reward flag are back at 0.
		Assert.Contains("\"multiplayerMap4WonCount\":0", prefs);
		Assert.Contains("\"reward_0_0\":0", prefs);
	}

	[Fact]
	public void LeavingAnOnlineRaceOpensTheRoomsWhoseLockedMapIsBoughtAndTheMatchingScreenFindsAnOpponent()
	{
		string folder = Play.NewDataFolder();
		// Leaves a race for home, which opens the rooms list. Pressing room 4 offers to unlock its
		// map, and the second popup button buys it. The test then opens the room and searches,
		// cancels, and searches again until a race starts.
		string[] screens = Regex.Split(Play.RunIn(folder, "loader", ToOnlineMode("tap MapController.buttonFindClicked", "wait 7", "tap InputController.homeClicked", "wait 2",
			"press /MultiPlayerRooms/Container/Rooms/Room(Clone) 4", "show", "press /Popup/Container/Button2", "wait 1", "press /MultiPlayerRooms/Container/Rooms/Room(Clone)",
			"tap MultiPlayerMatchingController.ButtonRandomOpponentClicked", "tap MultiPlayerMatchingController.ButtonCancelSearchClicked", "show",
			"tap MultiPlayerMatchingController.ButtonRandomOpponentClicked", "show", "wait 3", "show", "wait 4", "show")), "scene ");
		Assert.Contains("text /MultiPlayerRooms/Container/Rooms/Room(Clone)/NameLabel: Legend", screens[1]);
		Assert.Contains("text /MultiPlayerRooms/Container/Rooms/Room(Clone)/BetText: 1,600", screens[1]);
		// Room 4 is on the locked Desert map, so the popup offers to unlock Desert for 5000 coins
		// before entering.
		Assert.Contains("text /Popup/Container/Message: This room is on the Desert map. Unlock Desert now for 5000 coins?", screens[1]);
		Assert.DoesNotContain("MultiPlayerRooms", screens[2]);
		Assert.Contains("text /MultiPlayerMatching/Container/ButtonFind: FIND OPPONENT", screens[2]);
		// After the cancel, the matching screen shows only its find button, with no searching
		// text.
		Assert.DoesNotContain("Searching", screens[2]);
		Assert.Contains("text /MultiPlayerMatching/Container/SelfCountry: United States", screens[3]);
		Assert.Contains("text /MultiPlayerMatching/Container/Searching: Searching...", screens[3]);
		Assert.Contains("text /MultiPlayerMatching/Container/OpponentName: Rider", screens[4]);
		Assert.Contains("text /MultiPlayerMatching/Container/ButtonRace: RACE", screens[4]);
		Assert.StartsWith("game", screens[5]);
		string prefs = BootTests.Prefs(folder);
		// The 5000-coin unlock leaves 23000 coins and marks Desert's Day weather unlocked.
		Assert.Contains("\"coins\":23000", prefs);
		Assert.Contains("\"Desert_Day_Unlocked\":1", prefs);
	}
}
