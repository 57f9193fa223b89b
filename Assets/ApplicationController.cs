#define RELEASE

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine.UI;
using CyraRex;
using System;
using UnityEngine.iOS;

public class ApplicationController : MonoBehaviour
{
	public delegate void profileChangedDelegate();
	public static event profileChangedDelegate profileChanged;

	public delegate void pricesChangedDelegate();
	public static event pricesChangedDelegate pricesChanged;

	public List<CarData> cars;
	public SyncedData syncedData;

	public StoreData storedata;

	public CountryData[] countries;
	public GameObject menuSoundControllerPrefab;

	public static bool shouldForwardToRooms;
	public static bool shouldForwardToStore;
	public static bool shouldForwardToRaces;
    public static bool shouldForwardToMap;
	public static bool shouldForwardToGarage;
	public static bool didInitExecute;
	public static bool inventoryReady;
	public static string playerCar;
	public static Texture2D playerCarPhoto;
	public static GameType currentGameType = GameType.Racing;
	public static LevelType currentLevelType;
	public static WeatherType currentWeatherType;
	public static LaneType currentLaneType;

	public static float lastAuthenticationAttempt;
	public static List<StoreItem> storeItems;
	public static Texture2D playerImageTexture;
	public static bool isLoggedIn;
	public static bool isFirstLaunch;
	public static ApplicationController instance;

	public static CarData getCarWithModel(string model)
	{
		foreach(CarData cData in instance.cars){
			if(cData.model == model)
				return cData;
		}
		return instance.cars[0];
	}
	private void Awake () {
		if (instance) {
			DestroyObject (this.gameObject);
			return;
		}
			
		DontDestroyOnLoad (this.gameObject);

		instance = this;
		syncedData.Init ();
		settingsReady ();
	}

	private void Start(){
		if (!ApplicationController.didInitExecute) {
            ApplicationController.didInitExecute = true;
			init();
		}
	}

	private void OnEnable(){
		SyncedData.skusChanged += queryInventory;
		GarnodorManager.queryInventorySucceededEvent += queryInventorySucceeded;
		GarnodorManager.questCompletedEvent += questCompleted;
		GarnodorManager.questClaimedRewardsForQuestMilestoneEvent += questClaimed;
		GarnodorManager.purchaseSucceededEvent += trackSucceededPurchase;
		GarnodorManager.purchaseFailedEvent += trackFailedPurchase;
		GarnodorManager.pushRegistrationCompleteEvent += pushRegistrationComplete;
		GarnodorManager.pushNotificationReceivedEvent += pushNotificationReceived;
	}

	private void OnDisable(){
		SyncedData.skusChanged -= queryInventory;
		GarnodorManager.queryInventorySucceededEvent -= queryInventorySucceeded;
		GarnodorManager.questCompletedEvent -= questCompleted;
		GarnodorManager.questClaimedRewardsForQuestMilestoneEvent -= questClaimed;
		GarnodorManager.purchaseSucceededEvent -= trackSucceededPurchase;
		GarnodorManager.purchaseFailedEvent -= trackFailedPurchase;
		GarnodorManager.pushRegistrationCompleteEvent -= pushRegistrationComplete;
		GarnodorManager.pushNotificationReceivedEvent -= pushNotificationReceived;

	}

	void trackSucceededPurchase(CyraRex.Purchase purchase){
		Debug.Log (purchase.originalJson);
		StartCoroutine(checkPurchaseSignature(purchase.originalJson,purchase.signature,purchase.productId, purchase.orderId));
		
		DataController.instance.addPurchasedSKU (purchase.productId);
	}

