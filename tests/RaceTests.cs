/*
 * Plays complete races in the player and checks the printed screen text, analytics lines and saved
 * prefs. Folder prepares a new data folder with a loader run that sets quality and, by default,
 * turns the tutorials off. Map then starts from the main menu in that folder and goes through the
 * garage to the map, where Ride picks a mode and weather. Customized and CareerRace build the
 * command lists for custom and career races.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class RaceTests
{
	/// <summary>
	/// Setting each flag to False keeps the high speed, front lift and nitro tutorials from
	/// interrupting the race.
	/// </summary>
	static readonly string[] noTutorials = { "tap DataController.set_shouldDisplayTutorialForHighSpeed False", "tap DataController.set_shouldDisplayTutorialForFrontLift False", "tap DataController.set_shouldDisplayTutorialForNitro False" };
	/// <summary>
	/// Holds gas, steers left for 0.28 seconds and re-centres; the gas key stays down for whatever
	/// commands the caller appends.
	/// </summary>
	static readonly string[] driveBetweenLanes = { "wait 0.5", "key UpArrow down", "axis Horizontal -1", "wait 0.28", "axis Horizontal 0" };

	static string Folder(bool tutorials = false, string quality = "low")
	{
		// The settings are stored by a loader run before any race, so each later RunIn on this
		// folder starts with that quality and tutorial state.
		string folder = Play.NewDataFolder();
		Play.RunIn(folder, "loader", BootTests.ThroughScenario(new[] { "tap SettingsController.qualityChanged " + quality }.Concat(tutorials ? new string[0] : noTutorials).ToArray()));
		return folder;
	}

	static string Map(string folder, params string[] commands)
	{
		return Play.RunIn(folder, "loader", new[] { "wait 2", "tap MenuController.buttonGarageClicked", "tap GarageController.buttonNextClicked" }.Concat(commands).ToArray());
	}

	static string Ride(string folder, string mode, params string[] commands)
	{
		// Chooses a mode, moves weather one step and switches to joystick control, the scheme the
		// tests' key and axis commands are sent under.
		return Map(folder, new[] { "press /Map/container/modes/" + mode, "press /Map/container/weathers/next", "wait 0.1", "show", "tap SettingsController.controlChanged joystick", "wait 1.5", "show" }.Concat(commands).ToArray());
	}

	static string[] Customized(string mode, params string[] commands)
	{
		// The caller's setting taps go between choosing the race type and Start; the 3 second wait
		// lets the race load before control is set.
		return new[] { "press /Map/container/modes/Customizable", "press /Map/container/customizable/try", "tap CustomizeUIController.openModeSelect", "press /Customize/container/modes/" + mode }
			.Concat(commands).Concat(new[] { "tap CustomizeUIController.buttonStartClicked", "wait 3", "tap SettingsController.controlChanged joystick" }).ToArray();
	}

	static string[] CareerRace(int seconds)
	{
		// The seconds argument is how long the bike stays at full gas after the lane change;
		// continue and next then lead through game over.
		return new[] { "tap MapController.buttonGoRaceList", "tap MapController.gotoRace", "wait 3", "show", "tap SettingsController.controlChanged joystick", "key UpArrow down", "wait 3",
			"axis Horizontal -1", "wait 0.28", "axis Horizontal 0", "wait " + seconds, "show",
			"tap RacingUIController.buttonContinueClicked", "wait 2", "show", "tap InputController.nextClicked", "wait 2", "show" };
	}

	static int Number(string output, string pattern)
	{
		// Takes the first group of the last match and drops commas, so "NearPassCoins: +1,250C"
		// with the pattern used below gives 1250; with no match, Last throws and the test fails.
		return int.Parse(Regex.Matches(output, pattern).Last().Groups[1].Value.Replace(",", ""));
	}

	[Fact]
	public void EndlessRaceCountsDownScoresNearPassesAndEndsAfterTheSecondCrash()
	{
		// After 20 seconds between lanes, steering hard right crashes; a ticket continue follows,
		// and with the axis still at 1 the next crash ends the run.
		string output = Ride(Folder(), "Missions", new[] { "wait 0.1", "show" }.Concat(driveBetweenLanes).Concat(new[] { "show", "wait 20", "show",
			"axis Horizontal 1", "wait 2", "show", "tap ExtraLifeUIController.buttonContinueClicked", "wait 3", "show" }).ToArray());
		Assert.Contains("text /InGame/Container/Timer: 3", output);
		Assert.Contains("text /InGame/Container/Timer: GO!", output);
		Assert.Matches("text /InGame/Container/Speed: 1[0-9][0-9]", output);
		Assert.Contains("open ExtraLifeUIController", output);
		Assert.Contains("text /ExtraLife/Container/Continue: Continue", output);
		Assert.Contains("Continue With Ticket:Continue:Missions", output);
		Assert.Contains("open GameOverController", output);
		Assert.True(Number(output, "text /GameOver/Container/NearPass: ([0-9]+)") > 0);
		Assert.True(Number(output, "text /GameOver/Container/NearPassCoins: \\+([0-9,]+)C") > 0);
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void CareerRaceIsWonOnDistanceUnlocksTheTimedRaceWhoseBonusIsPaid()
	{
		string folder = Folder();
		string first = Map(folder, new[] { "tap SettingsController.speedUnitChanged False" }.Concat(CareerRace(46)).ToArray());
		Assert.Contains("text /Racing/Container/Title: 1. Race", first);
		Assert.Matches("text /InGame/Container/Distance: 0\\.[0-9]{2}/1\\.24", first);
		Assert.Contains("text /Racing/Container/Bonus: Finish without crashing", first);
		Assert.Contains("text /Racing/RaceEnd/Win: You win", first);
		Assert.Contains("text /Racing/RaceEnd/racers/2/name: Jack", first);
		Assert.Contains("progression event: Complete RacingVillage Race 0", first);
		Assert.Contains("text /GameOver/Container/ScoreCoins: 500C", first);
		Assert.Contains("text /GameOver/Container/LevelXP: +50C", first);
		Assert.Contains("text /GameOver/Container/Next: Next", first);
		Assert.Contains("scene mainmenu", first.Substring(first.IndexOf("open GameOverController")));
		// The saved career index moves from 0 to 1 on this win; reusing the folder makes the next
		// career race the time trial, after which it reads 2.
		Assert.Contains("\"Village_currentRace\":1", BootTests.Prefs(folder));

		string second = Map(folder, CareerRace(75));
		Assert.Contains("text /Racing/Container/Title: 2. Time Trial", second);
		Assert.Contains("text /Racing/Container/Timer: 01:30:00", second);
		Assert.Contains("progression event: Complete RacingVillage Race 1", second);
		Assert.Contains("text /GameOver/Container/RaceBonusCoins: +300C", second);
		Assert.Contains("\"Village_currentRace\":2", BootTests.Prefs(folder));
		Assert.DoesNotContain("Exception", first + second);
	}

	[Fact]
	public void TimedRaceIsLostWhenTheClockRunsOutAndEliminationIsWonWhenTheLastRacerIsOut()
	{
		string output = Map(Folder(), Customized("timed", "tap CustomizeUIController.raceTimeChanged 10").Concat(new[] { "wait 12", "show", "tap InputController.homeClicked", "wait 2",
			"tap MenuController.buttonGarageClicked", "tap GarageController.buttonNextClicked" }).Concat(Customized("elimination", "tap CustomizeUIController.racerCountChanged 1",
			"tap CustomizeUIController.raceTimeChanged 10")).Concat(new[] { "key UpArrow down", "wait 13", "show" }).ToArray());
		// Game Abandoned is printed when home leaves the first race, so text before it belongs to
		// the timed race and text after it to elimination.
		string timed = output.Substring(0, output.IndexOf("Game Abandoned"));
		Assert.Contains("text /Racing/RaceEnd/Lose: You lose", timed);
		Assert.Contains("text /Racing/Container/Timer: 00:00:00", timed);
		Assert.Contains("progression event: Fail", timed);
		string elimination = output.Substring(output.IndexOf("Game Abandoned"));
		Assert.Contains("text /Racing/Container/Title: 2. Elimination", elimination);
		Assert.Contains("text /Racing/RaceEnd/Win: You win", elimination);
		Assert.Contains("progression event: Complete", elimination);
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void NoCrashRaceIsLostOnTheFirstCrash()
	{
		// Steering right at full gas crashes within 5 seconds, and in this mode that first crash
		// must end the race as lost.
		string output = Map(Folder(), Customized("nocrash").Concat(new[] { "key UpArrow down", "axis Horizontal 1", "wait 5", "show" }).ToArray());
		Assert.Contains("text /Racing/RaceEnd/Lose: You lose", output);
		Assert.Contains("progression event: Fail", output);
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void OnScreenGasNitroFrontLiftAndBrakeDriveTheBike()
	{
		// Traffic rate 0 clears the road so speed reflects only the controls; buttons control
		// makes the InputController taps stand in for on-screen buttons.
		string output = Map(Folder(), Customized("free", "tap CustomizeUIController.trafficRateChanged 0").Concat(new[] { "wait 2", "show", "tap SettingsController.controlChanged buttons",
			"tap InputController.gasPressed", "wait 10", "tap InputController.nitroPointerDown", "wait 3", "show", "tap InputController.nitroPointerUp",
			"tap InputController.frontLiftPointerDown", "wait 2", "tap InputController.pauseClicked", "show", "tap InputController.resumeClicked", "wait 2",
			"tap InputController.frontLiftPointerUp", "tap InputController.gasReleased", "tap InputController.brakePressed", "wait 5", "show" }).ToArray());
		// Each show starts with the scene line, so splitting on it gives one part per show, in
		// order, as the indexes below assume.
		string[] shows = output.Split("scene game");
		Assert.True(Number(shows[2], "text /InGame/Container/Speed: ([0-9]+)") > 180);
		Assert.Matches("text /Pause/Container/FrontLift: [1-9]\\.[0-9] sec", shows[3]);
		Assert.Contains("text /InGame/Container/Speed: 30", shows[4]);
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void TheSameRideScoresAlikeAtThirtyAndSixtyFramesASecond()
	{
		// One command list runs in folders prepared at low and medium quality; the scores must
		// agree within 10 percent, so a low score of 1000 accepts 900 to 1100.
		string[] ride = Customized("free", "tap CustomizeUIController.trafficRateChanged 0").Concat(new[] { "key UpArrow down", "wait 10", "show" }).ToArray();
		int low = Number(Map(Folder(), ride), "text /InGame/Container/Score: ([0-9]+)");
		int medium = Number(Map(Folder(false, "medium"), ride), "text /InGame/Container/Score: ([0-9]+)");
		Assert.InRange(medium, low * 0.9, low * 1.1);
	}

	[Fact]
	public void PauseRestartResumeCameraSwitchAndHomeInAPoliceChase()
	{
		string folder = Folder();
		// Three C presses must leave cameraMode 4 saved; restart is confirmed through the popup's
		// second button, the first Escape pauses and the second resumes into a fresh countdown.
		string output = Ride(folder, "Police", "wait 0.5", "key UpArrow down", "wait 6", "key C down", "key C up", "key C down", "key C up", "key C down", "key C up", "tap InputController.pauseClicked", "show",
			"tap InputController.restartClicked", "wait 0.1", "show", "press /Popup/Container/Button2", "wait 0.1", "show", "wait 3",
			"key Escape down", "key Escape up", "show", "key Escape down", "key Escape up", "wait 0.1", "show", "wait 1.5", "show",
			"tap InputController.pauseClicked", "tap InputController.homeClicked", "wait 2", "show");
		string[] shows = output.Split("scene game");
		Assert.Contains("text /Police/Container/Difficulty: 1", shows[3]);
		Assert.Contains("text /Police/Container/Police1/Value: 1", shows[3]);
		Assert.Contains("open PauseController", shows[3]);
		Assert.Matches("text /Pause/Container/Distance: 0\\.[1-9] KM", shows[3]);
		Assert.Contains("text /Popup/Container/Title: Please confirm", shows[4]);
		Assert.Contains("Game Restarted:Police:Game is not Over", output);
		Assert.Contains("text /InGame/Container/Distance: 0.00", shows[5]);
		Assert.Contains("open PauseController", shows[6]);
		Assert.Contains("text /InGame/Container/Timer: 3", shows[7]);
		Assert.DoesNotContain("open PauseController", shows[7]);
		Assert.Contains("text /InGame/Container/Timer: GO!", shows[8]);
		Assert.Contains("Game Abandoned:Police:Game is not Over", output);
		Assert.Contains("scene mainmenu", output);
		Assert.Contains("\"cameraMode\":4", BootTests.Prefs(folder));
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void TutorialsPauseTheRaceUntilClosedAndATicketBuysAContinue()
	{
		string[] nextTutorial = { "wait 20", "show", "tap TutorialController.buttonCloseClicked", "wait 1.6" };
		// Tutorials stay on here; the high speed one must freeze the race, so the distance line is
		// unchanged a second later.
		string output = Ride(Folder(true), "Missions", driveBetweenLanes.Concat(new[] { "wait 6", "show", "wait 1", "show", "key Escape down", "key Escape up", "wait 1.6", "show" })
			.Concat(nextTutorial).Concat(nextTutorial).Concat(new[] { "axis Horizontal 1", "wait 2", "show", "tap ExtraLifeUIController.buttonContinueClicked", "axis Horizontal 0", "wait 2", "show" }).ToArray());
		string[] shows = output.Split("scene game");
		Assert.Contains("text /Tutorial/Container/HighSpeed: High speed", shows[3]);
		Assert.Equal(Regex.Match(shows[3], "Distance: .*").Value, Regex.Match(shows[4], "Distance: .*").Value);
		Assert.Contains("text /InGame/Container/Timer: GO!", shows[5]);
		Assert.Contains("text /Tutorial/Container/FrontLift: Front lift", shows[6] + shows[7]);
		Assert.Contains("text /Tutorial/Container/Nitro: Nitro", shows[6] + shows[7]);
		Assert.Contains("text /ExtraLife/Container/Tickets: 1", shows[8]);
		Assert.Contains("Continue With Ticket:Continue:Missions", output);
		Assert.DoesNotContain("open ExtraLifeUIController", shows[9]);
		Assert.DoesNotContain("open GameOverController", shows[9]);
		Assert.Contains("text /InGame/Container/Speed: ", shows[9]);
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void GameOverPaysTheRunsCoinsKeepsTheHighScoreAndAsksForAnInterstitial()
	{
		// Closing the extra life offer goes straight to game over; again restarts and repeats the
		// lane change, so one session holds four game overs.
		string[] crash = { "axis Horizontal 1", "wait 3", "tap ExtraLifeUIController.buttonCloseClicked", "wait 3", "show" };
		string[] again = { "axis Horizontal 0", "tap InputController.restartClicked", "wait 2", "axis Horizontal -1", "wait 0.28", "axis Horizontal 0" };
		string folder = Folder();
		string output = Ride(folder, "Missions", driveBetweenLanes.Concat(new[] { "wait 10" }).Concat(crash).Concat(again).Concat(crash).Concat(again).Concat(crash).Concat(again).Concat(crash)
			.Concat(new[] { "tap InputController.homeClicked", "wait 2", "show" }).ToArray());
		// Only the first game over precedes any restart, so it alone must show the new high score
		// and must not yet request an interstitial.
		string first = output.Substring(0, output.IndexOf("Game Restarted"));
		Assert.Contains("text /GameOver/Container/NewHighScore: New high score", first);
		Assert.Contains("text /GameOver/Container/Restart: Restart", first);
		int total = Number(first, "text /GameOver/Container/TotalCoins: ([0-9,]+)C");
		Assert.Contains("resource event: Source Coin " + total + " SINGLEPLAYER", first);
		Assert.True(Number(first, "text /GameOver/Container/LevelXP: \\+([0-9]+)C") > 0);
		Assert.DoesNotContain("AD:Interstitial", first);
		Assert.Contains("AD:Interstitial:FAILED", output);
		int best = Regex.Matches(output, "text /GameOver/Container/Score: ([0-9,]+)").Max(m => int.Parse(m.Groups[1].Value.Replace(",", "")));
		Assert.InRange(Number(BootTests.Prefs(folder), "\"highscore\":([0-9]+)"), best - 1, best);
		int paid = Regex.Matches(output, "Source Coin ([0-9]+) SINGLEPLAYER").Sum(m => int.Parse(m.Groups[1].Value));
		// The top bar must show 28000 plus every Source Coin payment, comma grouped; payments of
		// 1200 and 800, for example, give 30,000.
		Assert.Contains("text /SharedMenus/TopBar/Coins: " + (28000 + paid).ToString("N0", System.Globalization.CultureInfo.InvariantCulture), output);
		Assert.DoesNotContain("Exception", output);
	}
}
