/*
 * Store product details: id, title, price text, currency code and price_amount_micros.
 */
namespace CyraRex
{
	public class SkuInfo
	{
		public string productId;
		public string title;
		public string price;
		public string price_currency_code;
		public long price_amount_micros;
	}
}