	System.Collections.IEnumerator checkPurchaseSignature(string originalJson, string signature, string productId, string orderId){
		WWWForm form = new WWWForm();
        form.AddField ("signature",signature);
		form.AddField ("json",originalJson);
		form.AddField ("user_id",DataController.instance.user_id);
		form.AddField ("advertising_id",DataController.instance.advertising_id);

        WWW www = new WWW("http://verify.example/cmd/verifypurchase", form);
		yield return www;
		Debug.Log ("Satın Alma Error : "+www.error + " text :  "+ www.text);
        if (www.error == null && www.text == "OK")
        {

            StoreItem item = getSKUInfo(productId);
            if (item != null)
            {
                Debug.Log("IAP : storeItem.sku : " + item.sku);
                Debug.Log("IAP : storeItem.price : " + item.price);
                Debug.Log("IAP : storeItem.currencyCode : " + item.currencyCode);
                Analytics.trackPurchase(item.sku, item.price, item.currencyCode);
                CoinPackData cData = storedata.getCoinPackWithID(item.sku);
                TicketPackData tData = storedata.getTicketPackWithID(item.sku);
                if ((cData != null && cData.adFree) || (tData != null && tData.adFree))
                {
                    DataController.instance.adFree = true;
                }
                string itemType = string.Empty;
                if (cData != null)
                {
                    itemType = "GoldPack";
                }
                else if (tData != null)
                {
                    itemType = "TicketPack";
                }
                GGAnalytics.instance.SendBusinessEvent(item.currencyCode, (int)item.price, itemType, item.name.Replace(":", "-"));
            }
        }
    }

	void trackFailedPurchase(string message, int i){
		GGAnalytics.instance.SendDesignEvent("Paid Store:Purchase Failed:" + message);
	}

	public static void userProfileChanged()
	{
		if (profileChanged != null) {
			profileChanged ();
		}
	}

	void queryInventory()
	{
		if (syncedData.skus.Count > 0) {
			CyraRex.IAB.queryInventory (syncedData.skus.ToArray ());
		}
	}

