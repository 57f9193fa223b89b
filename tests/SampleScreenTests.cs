/*
 * Runs the sample scenes directly, clicking their GUI buttons by label or tapping handlers, and
 * checks the printed GUI dump. Each test uses a fresh data folder through Play.Run, so no state
 * carries over between them.
 */
using System.Text.RegularExpressions;
using Xunit;

public class SampleScreenTests
{
	[Fact]
	public void BillingTestQueriesInventoryAndPurchaseIsRefused()
	{
		string output = Play.Run("BillingTest", "click Request Product Data", "click Purchase Consumable", "click Purchase Nonconsumable", "click Consume Product", "show");
		// A line that is exactly 0 must appear, and the two purchases must both report Success:
		// False.
		Assert.Matches(new Regex("^0$", RegexOptions.Multiline), output);
		Assert.Equal(2, Regex.Matches(output, "Success: False").Count);
		Assert.Contains("gui Button Consume Product", output);
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void AdmobTestButtonsReachTheAdsPlugin()
	{
		string output = Play.Run("AdmobTest", "click Init", "click Create banner", "click Destroy Banner", "click Request Interstitial", "click Display Interstitial", "show");
		Assert.Contains("gui Button Display Interstitial", output);
		Assert.DoesNotContain("Exception", output);
		Assert.DoesNotContain("error", output);
	}

	[Fact]
	public void LevelSendsLoadsAndHandlesGifts()
	{
		string output = Play.Run("level", "click SEND", "click WISH", "click LOAD", "show",
			"click 1 kitap 1 Local Player http://avatar.example/local_player.png", "click CLEAR", "show", "click LOAD", "show");
		// Each part is one dump: after send, wish and load both gift buttons appear, clearing
		// removes all of them, and reloading leaves out the gift clicked earlier.
		string[] screens = output.Split("scene level");
		Assert.Contains("gui Button 1 kitap 1 Local Player", screens[1]);
		Assert.Contains("gui Button 2 kitap 2 Local Player", screens[1]);
		Assert.DoesNotContain("kitap", screens[2]);
		Assert.DoesNotContain("gui Button 1 kitap", screens[3]);
		Assert.Contains("gui Button 2 kitap 2 Local Player", screens[3]);
	}

	[Fact]
	public void LevelSavesAndLoadsItsTextAsSnapshot()
	{
		// Loading a snapshot fills the text field, a new snapshot with empty data clears it, and
		// selecting save1 brings the earlier text back.
		string output = Play.Run("level", "tap GarnodorManager.loadSnapshotSucceeded {\"Data\":\"aABpAA==\"}", "show",
			"tap GarnodorManager.snapshotListUserRequestedNewSnapshot x", "tap GarnodorManager.loadSnapshotSucceeded {\"Data\":\"\"}", "show",
			"tap GarnodorManager.snapshotListUserSelectedSnapshot {\"Name\":\"save1\"}", "show");
		string[] screens = output.Split("scene level");
		Assert.Contains("gui TextField hi\n", screens[1]);
		Assert.Contains("gui TextField \n", screens[2]);
		Assert.Contains("gui TextField hi\n", screens[3]);
	}
}
