/*
 * Plain data for one purchase: raw JSON, signature, product id and order id.
 */
namespace CyraRex
{
	public class Purchase
	{
		public string originalJson;
		public string signature;
		public string productId;
		public string orderId;
	}
}
