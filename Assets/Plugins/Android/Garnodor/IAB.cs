/*
 * Static bridge to an Android billing Java class for querying, buying and consuming products. The
 * static constructor runs on first use. It creates the Java class handle and routes
 * GarnodorManager's purchase-succeeded and purchase-failed events into one stored completion
 * callback. Each purchaseProduct call replaces that callback, so only the latest caller hears
 * results. The callback stays set after it fires.
 */
using UnityEngine;

namespace CyraRex
{
	public static class IAB
	{
		public delegate void purchaseCompletionEventDelegate(bool success, string message);

		static IAB()
		{
			pluginClass = new AndroidJavaClass ("mobi.garnodor.billing.IAB");
			GarnodorManager.purchaseSucceededEvent += purchase => purchaseCompletion?.Invoke (true, purchase.productId);
			GarnodorManager.purchaseFailedEvent += (error, errorCode) => purchaseCompletion?.Invoke (false, error);
		}

		private static AndroidJavaClass pluginClass;
		private static purchaseCompletionEventDelegate purchaseCompletion;

		public static void queryInventory(string[] skus)
		{
			// Cast to object so the array is passed as one Java argument and not spread over the
			// params list.
			pluginClass.CallStatic ("queryInventory", (object)skus);
		}

		public static void purchaseProduct(string sku, string type, purchaseCompletionEventDelegate completion)
		{
			purchaseCompletion = completion;
			pluginClass.CallStatic ("purchaseProduct", sku, type);
		}

		public static void consumeProduct(string sku)
		{
			pluginClass.CallStatic ("consumeProduct", sku);
		}

		public static void consumeProducts(string[] skus)
		{
			pluginClass.CallStatic ("consumeProducts", (object)skus);
		}
	}
}
