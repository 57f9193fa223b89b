using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyraRex
{
	public static class PGS
	{
		static PGS()
		{
			pluginClass = new AndroidJavaClass ("mobi.garnodor.games.PGS");
		}

		private static AndroidJavaClass pluginClass;

		/// <summary>
		/// Each read makes a new native call; nothing is cached.
		/// </summary>
		public static bool IsSignedIn
		{
			get {
				return pluginClass.CallStatic<bool> ("isSignedIn");
			}
		}

		public static void SignIn()
		{
			pluginClass.CallStatic ("signIn");
		}

		public static void SignOut()
		{
			pluginClass.CallStatic ("signOut");
		}

		/// <summary>
		/// Blocks on the native call and maps the returned JSON onto PlayerInfo by field name.
		/// </summary>
		public static PlayerInfo GetLocalPlayerInfo()
		{
			return JsonConvert.DeserializeObject<PlayerInfo> (pluginClass.CallStatic<string> ("getLocalPlayerInfo"));
		}

		public static void ShowAchievements()
		{
			pluginClass.CallStatic ("showAchievements");
		}

		public static void ShowLeaderboards()
		{
			pluginClass.CallStatic ("showLeaderboards");
		}

		public static void ShowQuestList()
		{
			pluginClass.CallStatic ("showQuestList");
		}

		public static void ShowStateChangedPopup(string questId)
		{
			pluginClass.CallStatic ("showStateChangedPopup", questId);
		}

		public static void UnlockAchievement(string achievementId)
		{
			pluginClass.CallStatic ("unlockAchievement", achievementId);
		}

		public static void IncrementEvent(string eventId, int steps)
		{
			pluginClass.CallStatic ("incrementEvent", eventId, steps);
		}

		public static void SubmitScore(string leaderboardId, long score, string scoreTag)
		{
			pluginClass.CallStatic ("submitScore", leaderboardId, score, scoreTag);
		}

		/// <summary>
		/// Returns synchronously, unlike LoadGifts, which returns nothing. Gift lists also arrive
		/// through GarnodorManager.giftsLoadedEvent.
		/// </summary>
		public static List<GiftRequest> GetLaunchGifts()
		{
			return JsonConvert.DeserializeObject<List<GiftRequest>> (pluginClass.CallStatic<string> ("getLaunchGifts"));
		}

		public static void LoadGifts()
		{
			pluginClass.CallStatic ("loadGifts");
		}

		/// <summary>
		/// The image is encoded to PNG bytes before the call, so the texture must be readable. A
		/// null image throws.
		/// </summary>
		public static void SendGift(string payload, string description, Texture2D image)
		{
			pluginClass.CallStatic ("sendGift", payload, description, image.EncodeToPNG ());
		}

		public static void SendWish(string payload, string description, Texture2D image)
		{
			pluginClass.CallStatic ("sendWish", payload, description, image.EncodeToPNG ());
		}

		public static void HandleGift(string requestId, bool accept)
		{
			pluginClass.CallStatic ("handleGift", requestId, accept);
		}

		public static void SaveSnapshot(string name, bool createIfMissing, byte[] data, string description)
		{
			// A byte[] does not convert to object[]. Unlike the string arrays in IAB, it therefore
			// goes through as one argument without a cast.
			pluginClass.CallStatic ("saveSnapshot", name, createIfMissing, data, description);
		}

		public static void LoadSnapshot(string name)
		{
			pluginClass.CallStatic ("loadSnapshot", name);
		}
	}
}
