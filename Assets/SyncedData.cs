/*
 * Holds the server-driven game settings, restores them from an ObscuredPrefs cache, and refreshes
 * them and the user's identity by posting a form to the sync endpoint. Init applies the cache,
 * marks the object ready and starts a full sync. SyncWithWeb queues a coroutine on
 * ApplicationController that waits while another sync runs. A successful reply is cached and
 * copied field by field through SetValuesWithObject, and the static change events fire for the
 * lists and flags whose JSON differs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class SyncedData{
	public List<ExitApp> exitApps;
	public List<MultiPlayerGameType> gameTypes;
	public List<Promotion> promotions;
	public StarterPackData starterPack;
	public List<FreeOfferData> freeOffers;
	public List<string> skus;
	public int interstitialsMinInterval;
	public int interstitialsMinIntervalMulti;
	public int interstitialsMinPlay;
	public bool videosEnabled;
	public bool multiplayerEnabled;
	public bool mailInviteEnabled;
	public bool newVersion;
	public float admobCPC; 
	public float rematchMaxDiff;
	public float rematchPercent;
	public int emailBatchInterval;
	public string countryCode;
	public string countryName;
	public int versionCode;
	/// <summary>
	/// False while Init applies the cache, so that first copy raises no change events; true
	/// afterward.
	/// </summary>
	private bool isReady;
	/// <summary>
	/// Set for the length of one request; WaitAndSync polls it so new requests queue behind the
	/// running one.
	/// </summary>
	private bool isSyncing;
	
	public delegate void skusChangedHandler();
	public delegate void campaignsChangedHandler();
	public delegate void offersChangedHandler();
	public delegate void exitAppsChangedHandler();
	public delegate void videoSettingsChangedHandler();
	public delegate void settingsReadyHandler();
	public delegate void userIDChangedHandler();

	public static event skusChangedHandler skusChanged;
	public static event offersChangedHandler offersChanged;
	public static event exitAppsChangedHandler exitAppsChanged;
	public static event campaignsChangedHandler campaignsChanged;
	public static event videoSettingsChangedHandler videoSettingsChanged;
	public static event settingsReadyHandler settingsReady;
	public static event userIDChangedHandler userIDChanged;

	public void Init(){
		string settingsStr = ObscuredPrefs.GetString ("settings");
		if (settingsStr != string.Empty) {
			try{
				SyncedData syncedData = JsonConvert.DeserializeObject<SyncedData> (settingsStr);
				// A cache written by an older settings version is dropped, e.g. cached versionCode
				// 3 against 4 on this object; equal or newer is applied.
				if(syncedData.versionCode >= versionCode){
					SetValuesWithObject(syncedData);
				}
				else{
					ObscuredPrefs.DeleteKey("settings");
				}
			}
			catch {
				Debug.Log ("Settings deserilization error");
			}
		}
		isReady = true;
		SyncWithWeb (SyncType.ALL);
	}
	
	void SetValuesWithObject(SyncedData data){
		Type myType = this.GetType();
		// GetFields() with no arguments returns public fields only, so the private isReady and
		// isSyncing flags are never copied.
		FieldInfo[] myFieldInfo = myType.GetFields();
		bool skusDidChange = false;
		bool offersDidChange = false;
		bool videoSettingsDidChange = false;
		bool exitAppsDidChange = false;
		bool campaignDidChange = false;
		
		for(int i = 0; i<myFieldInfo.Length; i++){
			object oldValue = myFieldInfo [i].GetValue (this);
			object newValue = myFieldInfo [i].GetValue (data);

			// Fields are compared by their JSON, so a list counts as changed only when its content
			// differs, not merely because a new list instance arrived.
			string oldJSON = JsonConvert.SerializeObject(oldValue);
			string newJSON = JsonConvert.SerializeObject(newValue);

			if(isReady){
				if(!skusDidChange && myFieldInfo [i].Name.Equals("skus") && !oldJSON.Equals(newJSON)){
					skusDidChange = true;
				}
				else if(!exitAppsDidChange && myFieldInfo [i].Name.Equals("exitApps") && !oldJSON.Equals(newJSON)){
					exitAppsDidChange = true;
				}
				else if(!offersDidChange && myFieldInfo[i].Name.Equals("freeOffers") && !oldJSON.Equals(newJSON)){
					offersDidChange = true;
				}
				else if(!campaignDidChange && myFieldInfo[i].Name.Equals("promotions") && !oldJSON.Equals(newJSON)){
					campaignDidChange = true;
				}
				else if(!videoSettingsDidChange && myFieldInfo[i].Name.Equals("videosEnabled") && !oldJSON.Equals(newJSON)){
					videoSettingsDidChange = true;
				}
			}
			
			// Null values, e.g. a list missing from the reply, keep the current value; value-type
			// fields are never null, so an absent int or bool is copied as its default.
			if(newValue != null){
				myFieldInfo [i].SetValue (this, newValue);
			}
		}

		// Events fire only after every field is copied, so handlers read the complete new
		// settings.
		if (skusDidChange && skusChanged != null) {
			skusChanged();
		}
		if (offersDidChange && offersChanged != null) {
			offersChanged();
		}
		if (exitAppsDidChange && exitAppsChanged != null) {
			exitAppsChanged();
		}
		if (campaignDidChange && campaignsChanged != null) {
			campaignsChanged();
		}
		if (videoSettingsDidChange && videoSettingsChanged != null) {
			videoSettingsChanged ();
		}
	}
	
	/// <summary>
	/// Builds the sync POST from DataController state. cars[] is added once per purchased car so
	/// the server receives an array, and gpgs_id is added only when the player is signed in.
	/// </summary>
	public static WWWForm FormData(SyncType syncType){
		WWWForm form = new WWWForm ();
		form.AddField ("user_id", DataController.instance.user_id);
		form.AddField ("pass", DataController.instance.pass);
		form.AddField ("uuid", DataController.deviceUniqueIdentifier);
		form.AddField ("os", "android");
		if (CyraRex.PGS.IsSignedIn) {
			form.AddField ("gpgs_id", CyraRex.PGS.GetLocalPlayerInfo().playerId);
		}
		form.AddField ("sync_type", syncType.ToString());
		// An empty player name is sent as Rider plus a random number from 1000 to 99999, since
		// Random.Range excludes the int maximum; it is not stored.
		form.AddField ("name", DataController.instance.playerName == string.Empty ? "Rider " + UnityEngine.Random.Range (1000, 100000) : DataController.instance.playerName);
		form.AddField ("level", DataController.instance.playerLevel);
		form.AddField ("viplevel", DataController.instance.playerVipLevel);
		form.AddField ("wins", DataController.instance.wins);
		form.AddField ("token", DataController.instance.pushToken);
		form.AddField ("launchcount", DataController.launchCount);
		form.AddField ("coins", DataController.instance.coins);
		form.AddField ("purchased_skus", DataController.instance.purchasedSKUS);
		form.AddField ("offer_app_completed", DataController.instance.offerAppCompleted);
		form.AddField ("tickets", DataController.instance.tickets);
		foreach (CarData cd in ApplicationController.instance.cars) {
			if(cd.isPurchased){
				form.AddField ("cars[]", cd.model);
			}
		}
		form.AddField ("minigame_spin_count", DataController.instance.miniGameSpinCount);
		form.AddField("advertising_id", DataController.instance.advertising_id);
		form.AddField("ad_impressions",DataController.instance.adImpressions);
		form.AddField("ad_clicks",DataController.instance.adClicks);
		form.AddField ("referrer", DataController.instance.referrer);
		form.AddField ("language", I2.Loc.LocalizationManager.CurrentLanguageCode);
		form.AddField ("version", 35);
		form.AddField ("quality", DataController.instance.qualityLevel);
		form.AddField ("coin_transactions", DataController.instance.latestCointransactions);
		return form;
	}

	public void SyncWithWeb (SyncType syncType){
		// SyncedData is not a MonoBehaviour, so its coroutines run on ApplicationController.
		ApplicationController.instance.StartCoroutine (WaitAndSync (syncType));
	}

	public IEnumerator WaitAndSync(SyncType syncType){
		while(isSyncing){
			yield return new WaitForSeconds(0.5f);
		}
		// StartCoroutine runs the sync up to its first yield at once, so isSyncing is set before a
		// later waiter checks it.
		ApplicationController.instance.StartCoroutine (SyncWithWebEnumerator (syncType));
	}

	public IEnumerator SyncWithWebEnumerator(SyncType syncType){
		isSyncing = true;
		WWWForm form = FormData (syncType);
		
		WWW www = new WWW ("https://game-server.example/cmd/sync", form);
		yield return www;
		if (www.error == null) {
			try{
				SyncData data = (JsonConvert.DeserializeObject<SyncData> (www.text));
				if(data != null){
					// USER syncs ignore settings and SETTINGS syncs ignore identity, while ALL
					// applies both. Settings are cached before they are applied, so the next Init
					// restores this reply.
					if(syncType != SyncType.USER && data.settings != null){
						ObscuredPrefs.SetString("settings",JsonConvert.SerializeObject(data.settings));
						SetValuesWithObject(data.settings);
					}
					// A userID of 0 or less is treated as absent and leaves the stored id alone.
					if(syncType != SyncType.SETTINGS && data.userID > 0){
						if(!DataController.instance.contactsSynced){
							DataController.instance.contactsSynced = true;
						}
						if(DataController.instance.user_id != data.userID){
							DataController.instance.user_id = data.userID;
							if(userIDChanged != null){
								userIDChanged();
							}
						}
					}
					if(syncType != SyncType.SETTINGS && data.pass != null){
						DataController.instance.pass = data.pass;
					}
				}
				else{
					Debug.Log ("gecersiz settings datasi");
				}
			}
			catch (Exception e){
				Debug.Log (e.Message);
			}
		}
		// Reached after success, request error or parse error alike, which releases any queued
		// syncs.
		isSyncing = false;
	}
}

/// <summary>
/// Shape of the sync reply: optional settings, the user's id and password, and a level value not
/// read here.
/// </summary>
public class SyncData{
	public SyncedData settings;
	public int userID;
	public float level;
	public string pass;
}
