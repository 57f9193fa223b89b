/*
 * Exercises the store, promotion, starter pack and sign-in screens from the main menu, where every
 * purchase tried here is refused, so balances move only through free offers. Each test issues its
 * commands, dumps state with show and reads the dumps back through Shows. Coin totals are checked
 * against the 28,000 balance seen when nothing has been paid.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class StoreTests
{
	public static string[] Shows(string output)
	{
		// Splitting on the main menu scene line and skipping the text before its first occurrence
		// gives one part per occurrence; "boot\nscene mainmenu\nA\nscene mainmenu\nB" yields {
		// "A\n", "B" }.
		return output.Split("scene mainmenu\n").Skip(1).ToArray();
	}

	[Fact]
	public void PacksAndPremiumCaseAreUnpaidAndEachTabShowsItsPacks()
	{
		// Coin pack, ticket pack and premium case are tried in turn, with a show after each
		// refusal popup, so every dump carries the cancellation message and the unchanged coins.
		string output = Play.Run("loader", BootTests.ThroughScenario(
			"tap StoreController.display Coins", "tap StoreController.buttonCoinPackClicked coinPack2", "show", "tap PopupController.buttonCloseClicked",
			"press /StoreController/container/tabs/tickets", "tap StoreController.buttonTicketPackClicked ticketPack1", "show", "tap PopupController.buttonCloseClicked",
			"press /StoreController/container/tabs/vip", "tap StoreController.buyPremiumCase", "show"));
		string[] shows = Shows(output);
		Assert.Contains("text /StoreController/container/coinsTab/coinPack2/coins: 60,000", shows[0]);
		Assert.Contains("text /StoreController/container/coinsTab/coinPack2/price: $0.99", shows[0]);
		Assert.Contains("text /StoreController/container/ticketsTab/ticketPack2/tickets: 30", shows[1]);
		Assert.Contains("text /StoreController/container/ticketsTab/ticketPack2/discount: 20% off", shows[1]);
		// Switching to the tickets tab must drop the coins tab's labels from the dump.
		Assert.DoesNotContain("coinsTab", shows[1]);
		Assert.Contains("text /StoreController/container/vipTab/vipPoint: 0", shows[2]);
		Assert.Contains("text /StoreController/container/vipTab/level5: 500", shows[2]);
		Assert.All(shows, s => Assert.Contains("text /Popup/Container/Message: Payment failed: User canceled.", s));
		Assert.All(shows, s => Assert.Contains("text /SharedMenus/TopBar/Coins: 28,000", s));
		Assert.Contains("text /SharedMenus/TopBar/Tickets: 1", shows[2]);
	}

	[Fact]
	public void FreeOffersPaySignInAtOnceAndRateOnlyAfterOver5sAwayAndTheFreeCoinsPromptIsNotAskedAgain()
	{
		// Hiding the store prompts for free coins and Yes opens the free tab. The sign-in offer
		// pays 1,000 at once; the rate offer pays nothing after 2 seconds away but 500 after 10.
		// Hiding the store again must not prompt again.
		string output = Play.Run("loader", BootTests.ThroughScenario(
			"tap StoreController.display Coins", "tap StoreController.hide False", "show", "press /Popup/Container/Button2", "show",
			"press /StoreController/container/freeTab/offers/FreeOffer(Clone) 1", "wait 2", "show", "tap PopupController.buttonCloseClicked",
			"press /StoreController/container/freeTab/offers/FreeOffer(Clone) 0", "away 2", "show", "away 10", "wait 2", "show", "tap PopupController.buttonCloseClicked",
			"press /StoreController/container/tabs/coins", "tap StoreController.hide False", "show"));
		string[] shows = Shows(output);
		Assert.Contains("text /Popup/Container/Message: Would you like to earn free coins?", shows[0]);
		Assert.Contains("text /Popup/Container/Button2/Label: Yes", shows[0]);
		Assert.Contains("text /StoreController/container/freeTab/offers/FreeOffer(Clone)/coins: 500", shows[1]);
		Assert.Contains("text /StoreController/container/freeTab/offers/FreeOffer(Clone)/coins: 1,000", shows[1]);
		Assert.Contains("text /StoreController/container/freeTab/offers/FreeOffer(Clone)/title: Sign in", shows[1]);
		Assert.Contains("text /StoreController/container/freeTab/offers/FreeOffer(Clone)/title: Rate us", shows[1]);
		// 29,000 here and 29,500 later are 28,000 plus the 1,000 and 500 offers.
		Assert.Contains("text /Popup/Container/Message: The coins have been added to your account.", shows[2]);
		Assert.Contains("text /SharedMenus/TopBar/Coins: 29,000", shows[2]);
		Assert.DoesNotContain("FreeOffer(Clone)/coins: 1,000", shows[2]);
		Assert.Contains("OpenURL market://details?id=com.example.racingfevermoto", output);
		// After only 2 seconds away no popup opens and the rate offer remains listed.
		Assert.DoesNotContain("open PopupController", shows[3]);
		Assert.Contains("text /StoreController/container/freeTab/offers/FreeOffer(Clone)/title: Rate us", shows[3]);
		Assert.Contains("text /SharedMenus/TopBar/Coins: 29,000", shows[3]);
		Assert.Contains("text /Popup/Container/Title: Thank you!", shows[4]);
		Assert.Contains("text /SharedMenus/TopBar/Coins: 29,500", shows[4]);
		Assert.DoesNotContain("title: Rate us", shows[4]);
		Assert.DoesNotContain("open StoreController", shows[5]);
		Assert.DoesNotContain("open PopupController", shows[5]);
	}

	[Fact]
	public void PromotionIsFetchedOnceItsBuyIsUnpaidAndClosingMarksItShown()
	{
		// The folder comes from BonusTests.WithPrefs and is reused, so the second launch sees the
		// shown flag the first one saved.
		string folder = BonusTests.WithPrefs(BonusTests.namedPlayer);
		string first = Play.RunIn(folder, "loader", "wait 2", "tap PromotionController.buttonBuyClicked", "show", "tap PopupController.buttonCloseClicked", "tap PromotionController.hide", "show");
		string[] shows = Shows(first);
		Assert.Contains("WWW GET http://racing-server.example/promotion.png", first);
		Assert.Contains("open PromotionController", shows[0]);
		Assert.Contains("text /PromotionController/container/oldPrice: $3.99", shows[0]);
		// The pattern accepts 59:00 to 59:59, so under a minute of the hour may pass before the
		// dump.
		Assert.Matches(new Regex(@"text /PromotionController/container/timeLeft: 59:[0-5]\d"), shows[0]);
		Assert.Contains("text /Popup/Container/Message: User canceled.", shows[0]);
		Assert.Contains("text /SharedMenus/TopBar/Coins: 28,000", shows[0]);
		Assert.DoesNotContain("open PromotionController", shows[1]);
		Assert.Contains("\"isPromotionPromotedpromotion1\":1", BootTests.Prefs(folder));

		// A second launch in the same folder must not fetch the promotion image again.
		string second = Play.RunIn(folder, "loader", "wait 2", "show");
		Assert.DoesNotContain("promotion.png", second);
	}

	[Fact]
	public void StarterPackCountsDownAndItsBuyIsUnpaid()
	{
		string output = Play.Run("loader", BootTests.ThroughScenario("tap MenuController.buttonStarterPackClicked", "wait 1",
			"tap StarterPackController.buttonBuyClicked", "show", "tap PopupController.buttonCloseClicked", "tap StarterPackController.buttonCloseClicked", "show"));
		string[] shows = Shows(output);
		Assert.Contains("open StarterPackController", shows[0]);
		Assert.Contains("text /StarterPackController/container/coins: 10,000 coins", shows[0]);
		Assert.Contains("text /StarterPackController/container/tickets: 10 tickets", shows[0]);
		// Either the full 24:00:00 or any value in the minute below it passes, since the countdown
		// may already be running.
		Assert.Matches(new Regex(@"text /StarterPackController/container/timeLeft: (23:59:[0-5]\d|24:00:00)"), shows[0]);
		Assert.Contains("text /Popup/Container/Message: User canceled.", shows[0]);
		Assert.Contains("text /SharedMenus/TopBar/Coins: 28,000", shows[0]);
		Assert.Contains("text /SharedMenus/TopBar/Tickets: 1", shows[0]);
		Assert.DoesNotContain("open StarterPackController", shows[1]);
		Assert.Matches(new Regex(@"text /StarterPackController/iconTimeLeftLabel: (23:59:[0-5]\d|24:00:00)"), shows[1]);
	}

	[Fact]
	public void PlayCenterSignInPaysTheSignInOfferOnceAndSignOutShowsSignInAgain()
	{
		// Signing in raises coins from 28,000 to 29,000 once, and they stay there after signing
		// out; the last three taps must each log a shown line.
		string output = Play.Run("loader", BootTests.ThroughScenario(
			"tap MenuController.buttonPlayCenterClicked", "show",
			"tap PlayCenterController.buttonLoginClicked", "wait 2", "show",
			"tap PlayCenterController.buttonSignoutClicked", "show",
			"tap PlayCenterController.buttonHighScoresClicked", "show", "tap PlayCenterController.buttonAchievementsClicked",
			"tap PlayCenterController.buttonQuestsClicked"));
		string[] shows = Shows(output);
		Assert.Contains("text /PlayCenterController/container/userName: ...", shows[0]);
		Assert.Contains("text /PlayCenterController/container/login/label: Sign in", shows[0]);
		Assert.Contains("text /PlayCenterController/container/userName: Local Player", shows[1]);
		Assert.Contains("text /PlayCenterController/container/signout/label: Sign out", shows[1]);
		Assert.Contains("text /SharedMenus/TopBar/Coins: 29,000", shows[1]);
		Assert.Contains("text /PlayCenterController/container/login/label: Sign in", shows[2]);
		Assert.Contains("text /PlayCenterController/container/signout/label: Sign out", shows[3]);
		Assert.Contains("text /SharedMenus/TopBar/Coins: 29,000", shows[3]);
		Assert.Contains("PGS: leaderboards shown", output);
		Assert.Contains("PGS: achievements shown", output);
		Assert.Contains("PGS: quest list shown", output);
	}
}
