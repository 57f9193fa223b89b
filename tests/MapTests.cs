/*
 * Checks the map screen reached from onboarding through the garage: career race points, the daily
 * race, the customizable mode, and buying weather on another map. ToMap appends each test's
 * commands after that route. Most assertions run Contains over the whole log, so they confirm that
 * a line appeared without pinning which show printed it. Tests that read saved preferences or
 * launch twice keep one folder from Play.NewDataFolder and read it back through BootTests.Prefs.
 */
using System.Linq;
using Xunit;

public class MapTests
{
	static string[] ToMap(params string[] commands)
	{
		// Starts from BootTests.ThroughScenario, then opens the garage and presses its next button
		// to land on the map.
		return BootTests.ThroughScenario("tap MenuController.buttonGarageClicked", "tap GarageController.buttonNextClicked").Concat(commands).ToArray();
	}

	[Fact]
	public void CareerRacePointShowsRaceInfoAndStartsTheRace()
	{
		string folder = Play.NewDataFolder();
		// The presses visit the multiplayer room, two more race points and the first race. The
		// test then opens the race list and starts the race; the final "wait 3" lets the loading
		// screen give way to the game scene.
		string output = Play.RunIn(folder, "loader", ToMap("show", "press /Map/container/modes/Multiplayer", "show",
			"press /Map/container/map/Village/101", "show", "press /Map/container/map/Village/102", "show",
			"press /Map/container/map/Village/1", "show", "tap MapController.buttonGoRaceList", "show", "tap MapController.gotoRace", "show", "wait 3", "show"));
		Assert.Contains("text /Map/container/title: Village", output);
		Assert.Contains("text /Map/container/races/title: Village Crew", output);
		Assert.Contains("text /Map/container/roomInfo/title: Rookie", output);
		Assert.Contains("text /Map/container/roomInfo/prize: 100", output);
		Assert.Contains("text /Map/container/roomInfo/title: Street", output);
		Assert.Contains("text /Map/container/roomInfo/prize: 200", output);
		Assert.Contains("text /Map/container/roomInfo/distance: 2 KM", output);
		Assert.Contains("text /Map/container/roomInfo/lockedLabel: Requires VIP 1", output);
		Assert.Contains("text /Map/container/raceInfo/mode: 2. Time Trial", output);
		Assert.Contains("text /Map/container/raceInfo/locked: Locked", output);
		Assert.Contains("text /Map/container/raceInfo/mode: 1. Race", output);
		Assert.Contains("text /Map/container/raceInfo/distance: 2 KM", output);
		Assert.Contains("text /Map/container/raceInfo/prize: 500©", output);
		Assert.Contains("text /Map/container/raceInfo/bonus: +250©", output);
		Assert.Contains("text /Loading/racing/racer0/name: Jack", output);
		Assert.Contains("scene game", output);
		// Starting a career race stores Racing as the last selected mode.
		Assert.Contains("\"lastSelectedGameMode\":\"Racing\"", BootTests.Prefs(folder));
	}

	[Fact]
	public void DailyRaceStartsWithTheDaysRace()
	{
		string output = Play.Run("loader", ToMap("press /Map/container/modes/Daily", "press /Map/container/daily/race", "show", "wait 3", "show"));
		Assert.Contains("text /Loading/racing/title: Race", output);
		Assert.Contains("text /Loading/racing/prize: 1,000", output);
		Assert.Contains("scene game", output);
	}

