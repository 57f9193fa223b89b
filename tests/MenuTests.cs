/*
 * Checks the main menu around onboarding, the startup queue of dialogs, settings, the store
 * buttons, popups and the update prompt. Every test starts from BootTests.ThroughScenario with its
 * own commands appended. Tests cut the log on "scene mainmenu" without skipping the first piece,
 * so screens[0] is the text before the first show and screens[n] is show n. Saved state is read
 * back through BootTests.Prefs from a folder made by Play.NewDataFolder.
 */
using System.IO;
using Xunit;

public class MenuTests
{
	[Fact]
	public void ProfileEditorSavesNameAndCountryThenTrainerOpens()
	{
		string folder = Play.NewDataFolder();
		// Types a name and a country code, then opens the country box and picks one of its options
		// before confirming.
		string output = Play.RunIn(folder, "loader", BootTests.ThroughScenario(
			"show",
			"tap ProfileEditorController.nameChanged Bob",
			"tap ProfileEditorController.countryChanged TR",
			"tap CountrySelectBox.buttonOpenClicked", "show",
			"tap CountrySelectBox.optionSelected CountryOption(Clone)",
			"tap ProfileEditorController.buttonOkClicked", "show",
			"tap TrainerController.buttonNextClicked", "show"));
		string[] screens = output.Split("scene mainmenu");
		Assert.Contains("open ProfileEditorController", screens[1]);
		// The opened country box lists Turkey for the TR code typed just before it.
		Assert.Contains("/CountryOption(Clone)/name: Turkey", screens[2]);
		Assert.Contains("text /SharedMenus/TopBar/Name: Bob", screens[3]);
		Assert.Contains("text /Trainer/Container/Message: Welcome to Racing Fever! Let's pick your first bike in the garage.", screens[3]);
		Assert.DoesNotContain("open ProfileEditorController", screens[3]);
		Assert.DoesNotContain("open TrainerController", screens[4]);
		string prefs = BootTests.Prefs(folder);
		Assert.Contains("\"name\":\"Bob\"", prefs);
		// The saved country is US, not the TR typed earlier, so the option picked in the box
		// replaced it.
		Assert.Contains("\"playerCountry\":\"US\"", prefs);
		// After the trainer's first step is dismissed, the training scenario is stored as 0.
		Assert.Contains("\"trainingScenario\":0", prefs);
	}

	[Fact]
	public void CancellingWithoutANameSavesAGeneratedRiderName()
	{
		string folder = Play.NewDataFolder();
		// Cancel with no name typed still saves a generated "Rider" name and keeps the DE country
		// chosen before it.
		string output = Play.RunIn(folder, "loader", BootTests.ThroughScenario("tap ProfileEditorController.countryChanged DE", "tap ProfileEditorController.buttonCancelClicked", "show"));
		Assert.Matches("text /SharedMenus/TopBar/Name: Rider \\d+", output);
		Assert.Contains("\"playerCountry\":\"DE\"", BootTests.Prefs(folder));
	}

	[Fact]
	public void StartupQueueRunsHighlightReviewAndDailyBonusThenBackOpensAndClosesExitDialog()
	{
		string folder = Play.NewDataFolder();
		// The first launch finishes onboarding. The loop adds launches 2, 3 and 4, and the run
		// below is the fifth.
		Play.RunIn(folder, "loader", BootTests.ThroughScenario("tap ProfileEditorController.countryChanged US", "tap ProfileEditorController.buttonOkClicked", "tap TrainerController.buttonNextClicked"));
		for (int launch = 2; launch < 5; launch++) Play.RunIn(folder, "loader", "quit");
		string output = Play.RunIn(folder, "loader", "wait 2", "show",
			"tap PromotionController.hide", "wait 1", "show",
			"tap HighlightController.buttonCloseClicked", "wait 1", "show",
			"press /Popup/Container/Button1", "wait 1", "show",
			"tap MenuController.buttonBackClicked", "show",
			"tap MenuController.buttonBackClicked", "show");
		// Each show catches one step of the startup queue, in order: promotion, then the Quests
		// highlight, then the rate-us popup, then the daily bonus. The tests require that no two
		// of these are open in the same show. Back then opens the exit dialog, and a second back
		// closes it.
		string[] screens = output.Split("scene mainmenu");
		Assert.Contains("open PromotionController", screens[1]);
		Assert.DoesNotContain("open HighlightController", screens[1]);
		Assert.Contains("text /Highlight/Container/Title: Quests", screens[2]);
		Assert.DoesNotContain("open PromotionController", screens[2]);
		Assert.DoesNotContain("open PopupController", screens[2]);
		Assert.Contains("text /Popup/Container/Title: Rate us", screens[3]);
		Assert.Contains("text /Popup/Container/Button1/Label: No", screens[3]);
		Assert.DoesNotContain("open HighlightController", screens[3]);
		Assert.DoesNotContain("open PopupController", screens[4]);
		Assert.Contains("open DailyLoginBonusController", screens[4]);
		Assert.Contains("open ExitController", screens[5]);
		Assert.DoesNotContain("open ExitController", screens[6]);
	}

