/*
 * Test screen for in-app billing: its buttons query two products, buy one as a consumable and one
 * as a nonconsumable, and consume one. The inventory listener is attached only while the component
 * is enabled.
 */
using UnityEngine;
using CyraRex;

public class BillingTest : MonoBehaviour
{
	public BillingTest ()
	{
	}

	void OnEnable()
	{
		GarnodorManager.queryInventorySucceededEvent += queryInventorySucceeded;
	}

	void OnDisable()
	{
		GarnodorManager.queryInventorySucceededEvent -= queryInventorySucceeded;
	}

	private void queryInventorySucceeded (System.Collections.Generic.List<Purchase> purchases, System.Collections.Generic.List<SkuInfo> skuinfos)
	{
		// Logs how many purchases the inventory returned and ignores the SKU details.
		Debug.Log (purchases.Count);
	}

	void OnGUI()
	{
		Matrix4x4 matrix = Matrix4x4.Scale(new Vector3(Screen.width/480f,Screen.height/400f, 1f));
		GUI.matrix = matrix;
		
		
		GUILayout.BeginArea(new Rect(48, 40, 384, 400));
		if(GUILayout.Button("Request Product Data")) {
			IAB.queryInventory (new string[]{ "new_coin_6", "new_coin_5" });
		}
		
		if(GUILayout.Button("Purchase Consumable")) {
			IAB.purchaseProduct("new_coin_6","consume",(success,message)=>
			    Debug.Log("Success: " + success));
		}
		if(GUILayout.Button("Purchase Nonconsumable")) {
			IAB.purchaseProduct ("new_coin_5", "nonconsume", (success, message) =>
			                       Debug.Log ("Success: " + success));
		}


		if(GUILayout.Button("Consume Product")) {
			IAB.consumeProduct("new_coin_5");
		}
		
		GUILayout.EndArea();
	}
}
