// Stand-in for the plugin's Android games-services class mobi.garnodor.games.PGS (no Google Play Games here: a local player, gifts and snapshots kept for the run).
using System.Collections.Generic;
using com.unity3d.player;
using Newtonsoft.Json;
using UnityEngine;

namespace mobi.garnodor.games {
	public static class PGS {
		const string playerId = "local_player";
		const string playerName = "Local Player";
		const string avatarUrl = "http://avatar.example/local_player.png";
		const int giftType = 1;
		const int wishType = 2;
		static bool signedIn;
		static int lastGiftID;
		static SortedDictionary<int, object> gifts = new SortedDictionary<int, object>();
		static Dictionary<string, byte[]> snapshots = new Dictionary<string, byte[]>();

		public static bool isSignedIn() {
			return signedIn;
		}

		public static void signIn() {
			signedIn = true;
			answer("authenticationSucceeded", playerId);
		}

		public static void signOut() {
			signedIn = false;
			answer("userSignedOut", "");
		}

		public static string getLocalPlayerInfo() {
			return JsonConvert.SerializeObject(signedIn ? new { name = playerName, avatarUrl, playerId } : null);
		}

		public static void showAchievements() {
			Debug.Log("PGS: achievements shown");
		}

		public static void showLeaderboards() {
			Debug.Log("PGS: leaderboards shown");
		}

		public static void showQuestList() {
			Debug.Log("PGS: quest list shown");
		}

		public static void showStateChangedPopup(string questId) {
			Debug.Log("PGS: quest " + questId + " state shown");
		}

		public static void unlockAchievement(string achievementId) {
			answer("unlockAchievementSucceeded", achievementId);
		}

		public static void incrementEvent(string eventId, int steps) {
		}

		public static void submitScore(string leaderboardId, long score, string scoreTag) {
			answer("submitScoreSucceeded", "");
		}

		public static string getLaunchGifts() {
			return "[]";
		}

		public static void loadGifts() {
			answer("giftsLoaded", JsonConvert.SerializeObject(gifts.Values));
		}

		public static void sendGift(string payload, string description, byte[] image) {
			keep(giftType, payload);
		}

		public static void sendWish(string payload, string description, byte[] image) {
			keep(wishType, payload);
		}

		public static void handleGift(string requestId, bool accept) {
			gifts.Remove(int.Parse(requestId));
		}

		public static void saveSnapshot(string name, bool createIfMissing, byte[] data, string description) {
			if (createIfMissing || snapshots.ContainsKey(name)) snapshots[name] = data;
		}

		public static void loadSnapshot(string name) {
			if (snapshots.TryGetValue(name, out byte[] data)) answer("loadSnapshotSucceeded", JsonConvert.SerializeObject(new { Data = data }));
			else answer("loadSnapshotFailed", "4000");
		}

		static void keep(int type, string payload) {
			lastGiftID++;
			gifts[lastGiftID] = new { ID = lastGiftID.ToString(), PayLoad = payload, Type = type, SenderName = playerName, SenderIconURI = avatarUrl };
		}

		static void answer(string methodName, string message) {
			UnityPlayer.UnitySendMessage("GarnodorManager", methodName, message);
		}
	}
}