	[Fact]
	public void CustomizedRaceSavesItsSettingsForTheRaceAndNextLaunch()
	{
		string folder = Play.NewDataFolder();
		string output = Play.RunIn(folder, "loader", ToMap("press /Map/container/modes/Customizable", "press /Map/container/customizable/try",
			"press /Customize/container/laneSettings/twoWay", "show", "press /Customize/container/policeRate/increase", "press /Customize/container/policeRate/increase", "show",
			"tap CustomizeUIController.openModeSelect", "press /Customize/container/modes/elimination",
			"press /Customize/container/racingSettings/racerCountRow/racerCount/increase", "press /Customize/container/policeRate/increase", "press /Customize/container/weather/rain",
			"show", "tap CustomizeUIController.buttonStartClicked", "show"));
		Assert.Contains("text /Map/container/customizable/vipLock: Requires VIP 5", output);
		Assert.Contains("open CustomizeUIController", output);
		// The prize is printed at each show. It reads 1.04c before the two police-rate increases
		// and 1.15c after them, so the prize grows with the rate.
		Assert.Contains("text /Customize/container/prize: 1.04c", output);
		Assert.Contains("text /Customize/container/prize: 1.15c", output);
		// The last show follows the changes to mode, racer count, police rate and weather. There
		// the prize gets the big-prize title and is printed in a different form.
		Assert.Contains("text /Customize/container/prizeTitle: Big prize", output);
		Assert.Contains("text /Customize/container/prize: 6,373C", output);
		Assert.Contains("scene game", output);
		string prefs = BootTests.Prefs(folder);
		// The chosen settings are saved when the race starts, and are checked here from the saved
		// preferences.
		Assert.Contains("\"lastSelectedGameMode\":\"Customizable\"", prefs);
		Assert.Contains("\"customizableModeRaceType\":\"Elimination\"", prefs);
		Assert.Contains("\"customizableModeWeatherMode\":\"rain\"", prefs);
		Assert.Contains("\"customizableModeRacerCount\":2.0", prefs);
		Assert.Contains("\"customizableModePoliceRate\":0.3", prefs);
		Assert.Contains("\"lastSelectedLaneType\":\"Oneway\"", prefs);

		// A fresh launch in the same folder opens customizable mode directly through the map
		// controller and shows the saved Elimination mode.
		string again = Play.RunIn(folder, "loader", "wait 3", "tap MapController.tryCustomizableMode", "show");
		Assert.Contains("text /Customize/container/mode: Elimination", again);
	}

	[Fact]
	public void AnotherMapModeAndWeatherBoughtWithCoinsStartTheGame()
	{
		string folder = Play.NewDataFolder();
		// Selects Desert and reads the missions scores, then switches to police and buys Evening.
		// It tries Night, which the remaining coins can't cover, and finally starts the game on
		// Evening.
		string output = Play.RunIn(folder, "loader", ToMap("press /Map/container/maps/Desert", "press /Map/container/modes/Missions", "show",
			"press /Map/container/modes/Police", "press /Map/container/weathers/Evening", "press /Map/container/weathers/buy",
			"press /Map/container/weathers/Night", "press /Map/container/weathers/buy", "show",
			"press /Map/container/weathers/Evening", "press /Map/container/weathers/next", "wait 1", "show"));
		Assert.Contains("text /Map/container/title: Desert", output);
		Assert.Contains("text /Map/container/weathers/title: Missions", output);
		Assert.Contains("text /Map/container/weathers/Evening/score: 6,000", output);
		Assert.Contains("text /Map/container/weathers/title: Police Chase", output);
		// Scores are kept per mode: the same Evening entry reads 6,000 under missions and 0 under
		// police chase.
		Assert.Contains("text /Map/container/weathers/Evening/score: 0", output);
		Assert.Contains("text /Popup/Container/Message: You don't have enough coins for this item.", output);
		Assert.Contains("scene game", output);
		string prefs = BootTests.Prefs(folder);
		Assert.Contains("\"coins\":22000", prefs);
		// Evening is stored as both unlocked and last selected for Desert.
		Assert.Contains("\"Desert_Evening_Unlocked\":1", prefs);
		Assert.Contains("\"Desert_lastSelectedWeather\":\"Evening\"", prefs);
		Assert.Contains("\"lastSelectedGameMode\":\"Police\"", prefs);
	}
}
