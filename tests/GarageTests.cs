/*
 * Drives the garage screen with scripted command lists and checks the text log that Play returns.
 * Each test builds its commands with InGarage, which reaches the garage from a fresh launch. The
 * log is cut into per-show blocks on the "scene mainmenu" marker to check one moment at a time,
 * while Contains on the whole log checks one-off events such as coin sinks. Tests that need saved
 * state pass the same folder from Play.NewDataFolder to Play.RunIn, so a later run sees what an
 * earlier one stored.
 */
using System.IO;
using System.Linq;
using Xunit;

public class GarageTests
{
	/// <summary>
	/// Puts the route into the garage ahead of the caller's commands: wait for the launch, hold
	/// Escape, take the scenario's menu exit, then tap the garage button. Because the prefix comes
	/// first, every caller's commands start with the garage already open.
	/// </summary>
	static string[] InGarage(params string[] commands)
	{
		return new[] { "wait 2", "key Escape down", "wait 1", "tap ScenarioController.goToMenu", "wait 2", "tap MenuController.buttonGarageClicked", "wait 1" }.Concat(commands).ToArray();
	}

	/// <summary>
	/// Returns the log from the last "scene mainmenu" block to the end, so checks see only the
	/// final show. If the marker is absent, LastIndexOf gives -1 and Substring throws, which fails
	/// the test.
	/// </summary>
	static string LastShow(string output)
	{
		return output.Substring(output.LastIndexOf("scene mainmenu"));
	}

	[Fact]
	public void BuysABrowsedCarKeepsItSelectedAndOffersTheStoreWhenCoinsAreShort()
	{
		string folder = Play.NewDataFolder();
		// Buys the next car at 20,000 and moves on to a 60,000 car that the coins can't cover. It
		// then takes the popup's second button to the store and cancels back to the garage.
		string output = Play.RunIn(folder, "loader", InGarage("tap GarageController.buttonNextCarClicked", "show",
			"tap GarageController.buttonBuyClicked", "tap TrainerController.buttonNextClicked",
			"tap GarageController.buttonNextCarClicked", "tap GarageController.buttonBuyClicked", "wait 1", "show",
			"press /Popup/Container/Button2", "tap GarageController.buttonCancelClicked", "show"));
		Assert.Contains("/GarageController/container/purchase/price: 20,000©", output);
		Assert.Contains("Sink Coin 20000 CARPURCHASE", output);
		Assert.Contains("text /GarageController/container/purchase/price: 60,000©", output);
		Assert.Contains("open PopupController", output);
		Assert.Contains("You don't have enough coins for this item.", output);
		// The 60,000 car must not be charged, so only the 20,000 sink may appear.
		Assert.DoesNotContain("Sink Coin 60000", output);
		Assert.Contains("Screen:Store Coins", output);
		// After cancel, the garage shows the bought car with max speed 220, against 180 for the
		// starting car in the share test. No price line is shown because the car is owned.
		string back = LastShow(output);
		Assert.Contains("open StoreController", back);
		Assert.Contains("/GarageController/container/properties/maxSpeed: 220", back);
		Assert.DoesNotContain("purchase/price", back);

		// A second launch in the same folder reopens the garage on the 220 car, so the selection
		// survived the restart.
		output = Play.RunIn(folder, "loader", "wait 2", "tap MenuController.buttonGarageClicked", "wait 1", "show");
		Assert.Contains("/GarageController/container/properties/maxSpeed: 220", LastShow(output));
	}

	[Fact]
	public void TabsListTheOwnedCarsItemsAndStayShutForACarNotOwned()
	{
		string output = Play.Run("loader", InGarage("tap GarageController.tabClicked garageTabColors", "show",
			"tap GarageController.tabClicked garageTabDecals", "show",
			"tap GarageController.buttonNextCarClicked", "tap GarageController.tabClicked garageTabTires", "show"));
		// Skip(1) drops the log before the first show, so shows[i] is the block of show number i +
		// 1.
		string[] shows = output.Split("scene mainmenu").Skip(1).ToArray();
		Assert.Contains("/colors/content/item(Clone)/selected: selected", shows[0]);
		Assert.Contains("/colors/content/item(Clone)/purchase/price: 2,000©", shows[0]);
		Assert.Contains("/decals/content/item(Clone)/purchase/price: 1,500©", shows[1]);
		Assert.DoesNotContain("/colors/", shows[1]);
		// The third block follows a move to a car that is not owned. The tires tab lists no items
		// there, and only the car's 20,000 price is shown.
		Assert.DoesNotContain("content/item", shows[2]);
		Assert.Contains("/GarageController/container/purchase/price: 20,000©", shows[2]);
	}

