/*
 * End-to-end tests of the daily login bonus, the daily race screen and the mini-game cases. Each
 * test runs the game from the loader scene through Play.RunIn with a script of commands, then
 * checks the text output and the PlayerPrefs.json left in the data folder. WithPrefs seeds that
 * file so a run starts from a chosen bonus day, date, ticket count or VIP level.
 * BootTests.ThroughScenario prefixes the steps that leave the scenario for the menu. Coin checks
 * assume a starting balance of 28,000, so each expected total is that plus the prize.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class BonusTests
{
	/// <summary>
	/// A prefs fragment in the form WithPrefs takes: comma-separated JSON members without the
	/// enclosing braces.
	/// </summary>
	public const string namedPlayer = "\"scenarioVideo\": 0, \"name\": \"Bob\", \"lastSelectedCarModel\": \"honda_cbr600rr\"";
	/// <summary>
	/// Read once, when the class is first used, in the current culture's short date format, the
	/// same form the game's saved dates are compared in below.
	/// </summary>
	static readonly string today = DateTime.Now.ToShortDateString();

	/// <summary>
	/// Wraps the fragment in braces and writes it as the folder's PlayerPrefs.json before the game
	/// starts. For example, "\"ticketCount\": 0" becomes {"ticketCount": 0}.
	/// </summary>
	public static string WithPrefs(string prefs)
	{
		string folder = Play.NewDataFolder();
		File.WriteAllText(Path.Combine(folder, "PlayerPrefs.json"), "{" + prefs + "}");
		return folder;
	}

	/// <summary>
	/// Finds the first "&lt;case&gt;CaseOpen:Won:&lt;kind&gt; &lt;n&gt;" log line and checks that
	/// the matching counter in the show text grew by n. If no line matches, Groups[2] is empty and
	/// int.Parse throws, which fails the test. A coin prize of 5000 must show 33,000, formatted
	/// with N0 in the current culture. A ticket prize of 2 with tickets 1 must show "Tickets: 3".
	/// </summary>
	static void AssertPrizePaid(string output, string show, string caseName, int tickets)
	{
		Match won = Regex.Match(output, caseName + @"CaseOpen:Won:(COIN|TICKET) (\d+)");
		int amount = int.Parse(won.Groups[2].Value);
		Assert.Contains(won.Groups[1].Value == "COIN" ? "TopBar/Coins: " + (28000 + amount).ToString("N0") : "TopBar/Tickets: " + (tickets + amount), show);
	}

	[Fact]
	public void DailyLoginBonusPaysTodaysCoinsOnceThenWaitsForTomorrow()
	{
		string folder = Play.NewDataFolder();
		// Opens the 28-day calendar, claims, then reopens it, with a show after each step so
		// shows[0..2] are the three states.
		string output = Play.RunIn(folder, "loader", BootTests.ThroughScenario(
			"tap MenuController.buttonDailyLoginRewardsClicked", "wait 1", "show",
			"tap DailyLoginBonusController.buttonClaimNowClicked", "wait 2", "show",
			"tap MenuController.buttonDailyLoginRewardsClicked", "wait 1", "show"));
		string[] shows = StoreTests.Shows(output);
		Assert.Contains("text /DailyLoginBonusController/containerBonus/days/Child0/reward: X1000", shows[0]);
		// Child0 to Child27 are the 28 day cells, and the last one pays X1.
		Assert.Contains("text /DailyLoginBonusController/containerBonus/days/Child27/reward: X1", shows[0]);
		Assert.Contains("text /DailyLoginBonusController/containerBonus/collect/label: COLLECT", shows[0]);
		Assert.DoesNotContain("open DailyLoginBonusController", shows[1]);
		// 28,000 plus the day-1 reward of 1,000, and the calendar has closed itself after the
		// claim.
		Assert.Contains("text /SharedMenus/TopBar/Coins: 29,000", shows[1]);
		// Reopened on the same day: a countdown replaces the collect button, and the claimed day 1
		// cell is gone while day 2 shows X2000.
		Assert.Matches(new Regex(@"containerBonus/waitTime: \d\d:\d\d:\d\d"), shows[2]);
		Assert.DoesNotContain("collect/label", shows[2]);
		Assert.DoesNotContain("days/Child0/reward", shows[2]);
		Assert.Contains("text /DailyLoginBonusController/containerBonus/days/Child1/reward: X2000", shows[2]);
		Assert.Contains("\"lastClaimedDailyLoginBonusDayNumber\":1", BootTests.Prefs(folder));
		// The next claim date is saved as tomorrow in the same short date form.
		Assert.Contains("\"nextLoginBonusDate\":\"" + DateTime.Now.AddDays(1).ToShortDateString() + "\"", BootTests.Prefs(folder));
	}

	[Fact]
	public void LoginBonusStartsOverAfterDay28AndAfterAMissedDay()
	{
		// One claim script shared by both runs; each run gets its own seeded folder.
		string[] claim = BootTests.ThroughScenario("tap DailyLoginBonusController.buttonClaimNowClicked", "wait 2", "show");
		// Day 28 already claimed and the claim date is today, so the claim pays day 1's 1,000
		// again.
		string afterDay28 = Play.RunIn(WithPrefs("\"lastClaimedDailyLoginBonusDayNumber\": 28, \"nextLoginBonusDate\": \"" + today + "\""), "loader", claim);
		// The saved next date is three days in the past, which counts as a missed day.
		string missedDayFolder = WithPrefs("\"lastClaimedDailyLoginBonusDayNumber\": 10, \"nextLoginBonusDate\": \"" + DateTime.Now.AddDays(-3).ToShortDateString() + "\"");
		string afterMissedDay = Play.RunIn(missedDayFolder, "loader", claim);
		Assert.Contains("text /SharedMenus/TopBar/Coins: 29,000", afterDay28);
		Assert.Contains("text /SharedMenus/TopBar/Coins: 29,000", afterMissedDay);
		// The trailing space makes the match stop after 11, so a longer number would not pass.
		Assert.Contains("DailyLoginBonus:Reset:11 ", afterMissedDay);
		Assert.Contains("\"lastClaimedDailyLoginBonusDayNumber\":8", BootTests.Prefs(missedDayFolder));
	}

	[Fact]
	public void SeventhLoginDayOpensAStandardCaseWithoutATicket()
	{
		// With day 6 claimed, claiming day 7 opens a standard case in the mini-game rather than
		// paying coins.
		string output = Play.RunIn(WithPrefs("\"lastClaimedDailyLoginBonusDayNumber\": 6, \"nextLoginBonusDate\": \"" + today + "\""), "loader",
			BootTests.ThroughScenario("tap DailyLoginBonusController.buttonClaimNowClicked", "wait 1", "show"));
		Assert.Contains("open MiniGameController", output);
		Assert.Contains("StandartCaseOpen:Won:", output);
		// The starting ticket count of 1 is unchanged, so opening this case costs no ticket.
		Assert.Contains("text /SharedMenus/TopBar/Tickets: 1", output);
	}

	[Fact]
	public void DailyRaceScreenShowsEachDaysPrizeAndTodaysRace()
	{
		// Opens the daily race screen, shows it, closes it through hide and shows again to prove
		// it closed.
		string output = Play.Run("loader", BootTests.ThroughScenario("tap MenuController.buttonDailyBonusClicked", "wait 1", "show", "tap DailyBonusController.hide", "show"));
		string[] shows = StoreTests.Shows(output);
		Assert.Contains("text /DailyBonusController/container/day1/day: Day 1", shows[0]);
		Assert.Contains("text /DailyBonusController/container/day1/coins: 1000", shows[0]);
		Assert.Contains("text /DailyBonusController/container/day1/tickets: 1", shows[0]);
		// Default prizes: day 1 pays 1000 coins and 1 ticket, day 6 pays 4000 coins and 3 tickets.
		Assert.Contains("text /DailyBonusController/container/day6/coins: 4000", shows[0]);
		Assert.Contains("text /DailyBonusController/container/day6/tickets: 3", shows[0]);
		Assert.Contains("text /DailyBonusController/container/race/label: RACE", shows[0]);
		Assert.Contains("text /DailyBonusController/dailyBonusLabel: Daily race", shows[0]);
		Assert.DoesNotContain("open DailyBonusController", shows[1]);
	}

	[Fact]
	public void DailyRaceWaitsForItsDateAndAfterDaySixShowsTheNextRace()
	{
		string[] open = BootTests.ThroughScenario("tap MenuController.buttonDailyBonusClicked", "wait 1", "show");
		// Three seeded runs of the same script: the next race is tomorrow, day 6 is claimed, or
		// day 7 is claimed.
		string waiting = Play.RunIn(WithPrefs("\"nextBonusDate\": \"" + DateTime.Now.AddDays(1).ToShortDateString() + "\""), "loader", open);
		string seventh = Play.RunIn(WithPrefs("\"lastClaimedDailyBonusDayNumber\": 6, \"nextBonusDate\": \"" + today + "\""), "loader", open);
		string afterLast = Play.RunIn(WithPrefs("\"lastClaimedDailyBonusDayNumber\": 7, \"nextBonusDate\": \"" + today + "\""), "loader", open);
		// Before the race date, a countdown appears both in the wait timer and in the screen
		// label, and no race button appears.
		Assert.Matches(new Regex(@"container/wait/timer: \d\d:\d\d:\d\d"), waiting);
		Assert.Matches(new Regex(@"dailyBonusLabel: \d\d:\d\d:\d\d"), waiting);
		Assert.DoesNotContain("container/race/label", waiting);
		// After day 6, the day6 cell shows 5000 instead of the default 4000.
		Assert.Contains("text /DailyBonusController/container/day6/coins: 5000", seventh);
		Assert.Contains("text /DailyBonusController/container/race/label: RACE", seventh);
		// After day 7, the cells return to their defaults and the label reads Daily race again.
		Assert.Contains("text /DailyBonusController/container/day6/coins: 4000", afterLast);
		Assert.Contains("text /DailyBonusController/dailyBonusLabel: Daily race", afterLast);
	}

	[Fact]
	public void MiniGameSpendsATicketOnAStandardCaseSpinsToThePrizeAndPaysItAndPremiumCaseIsUnpaid()
	{
		// The premium case is tapped first and its payment popup is closed. Then the standard case
		// is opened, with shows 1 second and 21 seconds in, and the mini-game is left with Back.
		string output = Play.Run("loader", BootTests.ThroughScenario(
			"tap MenuController.buttonBonusGameClicked", "tap MiniGameController.buttonPremiumCaseClicked", "show", "tap PopupController.buttonCloseClicked",
			"tap MiniGameController.buttonStandartCaseClicked", "wait 1", "show", "wait 20", "show", "tap MiniGameController.buttonBackClicked", "show"));
		string[] shows = StoreTests.Shows(output);
		Assert.Contains("text /MiniGameController/container/standartPieces/s3/text: 5,000", shows[0]);
		Assert.Contains("text /MiniGameController/container/premiumCaseBuyButton/price: Buy $0.99", shows[0]);
		// Without VIP the premium case goes to a purchase, which fails as canceled, so nothing is
		// paid.
		Assert.Contains("text /Popup/Container/Message: Payment failed: User canceled.", shows[0]);
		// One second in, the one starting ticket is spent but the coins are unchanged, so the
		// prize is paid only after the spin.
		Assert.Contains("text /SharedMenus/TopBar/Tickets: 0", shows[1]);
		Assert.Contains("text /SharedMenus/TopBar/Coins: 28,000", shows[1]);
		// The tickets base is 0 because the case's ticket was spent.
		AssertPrizePaid(output, shows[2], "Standart", 0);
		Assert.Contains("open MiniGameController", shows[2]);
		Assert.DoesNotContain("open MiniGameController", shows[3]);
	}

	[Fact]
	public void MiniGameWithoutTicketsOffersTheTicketStore()
	{
		// With ticketCount 0 the standard case is refused; Button2 of the popup then leads to the
		// ticket store.
		string output = Play.RunIn(WithPrefs("\"ticketCount\": 0"), "loader", BootTests.ThroughScenario(
			"tap MenuController.buttonBonusGameClicked", "tap MiniGameController.buttonStandartCaseClicked", "show",
			"press /Popup/Container/Button2", "show"));
		string[] shows = StoreTests.Shows(output);
		Assert.Contains("text /Popup/Container/Message: You have no tickets left.", shows[0]);
		Assert.Contains("text /Popup/Container/Button2/Label: Buy", shows[0]);
		// No case is opened when the game is out of tickets.
		Assert.DoesNotContain("CaseOpen:Won", output);
		Assert.Contains("text /StoreController/container/ticketsTab/ticketPack1/tickets: 5", shows[1]);
	}

	[Fact]
	public void VipSeesItsStoreBonusGetsAFreePremiumCaseThenWaitsForTheNextOne()
	{
		// VIP point 10 is seeded. The store's coin and VIP tabs are shown, the store is closed,
		// and the free premium case is opened and given 22 seconds to pay out.
		string ready = Play.RunIn(WithPrefs("\"playerVipPoint\": 10"), "loader", BootTests.ThroughScenario(
			"tap StoreController.display Coins", "show", "tap StoreController.display Vip", "show", "tap StoreController.hide True",
			"tap MenuController.buttonBonusGameClicked", "show", "tap MiniGameController.buttonPremiumCaseClicked", "wait 22", "show"));
		// The seeded free-case date is five hours ahead, so the free button is replaced by a
		// countdown and the paid button.
		string waiting = Play.RunIn(WithPrefs("\"playerVipPoint\": 10, \"nextFreePremiumCaseDate\": \"" + DateTime.Now.AddHours(5).ToString() + "\""), "loader",
			BootTests.ThroughScenario("tap MenuController.buttonBonusGameClicked", "show"));
		string[] shows = StoreTests.Shows(ready);
		// shows[0] is the coins tab, which carries the VIP bonus line.
		Assert.Contains("text /StoreController/container/vipComment: VIP bonus: +5% coins with every purchase", shows[0]);
		Assert.Contains("text /StoreController/container/vipTab/vipPoint: 10", shows[1]);
		Assert.Contains("text /MiniGameController/container/premiumCaseFreeButton/label: FREE", shows[2]);
		Assert.DoesNotContain("premiumCaseBuyButton", shows[2]);
		// The tickets base is 1 because the free premium case spends no ticket.
		AssertPrizePaid(ready, shows[3], "Premium", 1);
		// A free case opens no purchase popup.
		Assert.DoesNotContain("open PopupController", ready);
		// Less than five hours remain by the time the screen is shown, so the hour field reads 04.
		Assert.Matches(new Regex(@"premiumCaseTimer/time: 04:59:\d\d"), waiting);
		Assert.Contains("premiumCaseBuyButton/price: Buy $0.99", waiting);
		Assert.DoesNotContain("premiumCaseFreeButton", waiting);
	}
}
