/*
 * End-to-end tests of startup: a first and second launch, skipping the intro, and pushes and quest
 * rewards paying into the menu. Each test runs the game in a fresh data folder through Play.RunIn
 * and checks the text output and the PlayerPrefs.json saved there. ThroughScenario and Prefs are
 * also used by the bonus tests to reach the menu and to read the saved prefs.
 */
using System.IO;
using System.Linq;
using Xunit;

public class BootTests
{
	/// <summary>
	/// Puts six fixed steps in front of the caller's commands: wait, hold Escape, tap
	/// ScenarioController.goToMenu, release Escape and wait again. The given commands therefore run
	/// once the menu is up.
	/// </summary>
	public static string[] ThroughScenario(params string[] commands)
	{
		return new[] { "wait 2", "key Escape down", "wait 1", "tap ScenarioController.goToMenu", "key Escape up", "wait 2" }.Concat(commands).ToArray();
	}

	/// <summary>
	/// Reads the prefs file as raw text, so the checks are substring matches on the compact JSON
	/// the game writes, such as "\"launchCount\":1".
	/// </summary>
	public static string Prefs(string folder)
	{
		return File.ReadAllText(Path.Combine(folder, "PlayerPrefs.json"));
	}

	[Fact]
	public void FirstLaunchPlaysScenarioThenMenuAndSecondLaunchGoesStraightToMenu()
	{
		string folder = Play.NewDataFolder();
		// The first show comes before the scenario is left. The push of 500 coins comes after it,
		// so the menu shows 28,000 + 500 = 28,500.
		string first = Play.RunIn(folder, "loader", new[] { "wait 2", "show" }.Concat(ThroughScenario("tap GarnodorManager.pushNotificationReceived {\"freeCoin\":500}", "wait 2", "show")).ToArray());
		Assert.Contains("FIRST_LAUNCH", first);
		Assert.Contains("(push1) scheduled in 86400 s", first);
		Assert.Contains("POST https://game-server.example/cmd/sync", first);
		Assert.Contains("IAB: inventory query rfm.premiumcase", first);
		Assert.Contains("scene scenario", first);
		Assert.Contains("text /SharedMenus/TopBar/Coins: 28,500", first);
		Assert.Contains("text /SharedMenus/TopBar/Tickets: 1", first);
		Assert.Contains("text /SharedMenus/TopBar/Level: 1", first);
		Assert.Contains("\"scenarioVideo\":0", Prefs(folder));
		Assert.Contains("\"launchCount\":1", Prefs(folder));
		Assert.Contains("\"firstlaunch_check_version\":\"1.4.0\"", Prefs(folder));

		// The same folder is launched again: the saved prefs mark it as launched, so the scenario
		// is skipped and the launch count rises to 2.
		string second = Play.RunIn(folder, "loader", "wait 2", "show");
		Assert.DoesNotContain("FIRST_LAUNCH", second);
		Assert.DoesNotContain("scene scenario", second);
		Assert.Contains("Screen:LoadingGame", second);
		// The coins are unchanged from the first run, so the balance was saved and loaded again.
		Assert.Contains("text /SharedMenus/TopBar/Coins: 28,500", second);
		Assert.Contains("\"launchCount\":2", Prefs(folder));
	}

	[Fact]
	public void IntroSkipLoadsMenuAndClearsScenarioVideo()
	{
		string folder = Play.NewDataFolder();
		// Starts in the intro scene instead of the loader and quits at the end of the script.
		string output = Play.RunIn(folder, "intro", "tap IntroController.Skip", "wait 0.1", "show", "quit");
		Assert.Contains("Screen:Intro", output);
		Assert.Contains("scene mainmenu", output);
		Assert.Contains("\"scenarioVideo\":0", Prefs(folder));
	}

	[Fact]
	public void PushesAndQuestRewardsPayOutAndShowPopups()
	{
		string folder = Play.NewDataFolder();
		// Seven reward events, each after the first reloading the menu. The quest rewards carry
		// their payload as a JSON string inside JSON, hence the double escaping.
		string output = Play.RunIn(folder, "loader", ThroughScenario(
			"tap GarnodorManager.pushNotificationReceived {\"freeTicket\":2}", "wait 2", "show",
			"tap GarnodorManager.pushNotificationReceived {\"freeCar\":\"kawasaki_ninja_zx10r\"}", "show",
			"tap GarnodorManager.pushNotificationReceived {\"freeCar\":\"kawasaki_ninja_zx10r\",\"freeDuration\":7200}", "show",
			"tap GarnodorManager.questListLauncherClaimedRewardsForQuestMilestone {\"rewardData\":\"{\\\"coins\\\":300}\"}", "wait 2", "show",
			"tap GarnodorManager.questListLauncherClaimedRewardsForQuestMilestone {\"rewardData\":\"{\\\"ticket\\\":4}\"}", "wait 2", "show",
			"tap GarnodorManager.questListLauncherClaimedRewardsForQuestMilestone {\"rewardData\":\"{\\\"unlockCar\\\":\\\"ducati_panigale\\\"}\"}", "show",
			"tap GarnodorManager.questListLauncherClaimedRewardsForQuestMilestone {\"rewardData\":\"{\\\"freeCar\\\":\\\"honda_cbr600rr\\\",\\\"freeDuration\\\":3600}\"}", "show", "tap GarnodorManager.questCompleted {\"questId\":\"q1\"}"));
		// Piece 0 comes before the first menu load. Piece k comes after the k-th load, so pieces 1
		// to 7 follow the seven events in order.
		string[] screens = output.Split("scene mainmenu");
		Assert.Contains("text /Popup/Container/Message: You got 2 free tickets!", screens[1]);
		// The starting ticket is 1, and the push adds 2, giving 3.
		Assert.Contains("text /SharedMenus/TopBar/Tickets: 3", screens[1]);
		// A free car without freeDuration opens no free-car popup.
		Assert.DoesNotContain("open FreeCarPopupController", screens[2]);
		// freeDuration 7200 seconds is shown as 2 hours.
		Assert.Contains("text /FreeCarPopup/Container/Description: Test drive: 2 hours left", screens[3]);
		Assert.Contains("text /Popup/Container/Message: 300 coins have been added for completing the quest.", screens[4]);
		Assert.Contains("text /SharedMenus/TopBar/Coins: 28,300", screens[4]);
		// The previous 3 tickets plus the quest's 4 give 7.
		Assert.Contains("text /SharedMenus/TopBar/Tickets: 7", screens[5]);
		Assert.Contains("text /Popup/Container/Message: You won a car by completing the quest!", screens[6]);
		Assert.Contains("text /FreeCarPopup/Container/Description: Test drive: 1 hours left", screens[7]);
		Assert.Contains("PGS: quest q1 state shown", screens[7]);
		string prefs = Prefs(folder);
		// The car unlocked by the quest ends up as the selected model.
		Assert.Contains("\"lastSelectedCarModel\":\"ducati_panigale\"", prefs);
		Assert.Contains("\"carFree_kawasaki_ninja_zx10r\"", prefs);
		Assert.Contains("\"carFree_honda_cbr600rr\"", prefs);
	}
}
