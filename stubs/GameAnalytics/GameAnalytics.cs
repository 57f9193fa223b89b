// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): events are accepted and nothing is sent.
namespace GameAnalyticsSDK {
	public enum GAResourceFlowType { Source, Sink }

	public enum GAProgressionStatus { Start, Complete, Fail }

	public enum GAErrorSeverity { Critical }

	public static class GameAnalytics {
		public static void NewDesignEvent(string eventName, float eventValue) { }
		public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId) { }
		public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId) { }
		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03) { }
		public static void NewErrorEvent(GAErrorSeverity severity, string message) { }
	}
}