	[Fact]
	public void SettingsChangesAreSavedAndResetDeletesEverythingAfterConfirming()
	{
		string folder = Play.NewDataFolder();
		// Opens settings and shows the defaults, then changes eight settings, closes, and reopens
		// to show the stored values.
		string output = Play.RunIn(folder, "loader", BootTests.ThroughScenario(
			"tap MenuController.buttonSettingsClicked", "wait 0.1", "show",
			"tap SettingsController.sfxChanged False",
			"tap SettingsController.controlChanged buttons",
			"tap SettingsController.accelerationChanged auto",
			"tap SettingsController.qualityChanged low",
			"tap SettingsController.languageChanged English",
			"tap SettingsController.sensitivityChanged 3",
			"tap SettingsController.speedUnitChanged False",
			"tap SettingsController.trafficDirChanged False",
			"tap SettingsController.buttonCloseClicked", "show",
			"tap MenuController.buttonSettingsClicked", "wait 0.1", "show"));
		string[] screens = output.Split("scene mainmenu");
		Assert.Contains("text /Settings/Container/Sfx/Label: ON", screens[1]);
		Assert.Contains("text /Settings/Container/Control/Value: gyro", screens[1]);
		Assert.DoesNotContain("open SettingsController", screens[2]);
		// The reopened screen shows sfx as OFF while music keeps its default ON, so only the
		// changed setting moved.
		Assert.Contains("text /Settings/Container/Sfx/Label: OFF", screens[3]);
		Assert.Contains("text /Settings/Container/Music/Label: ON", screens[3]);
		Assert.Contains("text /Settings/Container/Control/Value: buttons", screens[3]);
		Assert.Contains("text /Settings/Container/Acceleration/Value: auto", screens[3]);
		Assert.Contains("text /Settings/Container/Quality/Value: low", screens[3]);
		Assert.Contains("text /Settings/Container/Language/Value: English", screens[3]);
		string prefs = BootTests.Prefs(folder);
		Assert.Contains("\"sensitivity\":3.0", prefs);
		Assert.Contains("\"speedUnitKMH\":0", prefs);
		// Sensitivity, speed unit and traffic direction have no label in the show, so they are
		// checked in the saved preferences.
		Assert.Contains("\"trafficDirRight\":0", prefs);

		// A second launch resets the game and confirms with the popup's second button. That
		// replays the scenario scene, so onboarding is gone through again before a race and a
		// return home.
		output = Play.RunIn(folder, "loader", "wait 2",
			"tap MenuController.buttonSettingsClicked", "wait 0.1",
			"tap SettingsController.buttonResetGameClicked", "wait 0.1", "show",
			"press /Popup/Container/Button2", "wait 1", "show",
			"key Escape down", "wait 1", "tap ScenarioController.goToMenu", "key Escape up", "wait 2",
			"tap ProfileEditorController.buttonCancelClicked", "tap TrainerController.buttonNextClicked",
			"tap MenuController.buttonGarageClicked", "tap GarageController.buttonNextClicked",
			"tap MapController.buttonGoRaceList", "tap MapController.gotoRace", "wait 3",
			"tap InputController.pauseClicked", "tap InputController.homeClicked", "wait 2", "tap PromotionController.hide", "wait 1", "show");
		Assert.Contains("text /Popup/Container/Message: All your progress will be deleted. Are you sure?", output);
		Assert.Contains("text /Popup/Container/Button2/Label: Reset", output);
		Assert.Contains("scene scenario", output);
		// After the reset, the saved sensitivity key is gone from the preferences.
		Assert.DoesNotContain("\"sensitivity\"", BootTests.Prefs(folder));
		string home = output.Substring(output.LastIndexOf("scene mainmenu"));
		Assert.Matches("text /SharedMenus/TopBar/Name: Rider \\d+", home);
		// After the reset the home screen has a new generated name and no Quests highlight, unlike
		// the fifth launch of the startup-queue test.
		Assert.DoesNotContain("open HighlightController", home);
	}