	void questClaimed(CyraRex.QuestMilestone milestone)
	{
		Dictionary<string, object> rewardData = Extensions.dictionaryFromJson (milestone.rewardData);
		if(rewardData.ContainsKey("coins")){
			int coins = int.Parse(rewardData["coins"].ToString());
			DataController.instance.addCoins(coins, CoinTransactionType.QUEST);
			PopupController.display(ScriptLocalization.congratulations, ScriptLocalization.coinsaddedforquest.Replace("%1",coins.ToString()));
			PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
		}else if(rewardData.ContainsKey("freeCar") && rewardData.ContainsKey("freeDuration")){
			string model = rewardData["freeCar"].ToString();
			int duration = int.Parse(rewardData["freeDuration"].ToString());
			int t = (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds;
			int timestamp = duration + t;
			int hours = Mathf.RoundToInt((float)duration/(float)3600);
			DataController.instance.setCarFreeUntil(model,timestamp);
			FreeCarPopupController.display(model, hours);
		}else if (rewardData.ContainsKey ("unlockCar")) {
			string model = rewardData["unlockCar"].ToString();
			CarData unlockCar = ApplicationController.getCarWithModel(model);
			unlockCar.isPurchased = true;
			DataController.instance.lastSelectedCarModel = unlockCar.model;
			PopupController.display(ScriptLocalization.congratulations, ScriptLocalization.carwonwithquest);
			PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
		}else if (rewardData.ContainsKey ("ticket")) {
			int t = int.Parse(rewardData ["ticket"].ToString ());
			DataController.instance.tickets += t;
			PopupController.display (ScriptLocalization.congratulations, ScriptLocalization.ticketwonwithquest.Replace("%1",t.ToString()));
			PopupController.addButton (ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
      }
  }

	void questCompleted(CyraRex.Quest quest)
	{
		CyraRex.PGS.ShowStateChangedPopup (quest.questId);
	}

	public static StoreItem getSKUInfo(string sku){
		if (storeItems != null && storeItems.Exists (i => i.sku == sku))
			return storeItems.Find (i => i.sku == sku);
		return null;
	}

	void queryInventorySucceeded(List<CyraRex.Purchase> purchases, List<CyraRex.SkuInfo> skuInfos)
	{
		ApplicationController.inventoryReady = true;

		ApplicationController.storeItems = new List<StoreItem>();
		foreach (SkuInfo pd in skuInfos)
		{
			StoreItem item = new StoreItem();
			item.currencyCode = pd.price_currency_code;
			item.name = pd.title;
			item.price = (float)pd.price_amount_micros / 1000000f;
			item.sku = pd.productId;
			storeItems.Add(item);
			DataController.instance.setPriceOf(pd.productId,pd.price);
		}

		if (pricesChanged != null) {
			pricesChanged ();
		}

		string[] productIds = new string[purchases.Count];
		for (int i = 0; i < purchases.Count; i++)
		{
			Purchase p = purchases[i];
			productIds[i] = p.productId;
		}
		CyraRex.IAB.consumeProducts(productIds);
	}

	public bool checkIfInventoryReady()
	{
		if(ApplicationController.inventoryReady)
			return true;

		IAB.queryInventory(ApplicationController.instance.syncedData.skus.ToArray());
		return false;
	}

	void settingsReady()
	{
		
	}

	public List<iPhoneGeneration> lowEndiPhones;

	void firstLaunch()
	{
		ApplicationController.isFirstLaunch = true;
		PlayerPrefs.SetString("firstlaunch_check_version","1.4.0");
		Debug.Log("FIRST_LAUNCH");
	}

	public static void displayBanner(){
        if (DataController.instance.adFree) {
            return;
        }
        Mediation.CreateBanner(AdPlacement.ShopBanner);
    }

	public static void hideBanner(){
		Mediation.DestroyBanner();
	}

	public static void bannerClicked(object banner, EventArgs args){
		DataController.instance.adClicks += 1;
		GGAnalytics.instance.SendDesignEvent ("AD:Clicked Banner");
		GGAnalytics.instance.SendDesignEvent (Utilities.uniqueID+":ADS:"+instance.syncedData.admobCPC+":USD:Banner:banner");
	}

	public static void cacheInterstitial(){
        if (DataController.instance.adFree) {
            return;
        }
        if (!Mediation.IsInterstitialReady())
        {
            Mediation.RequestInterstitial();
            GGAnalytics.instance.SendDesignEvent("AD:Fetch:Interstitial");
        }
	}

	public static void displayInterstitial(){
        if (DataController.instance.adFree) {
            return;
        }
        string network = Mediation.LoadedInterstitialNetwork();
		if (!network.Equals (string.Empty)) {
			DataController.instance.recordInterstitialDisplay();
			GGAnalytics.instance.SendDesignEvent("AD:Interstitial:"+network);
			Mediation.DisplayInterstitial();
		} else {
			GGAnalytics.instance.SendDesignEvent ("AD:Interstitial:FAILED");
			Mediation.RequestInterstitial();
		}
	}
		
	public CountryData getCountryFromCode(string code){
		foreach(CountryData cData in countries){
			if (cData.code == code)
				return cData;
		}
		return null;
	}

	void init()
	{
		QualitySettings.SetQualityLevel (DataController.instance.qualityLevel);

		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		DataController.launchCount++;
		
		if (DataController.launchCount == 1) {
			firstLaunch ();
		}

		if (DataController.instance.qualityLevel > 0) {
			Application.targetFrameRate = 60;
		} else {
			Application.targetFrameRate = 30;
		}

		for(int i = 0; i<cars.Count; i++){
			CarData cData = cars[i];
			cData.index = i;
			for(int tire_i = 0; tire_i<cData.availableTires.Length; tire_i++){
				cData.availableTires[tire_i].index = tire_i;
			}

			for(int color_i = 0; color_i<cData.availableColors.Length; color_i++){
				cData.availableColors[color_i].index = color_i;
			}

			for(int decal_i = 0; decal_i<cData.availableDecals.Length; decal_i++){
				cData.availableDecals[decal_i].index = decal_i;
			}
		}
		registerForPushNotifications ();
		setupLocalNotifications ();

		queryInventory ();
		Mediation.Init();
	}

	void openedFromNotification(string extraData){
		GGAnalytics.instance.SendDesignEvent ("Push:Clicked:"+extraData);
	}

	void setupLocalNotifications(){
		if(DataController.instance.pushID1 != 0)
			Notification.cancelNotification (DataController.instance.pushID1);
		if(DataController.instance.pushID2 != 0)
			Notification.cancelNotification (DataController.instance.pushID2);
		if(DataController.instance.pushID3 != 0)
			Notification.cancelNotification (DataController.instance.pushID3);
		if(DataController.instance.pushID4 != 0){
			Notification.cancelNotification (DataController.instance.pushID4);
			DataController.instance.pushID4 = 0;
		}
		if(DataController.instance.pushID5 != 0)
			Notification.cancelNotification (DataController.instance.pushID5);

		DataController.instance.pushID1 = Notification.scheduleNotification(86400L,"Racing Fever",ScriptLocalization.pushmessage1,ScriptLocalization.pushmessage1,"push1","small_notification","");
		DataController.instance.pushID2 = Notification.scheduleNotification(604800L,"Racing Fever",ScriptLocalization.pushmessage,ScriptLocalization.pushmessage,"push2","small_notification","");
		DataController.instance.pushID3 = Notification.scheduleNotification(2592000L,"Racing Fever",ScriptLocalization.pushmessage,ScriptLocalization.pushmessage,"push3","small_notification","");
		if(System.DateTime.Today.DayOfWeek != System.DayOfWeek.Thursday && System.DateTime.Today.DayOfWeek != System.DayOfWeek.Friday){
			int sec = (int)(Extensions.Next(System.DateTime.Today, System.DayOfWeek.Saturday).Subtract(System.DateTime.Today).TotalSeconds);
			DataController.instance.pushID4 = Notification.scheduleNotification(sec,"Racing Fever",ScriptLocalization.pushmessage,ScriptLocalization.pushmessage,"push4","small_notification","");
		}

		DataController.instance.pushID5 = Notification.scheduleNotification(172800L,"Racing Fever",ScriptLocalization.pushmessage,ScriptLocalization.pushmessage,"push5","small_notification","");
	}

	public void pushNotificationReceived(string jsonData)
	{
		Debug.Log ("json: " + jsonData);
		Dictionary<string, object> userInfo = Extensions.dictionaryFromJson(jsonData);

		if(userInfo.ContainsKey("freeTicket")){
			int amount = System.Convert.ToInt32(userInfo["freeTicket"]);
			DataController.instance.tickets += amount;
			PopupController.display(ScriptLocalization.congratulations,ScriptLocalization.pushfreeticket.Replace("%1",amount.ToString()));
			PopupController.addButton(ScriptLocalization.no, null,PopupButtonColor.GRAY);
			PopupController.addButton(ScriptLocalization.yes, delegate {
				MenuController.instance.buttonBonusGameClicked();
			},PopupButtonColor.YELLOW);
		}

		if(userInfo.ContainsKey("freeCoin")){
			int amount = System.Convert.ToInt32(userInfo["freeCoin"]);
			DataController.instance.addCoins(amount,CoinTransactionType.PUSH);
			PopupController.display(ScriptLocalization.congratulations, ScriptLocalization.coinsadded);
			PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
		}

		if(userInfo.ContainsKey("freeCar") && userInfo.ContainsKey("freeDuration")){
			string model = (string)userInfo["freeCar"];
			int duration = System.Convert.ToInt32(userInfo["freeDuration"]);
			int t = (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds;
			int timestamp = duration + t;
			int hours = Mathf.RoundToInt((float)duration/(float)3600);
			DataController.instance.setCarFreeUntil(model,timestamp);
			FreeCarPopupController.display(model, hours);
		}
	}

	public void referrerReceived(string referrer)
	{
		DataController.instance.referrer = referrer;
		syncedData.SyncWithWeb(SyncType.USER);
	}

	public void pushRegistrationComplete(string token)
	{
		DataController.instance.pushToken = token;
		syncedData.SyncWithWeb(SyncType.USER);
	}

	void registerForPushNotifications()
	{
		#if UNITY_ANDROID
		if (!DataController.instance.pushToken.Equals (string.Empty))
		#else
		if (!DataController.instance.pushToken.Equals(string.Empty) && Application.platform == RuntimePlatform.IPhonePlayer)
		#endif
		{
			return;
		}

		CyraRex.Push.init ();
	}
}