	[Fact]
	public void ItemsPreviewUntilBoughtAndCancelRevertsThePreview()
	{
		// These are press prefixes; the number appended to them below picks one of the item(Clone)
		// entries.
		string colors = "press /GarageController/container/colors/content/item(Clone) ", tires = "press /GarageController/container/tires/content/item(Clone) ";
		string output = Play.Run("loader", InGarage("tap GarageController.tabClicked garageTabColors", colors + "1", "show",
			"tap GarageController.buttonCancelClicked", "show", colors + "1", "tap GarageController.buttonBuyClicked", colors + "0", colors + "1", "show",
			"tap GarageController.tabClicked garageTabTires", tires + "1", tires + "0", "show",
			"tap GarageController.tabClicked garageTabDecals", "press /GarageController/container/decals/content/item(Clone) 1", "tap GarageController.buttonBuyClicked"));
		string[] shows = output.Split("scene mainmenu").Skip(1).ToArray();
		string item = "/content/item(Clone)/";
		Assert.Contains("/buy: Buy", shows[0]);
		// The "\ntext" join checks that two dump lines sit next to each other: the previewed
		// color's price line is directly followed by its selected line.
		Assert.Contains("colors" + item + "purchase/price: 2,000©\ntext /GarageController/container/colors" + item + "selected", shows[0]);
		Assert.DoesNotContain("/buy: Buy", shows[1]);
		Assert.Contains("colors" + item + "selected: selected\ntext /GarageController/container/colors" + item + "purchase", shows[1]);
		Assert.Contains("Sink Coin 2000 GARAGEITEM", output);
		Assert.DoesNotContain("/buy: Buy", shows[2]);
		Assert.DoesNotContain("purchase/price", shows[2]);
		Assert.Contains("colors" + item + "selected", shows[2]);
		Assert.DoesNotContain("/buy: Buy", shows[3]);
		Assert.Contains("tires" + item + "selected: selected\ntext /GarageController/container/tires" + item + "purchase/price: 1,000©", shows[3]);
		// The 1,500 sink is the decal bought at the end, at the decal price seen in the tabs test.
		Assert.Contains("Sink Coin 1500 GARAGEITEM", output);
		Assert.Contains("Garage:Decal Purchased:1", output);
	}

	[Fact]
	public void UpgradesCostCoinsUntilDoneOrTheCoinsRunShort()
	{
		string up = "tap GarageController.buttonUpgradeClicked ";
		string output = Play.Run("loader", InGarage("tap GarageController.buttonNextCarClicked", "tap GarageController.buttonBuyClicked",
			"tap TrainerController.buttonNextClicked", "tap GarageController.tabClicked garageTabUpgrades", "show",
			up + "maxSpeed", up + "maxSpeed", up + "maxSpeed", up + "maxSpeed", up + "maxSpeed", up + "maxSpeed",
			up + "nitro", up + "nitro", up + "nitro", "wait 1", "show"));
		Assert.Contains("/upgrades/maxSpeedPrice: ©600", output);
		Assert.Contains("/upgrades/nitroPrice: ©600", output);
		// Counts occurrences of CARUPGRADE. Five max-speed upgrades reach 5/5, so the sixth tap is
		// not charged. Two nitro upgrades succeed before the third runs short. That gives 7.
		Assert.Equal(7, output.Split("CARUPGRADE").Length - 1);
		Assert.Contains("Sink Coin 1700 CARUPGRADE", output);
		string last = LastShow(output);
		Assert.Contains("/upgrades/maxSpeedLevel: 5/5", last);
		Assert.Contains("/upgrades/maxSpeedPrice: Done", last);
		Assert.Contains("/properties/maxSpeed: 244", last);
		Assert.Contains("/upgrades/nitroLevel: 2/5", last);
		Assert.Contains("/properties/nitro: 6", last);
		Assert.Contains("You don't have enough coins for this upgrade.", last);
	}

	[Fact]
	public void ScreenshotModeHidesTheGarageAndShareSavesAPicture()
	{
		string folder = Play.NewDataFolder();
		string output = Play.RunIn(folder, "loader", InGarage("tap ShareController.buttonPictureClicked", "show",
			"tap ShareController.buttonPictureShareClicked", "wait 1", "tap ShareController.buttonPictureCloseClicked", "show"));
		string[] shows = output.Split("scene mainmenu").Skip(1).ToArray();
		Assert.Contains("open ShareController", shows[0]);
		Assert.DoesNotContain("/GarageController/", shows[0]);
		Assert.DoesNotContain("/SharedMenus/", shows[0]);
		Assert.DoesNotContain("open ShareController", shows[1]);
		Assert.Contains("/GarageController/container/properties/maxSpeed: 180", shows[1]);
		// Exactly one PNG must land in the data folder, so one share writes one picture.
		Assert.Single(Directory.GetFiles(folder, "*.png"));
		Assert.Contains("Activity: startActivity", output);
		// Only the log after the garage click is searched for Exception. If that line is missing,
		// IndexOf returns -1 and Substring throws.
		Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("Button:Clicked:Garage")));
	}
}