	[Fact]
	public void TopBarButtonsOpenTheStore()
	{
		// Each top-bar button logs its own store screen: coins, tickets and VIP.
		string output = Play.Run("loader", BootTests.ThroughScenario(
			"tap SharedMenusController.buttonCoinClicked", "wait 0.1", "show",
			"tap SharedMenusController.buttonTicketClicked", "wait 0.1",
			"tap SharedMenusController.buttonVipLevelClicked", "wait 0.1"));
		Assert.Contains("open StoreController", output);
		Assert.Contains("Screen:Store Coins", output);
		Assert.Contains("Screen:Store Tickets", output);
		Assert.Contains("Screen:Store VIP", output);
	}

	[Fact]
	public void PopupButtonsRunTheirActionsAndDialogsClose()
	{
		// Pushes a coin notification and then a ticket one; the show sees only the ticket popup
		// with its Yes and No buttons. Then come a back press, a Yes on a second ticket popup, a
		// free-car popup and the exit dialog.
		string output = Play.Run("loader", BootTests.ThroughScenario(
			"tap GarnodorManager.pushNotificationReceived {\"freeCoin\":500}", "wait 0.1",
			"tap GarnodorManager.pushNotificationReceived {\"freeTicket\":1}", "wait 0.1", "show",
			"tap MenuController.buttonBackClicked", "show",
			"tap GarnodorManager.pushNotificationReceived {\"freeTicket\":1}", "wait 0.1",
			"press /Popup/Container/Button1", "wait 0.1", "show",
			"tap GarnodorManager.pushNotificationReceived {\"freeCar\":\"ducati_panigale\",\"freeDuration\":3600}", "show",
			"tap FreeCarPopupController.buttonCloseClicked", "show",
			"tap ExitController.display", "show",
			"tap ExitController.buttonStayClicked", "show",
			"tap ExitController.display", "tap ExitController.buttonQuitClicked", "show"));
		string[] screens = output.Split("scene mainmenu");
		// Seven shows plus the text before the first one give 8 pieces.
		Assert.Equal(8, screens.Length);
		Assert.Contains("text /Popup/Container/Message: You got 1 free tickets!", screens[1]);
		Assert.Contains("text /Popup/Container/Button2/Label: No", screens[1]);
		Assert.Contains("text /Popup/Container/Button1/Label: Yes", screens[1]);
		Assert.DoesNotContain("Label: OK", screens[1]);
		Assert.DoesNotContain("open PopupController", screens[2]);
		Assert.DoesNotContain("open PopupController", screens[3]);
		// Yes on the ticket popup opens the mini game instead of an OK step.
		Assert.Contains("open MiniGameController", screens[3]);
		Assert.Contains("open FreeCarPopupController", screens[4]);
		Assert.DoesNotContain("open FreeCarPopupController", screens[5]);
		Assert.Contains("open ExitController", screens[6]);
		Assert.DoesNotContain("open ExitController", screens[7]);
	}

	[Fact]
	public void NewVersionInTheSyncedSettingsAsksToUpdateAtMostOnceAnHour()
	{
		string folder = Play.NewDataFolder();
		Play.RunIn(folder, "loader", BootTests.ThroughScenario("tap ProfileEditorController.nameChanged Bob", "tap ProfileEditorController.buttonOkClicked"));
		string prefs = Path.Combine(folder, "PlayerPrefs.json");
		// The synced settings sit inside the preferences as an escaped JSON string, so the replace
		// matches the escaped quotes and turns newVersion on.
		File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("\\\"newVersion\\\":false", "\\\"newVersion\\\":true"));
		// The second popup button opens the store page for the game.
		string output = Play.RunOffline(folder, "loader", "wait 2", "show", "press /Popup/Container/Button2");
		Assert.Contains("text /Popup/Container/Title: New version", output);
		Assert.Contains("OpenURL market://details?id=com.example.motoracing", output);
		// A second launch right away does not ask again, so the prompt waits out its hour.
		Assert.DoesNotContain("New version", Play.RunOffline(folder, "loader", "wait 2", "show"));
	}
}
