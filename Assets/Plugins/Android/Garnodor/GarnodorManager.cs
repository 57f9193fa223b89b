/*
 * Receives callbacks as single strings on one persistent GameObject and republishes them as typed
 * static C# events for push, referral, gyro, connectivity, sign-in, achievements, scores, quests,
 * gifts, billing, saved-game snapshots and ad mediation. The static constructor runs when the type
 * is first touched, for example when a listener subscribes, and creates the GarnodorManager object
 * unless one already exists. Each handler checks whether its event has listeners, converts the
 * string payload (JSON through Json.NET, an integer, a boolean or a colon-separated quaternion)
 * and raises the event synchronously. Payloads are parsed only when someone listens, so a
 * malformed payload throws only then.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Newtonsoft.Json;


public class GarnodorManager : MonoBehaviour
{
	/// <summary>
	/// The events are static, so subscribers need no reference to the GameObject. A listener added
	/// with += stays attached after its owner is destroyed until it is removed with -=, which is
	/// why the test scripts unsubscribe in OnDisable.
	/// </summary>
	public static event mediationInterstitialClickedEventDelegate mediationInterstitialClickedEvent;
	public static event mediationInterstitialFailedEventDelegate mediationInterstitialFailedEvent;
	public static event mediationInterstitialLoadedEventDelegate mediationInterstitialLoadedEvent;
	public static event snapshotListCanceledEventDelegate snapshotListCanceledEvent;
	public static event snapshotListUserRequestedNewSnapshotEventDelegate snapshotListUserRequestedNewSnapshotEvent;
	public static event snapshotListUserSelectedSnapshotEventDelegate snapshotListUserSelectedSnapshotEvent;
	public static event consumePurchaseFailedEventDelegate consumePurchaseFailedEvent;
	public static event consumePurchaseSucceededEventDelegate consumePurchaseSucceededEvent;
	public static event purchaseFailedEventDelegate purchaseFailedEvent;
	public static event purchaseSucceededEventDelegate purchaseSucceededEvent;
	public static event queryInventoryFailedEventDelegate queryInventoryFailedEvent;
	public static event queryInventorySucceededEventDelegate queryInventorySucceededEvent;
	public static event giftsLoadedEventDelegate giftsLoadedEvent;
	public static event requestReceivedEventDelegate requestReceivedEvent;
	public static event questCompletedEventDelegate questCompletedEvent;
	public static event questListLauncherAcceptedQuestEventDelegate questListLauncherAcceptedQuestEvent;
	public static event userSignedOutEventDelegate userSignedOutEvent;
	public static event questClaimedRewardsForQuestMilestoneEventDelegate questClaimedRewardsForQuestMilestoneEvent;
	public static event submitScoreSucceededEventDelegate submitScoreSucceededEvent;
	public static event submitScoreFailedEventDelegate submitScoreFailedEvent;
	public static event incrementAchievementFailedEventDelegate incrementAchievementFailedEvent;
	public static event incrementAchievementSucceededEventDelegate incrementAchievementSucceededEvent;
	public static event unlockAchievementFailedEventDelegate unlockAchievementFailedEvent;
	public static event unlockAchievementSucceededEventDelegate unlockAchievementSucceededEvent;
	public static event revealAchievementFailedEventDelegate revealAchievementFailedEvent;
	public static event revealAchievementSucceededEventDelegate revealAchievementSucceededEvent;
	public static event authenticationFailedEventDelegate authenticationFailedEvent;
	public static event authenticationSucceededEventDelegate authenticationSucceededEvent;
	public static event mailStatusChangedEventDelegate mailStatusChangedEvent;
	public static event connectivityChangedEventDelegate connectivityChangedEvent;
	public static event gyroChangedEventDelegate gyroChangedEvent;
	public static event gyroOrientationChangedEventDelegate gyroOrientationChangedEvent;
	public static event referrerReceivedEventDelegate referrerReceivedEvent;
	public static event pushNotificationReceivedEventDelegate pushNotificationReceivedEvent;
	public static event pushRegistrationCompleteEventDelegate pushRegistrationCompleteEvent;
	public static event googleAppInvitationFinishedEventDelegate googleAppInvitationFinishedEvent;



	public static event mediationBannerLoadedEventDelegate mediationBannerLoadedEvent;
	public static event billingNotSupportedEventDelegate billingNotSupportedEvent;
	public static event billingSupportedEventDelegate billingSupportedEvent;
	public static event loadSnapshotFailedEventDelegate loadSnapshotFailedEvent;
	public static event loadSnapshotSucceededEventDelegate loadSnapshotSucceededEvent;

	/// <summary>
	/// A static constructor runs at most once per type, so this creation logic runs once. The
	/// object is named GarnodorManager and marked DontDestroyOnLoad so that it survives scene
	/// changes.
	/// </summary>
	static GarnodorManager()
	{
		try
		{
			// If a GarnodorManager is already in a loaded scene, that one is kept and no second
			// object is made.
			if (FindObjectOfType(typeof(GarnodorManager)) != null)	return;
			GameObject go = new GameObject("GarnodorManager");
			go.AddComponent(typeof(GarnodorManager));
			DontDestroyOnLoad(go);
			
		}
		catch (UnityException ex)
		{
			// Catching here stops a Unity API failure during type initialization from becoming a
			// TypeInitializationException, which would make every later use of GarnodorManager
			// fail. When that happens, the type still loads but no receiver object exists.
			Debug.Log("This should not happen : " + ex.Message);
		}
	}

	/// <summary>
	/// Every handler takes exactly one string, even when it ignores it, because that is the shape
	/// Unity's by-name message calls deliver. The private handlers below can be reached the same
	/// way, since SendMessage does not check access.
	/// </summary>
	public void pushNotificationReceived(string jsonData)
	{
		// The null check covers the case of no subscribers, where invoking the event would throw
		// NullReferenceException.
		if(pushNotificationReceivedEvent != null)
		{
			// The JSON is passed on unparsed, unlike the quest, gift and billing payloads.
			pushNotificationReceivedEvent(jsonData);
		}
	}

	public void pushRegistrationComplete(string token)
	{
		if(pushRegistrationCompleteEvent != null)
		{
			pushRegistrationCompleteEvent(token);
		}
	}

	public void referrerReceived(string referrer)
	{
		if(referrerReceivedEvent != null)
		{
			referrerReceivedEvent(referrer);
		}
	}

	public void googleAppInvitationFinished(string ids)
	{
		if(googleAppInvitationFinishedEvent != null)
		{
			googleAppInvitationFinishedEvent(ids);
		}
	}

	/// <summary>
	/// Only the exact, case-sensitive text "Success" yields true; any other payload, such as
	/// "success" or "Failed", yields false.
	/// </summary>
	public void mailStatus(string success)
	{
		if(mailStatusChangedEvent != null)
		{
			mailStatusChangedEvent(success.Equals("Success"));
		}
	}

		public void gyroChanged(string angleRaw)
		{
				if(gyroChangedEvent != null)
				{
						// Expects four colon-separated floats in x:y:z:w order, read with the
						// invariant culture so that '.' is the decimal point whatever the device
						// locale. For example, "0:0:0.7071:0.7071" gives a 90° turn about Z. Fewer
						// than four parts throw IndexOutOfRangeException, and non-numeric parts
						// throw FormatException.
						string[] angle = angleRaw.Split(':');
						Quaternion q = new Quaternion(float.Parse(angle[0], CultureInfo.InvariantCulture), float.Parse(angle[1], CultureInfo.InvariantCulture), float.Parse(angle[2], CultureInfo.InvariantCulture), float.Parse(angle[3], CultureInfo.InvariantCulture));
						gyroChangedEvent(q);
				}
		}

	public void gyroOrientationChanged(string newOrientation)
	{
		if(gyroOrientationChangedEvent != null)
		{
			// The integer is cast straight to CyraRex.Orientation, so numbers outside its members
			// pass through unchanged. Gyro then maps any value other than Rotation90, Rotation180
			// and Rotation270 to its default case.
			gyroOrientationChangedEvent((CyraRex.Orientation)int.Parse(newOrientation));
		}
	}

	public void connectivityChanged(string connected)
	{
		if(connectivityChangedEvent != null)
		{
			// Only the exact text "1" means connected; "0", "true" or anything else gives false.
			connectivityChangedEvent(connected.Equals("1"));
		}
	}

	public void questListLauncherClaimedRewardsForQuestMilestone(string json)
	{
		if (questClaimedRewardsForQuestMilestoneEvent != null)
		{
			// Json.NET maps the JSON onto CyraRex.QuestMilestone by property name, and invalid
			// JSON throws from DeserializeObject inside this handler.
			questClaimedRewardsForQuestMilestoneEvent(JsonConvert.DeserializeObject<CyraRex.QuestMilestone>(json));
		}
	}
		
	/// <summary>
	/// The argument is ignored and the event carries no data.
	/// </summary>
	private void userSignedOut(string empty)
	{
		if(userSignedOutEvent != null)
		{
			userSignedOutEvent();
		}
	}

	private void questListLauncherAcceptedQuest(string json)
	{
		if(questListLauncherAcceptedQuestEvent != null)
		{
			questListLauncherAcceptedQuestEvent(JsonConvert.DeserializeObject<CyraRex.Quest>(json));
		}
	}
		
	private void questCompleted(string json)
	{
		if(questCompletedEvent != null)
		{
			questCompletedEvent(JsonConvert.DeserializeObject<CyraRex.Quest>(json));
		}
	}

		
	private void requestReceived(string unused)
	{
		if(requestReceivedEvent != null)
		{
			requestReceivedEvent();
		}
	}

	private void giftsLoaded(string jsonArray)
	{
		if(giftsLoadedEvent != null)
		{
			// Expects a JSON array in which each element becomes a CyraRex.GiftRequest; a JSON
			// null hands listeners a null list.
			List<CyraRex.GiftRequest> requests = JsonConvert.DeserializeObject<List<CyraRex.GiftRequest>>(jsonArray);
			giftsLoadedEvent(requests);
		}
	}

	private void authenticationFailed(string error)
	{
		if(authenticationFailedEvent != null)
		{
			// The payload must be a plain integer string such as "4"; anything else throws
			// FormatException before any listener runs.
			authenticationFailedEvent(int.Parse(error));
		}
	}
		
	private void authenticationSucceeded(string playerID)
	{
		if(authenticationSucceededEvent != null)
		{
			authenticationSucceededEvent(playerID);
		}
	}
		
	private void revealAchievementSucceeded(string achievementId)
	{
		if(revealAchievementSucceededEvent != null)
		{
			revealAchievementSucceededEvent(achievementId);
		}
	}
	
	private void revealAchievementFailed(string achievementId)
	{
		if(revealAchievementFailedEvent != null)
		{
			revealAchievementFailedEvent(achievementId);
		}
	}
		
	private void unlockAchievementSucceeded(string achievementId)
	{
		if(unlockAchievementSucceededEvent != null)
		{
			unlockAchievementSucceededEvent(achievementId);
		}
	}
		
	private void unlockAchievementFailed(string achievementId)
	{
		if(unlockAchievementFailedEvent != null)
		{
			unlockAchievementFailedEvent(achievementId);
		}
	}
		
	private void incrementAchievementSucceeded(string achievementId)
	{
		if(incrementAchievementSucceededEvent != null)
		{
			incrementAchievementSucceededEvent(achievementId);
		}
	}
		
	private void incrementAchievementFailed(string achievementId)
	{
		if(incrementAchievementFailedEvent != null)
		{
			incrementAchievementFailedEvent(achievementId);
		}
	}
		
	private void submitScoreFailed(string errorCode)
	{
		if(submitScoreFailedEvent != null)
		{
			// Parsed the same way as in authenticationFailed, so the code must be an integer
			// string.
			submitScoreFailedEvent(int.Parse(errorCode));
		}
	}
		
	private void submitScoreSucceeded(string empty)
	{
		if(submitScoreSucceededEvent != null)
		{
			submitScoreSucceededEvent();
		}
	}

	#region Billing

	/// <summary>
	/// The billing callbacks follow the same pattern, and payloads named error reach listeners as
	/// raw strings.
	/// </summary>
	public void billingSupported(string empty)
	{
		if(billingSupportedEvent != null)
		{
			billingSupportedEvent();
		}
	}

	public void billingNotSupported(string error)
	{
		if(billingNotSupportedEvent != null)
		{
			billingNotSupportedEvent(error);
		}
	}

	public void queryInventorySucceeded(string json)
	{
		if(queryInventorySucceededEvent != null)
		{
			// The JSON object is split into two arguments, its purchases list and then its skus
			// list.
			CyraRex.QueryInventoryResult queryInventoryResult = JsonConvert.DeserializeObject<CyraRex.QueryInventoryResult> (json);
			queryInventorySucceededEvent (queryInventoryResult.purchases, queryInventoryResult.skus);
		}
	}

	public void queryInventoryFailed(string error)
	{
		if(queryInventoryFailedEvent != null)
		{
			queryInventoryFailedEvent(error);
		}
	}

	/// <summary>
	/// This handler is private, unlike the other billing handlers, but it is reachable by name in
	/// the same way.
	/// </summary>
	private void purchaseSucceeded(string json)
	{
		if(purchaseSucceededEvent != null)
		{
			purchaseSucceededEvent(JsonConvert.DeserializeObject<CyraRex.Purchase>(json));
		}
	}

	public void purchaseFailed(string json)
	{
		if(purchaseFailedEvent != null)
		{
			// Expects an object with both "result" and "response" keys; a missing key throws
			// KeyNotFoundException. Json.NET stores whole numbers as a boxed long, so the value
			// goes through ToString and int.Parse, where a direct cast to int would throw. For
			// example, {"result":"User canceled","response":1} raises ("User canceled", 1).
			Dictionary<string,object> result = JsonConvert.DeserializeObject<Dictionary<string,object>>(json);
			purchaseFailedEvent (result ["result"].ToString (),int.Parse (result ["response"].ToString ()));
		}
	}

	public void consumePurchaseSucceeded(string json)
	{
		if(consumePurchaseSucceededEvent != null)
		{
			// Delivers the consumed purchase as a CyraRex.Purchase, the same type that
			// purchaseSucceeded uses.
			consumePurchaseSucceededEvent(JsonConvert.DeserializeObject<CyraRex.Purchase>(json));
		}
	}

	public void consumePurchaseFailed(string error)
	{
		if(consumePurchaseFailedEvent != null)
		{
			consumePurchaseFailedEvent(error);
		}
	}

	#endregion

	#region Snapshots
	public void snapshotListUserRequestedNewSnapshot(string unused)
	{
		if(snapshotListUserRequestedNewSnapshotEvent != null)
		{
			snapshotListUserRequestedNewSnapshotEvent();
		}
	}

	public void snapshotListCanceled(string unused)
	{
		if(snapshotListCanceledEvent != null)
		{
			snapshotListCanceledEvent();
		}
	}

	public void snapshotListUserSelectedSnapshot(string jsonData)
	{
		if(snapshotListUserSelectedSnapshotEvent != null)
		{
			// The selected entry arrives as JSON for CyraRex.SnapshotMetadata, and level.cs passes
			// its Name to PGS.LoadSnapshot.
			snapshotListUserSelectedSnapshotEvent(JsonConvert.DeserializeObject<CyraRex.SnapshotMetadata>(jsonData));
		}
	}

	public void loadSnapshotSucceeded(string jsonData)
	{
		if(loadSnapshotSucceededEvent != null)
		{
			// CyraRex.Snapshot is rebuilt from JSON here, and level.cs reads its Data byte array.
			loadSnapshotSucceededEvent(JsonConvert.DeserializeObject<CyraRex.Snapshot>(jsonData));
		}
	}

	public void loadSnapshotFailed(string errorCode)
	{
		if(loadSnapshotFailedEvent != null)
		{
			// The error code stays a string here, unlike in submitScoreFailed and
			// authenticationFailed, which parse theirs to int.
			loadSnapshotFailedEvent(errorCode);
		}
	}

	#endregion

	#region Mediation
	public void mediationInterstitialLoaded(string unused)
	{
		if(mediationInterstitialLoadedEvent != null)
		{
			mediationInterstitialLoadedEvent();
		}
	}

	public void mediationInterstitialFailed(string unused)
	{
		if(mediationInterstitialFailedEvent != null)
		{
			mediationInterstitialFailedEvent();
		}
	}

	/// <summary>
	/// Of the mediation callbacks, only the click carries data, the network name; the loaded and
	/// failed callbacks ignore their argument.
	/// </summary>
	public void mediationInterstitialClicked(string networkName)
	{
		if(mediationInterstitialClickedEvent != null)
		{
			mediationInterstitialClickedEvent(networkName);
		}
	}

	public void mediationBannerLoaded(string unused)
	{
		if(mediationBannerLoadedEvent != null)
		{
			mediationBannerLoadedEvent();
		}
	}
	#endregion

	#region delegates
	/// <summary>
	/// These signatures fix what each event hands to listeners. Changing one breaks every
	/// subscriber method that uses the old parameter list, such as the handlers in the test
	/// scripts.
	/// </summary>
	public delegate void authenticationFailedEventDelegate(int errorCode);
	public delegate void authenticationSucceededEventDelegate(string playerID);
	public delegate void billingNotSupportedEventDelegate(string error);
	public delegate void billingSupportedEventDelegate();
	public delegate void connectivityChangedEventDelegate(bool connected);
	public delegate void consumePurchaseFailedEventDelegate(string error);
	public delegate void consumePurchaseSucceededEventDelegate(CyraRex.Purchase purchase);
	public delegate void giftsLoadedEventDelegate(List<CyraRex.GiftRequest> requests);
	public delegate void googleAppInvitationFinishedEventDelegate(string ids);
	public delegate void gyroChangedEventDelegate(Quaternion rotation);
	public delegate void gyroOrientationChangedEventDelegate(CyraRex.Orientation orientation);
	public delegate void incrementAchievementFailedEventDelegate(string achievementID);
	public delegate void incrementAchievementSucceededEventDelegate(string achievementID);
	public delegate void mailStatusChangedEventDelegate(bool success);
	public delegate void mediationBannerLoadedEventDelegate();
	public delegate void mediationInterstitialClickedEventDelegate(string networkName);
	public delegate void mediationInterstitialFailedEventDelegate();
	public delegate void mediationInterstitialLoadedEventDelegate();
	public delegate void purchaseFailedEventDelegate(string error,int errorcode);
	public delegate void purchaseSucceededEventDelegate(CyraRex.Purchase purchase);
	public delegate void pushNotificationReceivedEventDelegate(string jsonData);
	public delegate void pushRegistrationCompleteEventDelegate(string token);
	public delegate void queryInventoryFailedEventDelegate(string error);
	public delegate void queryInventorySucceededEventDelegate(List<CyraRex.Purchase> purchases, List<CyraRex.SkuInfo> skuInfos);
	public delegate void questClaimedRewardsForQuestMilestoneEventDelegate(CyraRex.QuestMilestone questMilestone);
	public delegate void questCompletedEventDelegate(CyraRex.Quest quest);
	public delegate void questListLauncherAcceptedQuestEventDelegate(CyraRex.Quest quest);
	public delegate void referrerReceivedEventDelegate(string referrer);
	public delegate void requestReceivedEventDelegate();
	public delegate void revealAchievementFailedEventDelegate(string achievementID);
	public delegate void revealAchievementSucceededEventDelegate(string achievementID);
	public delegate void submitScoreFailedEventDelegate(int errorCode);
	public delegate void submitScoreSucceededEventDelegate();
	public delegate void unlockAchievementFailedEventDelegate(string achievementID);
	public delegate void unlockAchievementSucceededEventDelegate(string achievementID);
	public delegate void userSignedOutEventDelegate();
	public delegate void snapshotListCanceledEventDelegate();
	public delegate void loadSnapshotSucceededEventDelegate(CyraRex.Snapshot snapshot);
	public delegate void snapshotListUserRequestedNewSnapshotEventDelegate();
	public delegate void snapshotListUserSelectedSnapshotEventDelegate(CyraRex.SnapshotMetadata metadata);
	public delegate void loadSnapshotFailedEventDelegate(string errorCode);
	#endregion




}
