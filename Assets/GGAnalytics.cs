/*
 * Singleton wrapper over the GameAnalytics SDK. Each Send method writes the event's fields to the
 * Unity log and then passes them unchanged to the matching GameAnalytics call. Callers use the
 * static read-only instance. The class holds no state of its own, so events go out in the order
 * the methods are called.
 */
using GameAnalyticsSDK;
using UnityEngine;

public class GGAnalytics {
	public static readonly GGAnalytics instance = new GGAnalytics();

	/// <summary>
	/// eventValue is 0 when the caller leaves it out.
	/// </summary>
	public void SendDesignEvent(string eventName, float eventValue = 0f) {
		Debug.Log("GameAnalytics design event: " + eventName + " " + eventValue);
		GameAnalytics.NewDesignEvent(eventName, eventValue);
	}

	public void SendBusinessEvent(string currency, int amount, string itemType, string itemId) {
		Debug.Log("GameAnalytics business event: " + currency + " " + amount + " " + itemType + " " + itemId);
		GameAnalytics.NewBusinessEvent(currency, amount, itemType, itemId);
	}

	/// <summary>
	/// flowType tells GameAnalytics whether this amount of currency was gained or spent.
	/// </summary>
	public void SendResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId) {
		Debug.Log("GameAnalytics resource event: " + flowType + " " + currency + " " + amount + " " + itemType + " " + itemId);
		GameAnalytics.NewResourceEvent(flowType, currency, amount, itemType, itemId);
	}

	public void SendProgressionEvent(GAProgressionStatus status, string progression01, string progression02, string progression03) {
		Debug.Log("GameAnalytics progression event: " + status + " " + progression01 + " " + progression02 + " " + progression03);
		GameAnalytics.NewProgressionEvent(status, progression01, progression02, progression03);
	}

	public void SendErorEvent(GAErrorSeverity severity, string message) {
		Debug.Log("GameAnalytics error event: " + severity + " " + message);
		GameAnalytics.NewErrorEvent(severity, message);
	}
}
