// Stand-in for the plugin's Android billing class mobi.garnodor.billing.IAB (no Google Play billing here: unpaid).
using System.Collections.Generic;
using System.Linq;
using com.unity3d.player;
using Newtonsoft.Json;
using UnityEngine;

namespace mobi.garnodor.billing {
	public static class IAB {
		public static bool nextPurchaseSucceeds;
		static int orders;
		static Dictionary<string, object> owned = new Dictionary<string, object>();

		public static void queryInventory(string[] skus) {
			Debug.Log("IAB: inventory query " + string.Join(", ", skus));
			answer("queryInventorySucceeded", new {
				purchases = owned.Values,
				skus = skus.Select(sku => new { productId = sku, title = sku, price = "$0.99", price_currency_code = "USD", price_amount_micros = 990000 })
			});
		}

		public static void purchaseProduct(string sku, string type) {
			if (!nextPurchaseSucceeds) {
				answer("purchaseFailed", new { result = "User canceled.", response = 1 });
				return;
			}
			nextPurchaseSucceeds = false;
			string orderId = "GPA.0000-" + ++orders;
			object purchase = new { originalJson = JsonConvert.SerializeObject(new { orderId, productId = sku, purchaseState = 0 }), signature = "", productId = sku, orderId };
			if (type == "nonconsume") owned[sku] = purchase;
			answer("purchaseSucceeded", purchase);
		}

		public static void consumeProduct(string sku) {
			if (owned.Remove(sku, out object purchase)) answer("consumePurchaseSucceeded", purchase);
			else UnityPlayer.UnitySendMessage("GarnodorManager", "consumePurchaseFailed", "Item not owned: " + sku);
		}

		public static void consumeProducts(string[] skus) {
			foreach (string sku in skus) consumeProduct(sku);
		}

		static void answer(string methodName, object data) {
			UnityPlayer.UnitySendMessage("GarnodorManager", methodName, JsonConvert.SerializeObject(data));
		}
	}
}
