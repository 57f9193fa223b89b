using Xunit;

public class SampleScreenTests
{
	[Fact]
	public void BillingTestQueriesInventoryAndPurchaseIsRefused()
	{
		string output = Play.Run("BillingTest", "click Request Product Data", "click Purchase Consumable", "show");
		Assert.Contains("Success: False", output);
		Assert.Contains("gui Button Consume Product", output);
	}
}
