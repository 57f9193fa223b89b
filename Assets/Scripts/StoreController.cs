/*
 * Runs the in-game store panel with four tabs: coin packs, ticket packs, free-coin offers and a
 * VIP level display. display() opens the panel, refreshes every price label, the offer list and
 * the VIP panel through updateAllPrices, and then selects a tab by switching on its toggle. Paid
 * buttons start an in-app purchase and credit coins, tickets or VIP points in the purchase
 * callback. Free offers move from started to completed. Completion comes from a button click, a
 * sign-in profile change, or a return to the app after more than five seconds away. The shared
 * offers list is rebuilt by updateOffers after each such change.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Serializable so the inspector can fill it; container is the clicked button's GameObject and
/// serves as the lookup key in getCoinPackByGameObject, while sku selects the store data that fills
/// the three labels.
/// </summary>
[System.Serializable]
public class CoinPack {
	public string sku;
	public GameObject container;
	public Text coinsLabel;
	public Text priceLabel;
	public Text vipPointLabel;
}

/// <summary>
/// Same role as CoinPack for ticket packs, plus a discount label that is only written when the
/// store data gives a discount above zero.
/// </summary>
[System.Serializable]
public class TicketPack {
	public string sku;
	public GameObject container;
	public Text ticketsLabel;
	public Text priceLabel;
	public Text vipPointLabel;
	public Text discountLabel;
}

public class StoreController : MonoBehaviour {
	public delegate void customModePurchasedDelegate();
	public delegate void offersChangedHandler();
	public delegate void premiumCasePurchasedDelegate();
	public delegate void ticketPurchasedDelegate();
	
	#region static variables
	/// <summary>
	/// Cached singleton; set in Awake and otherwise found lazily by the instance getter.
	/// </summary>
	private static StoreController _instance;
	#endregion

	public static event ticketPurchasedDelegate ticketPurchased;
	public static event premiumCasePurchasedDelegate premiumCasePurchased;
	public static event customModePurchasedDelegate customModePurchased;
	/// <summary>
	/// Raised at the end of every updateOffers call, including rebuilds that leave the list
	/// unchanged.
	/// </summary>
	public static event offersChangedHandler offersChanged;

	#region variables
	public GameObject container;
	public GameObject coinsTabGO;
	public GameObject freeTabGO;
	public GameObject ticketsTabGO;
	public GameObject vipTabGO;
	public GameObject noOffersLeftGO;

	public Toggle coinsToggle;
	public Toggle freeToggle;
	public Toggle ticketsToggle;
	public Toggle vipToggle;

	public RectTransform vipSelected;
	public RectTransform vipBarBg;
	public RectTransform vipBarFg;
	public RectTransform vipBarTick;
	public Text vipPoint;
	public Image vipLevel1Bg;
	public Image vipLevel2Bg;
	public Image vipLevel3Bg;
	public Image vipLevel4Bg;
	public Image vipLevel5Bg;
	public Text vipLevel1Point;
	public Text vipLevel2Point;
	public Text vipLevel3Point;
	public Text vipLevel4Point;
	public Text vipLevel5Point;
	public Text vipComment;

	public GameObject freeOfferPrefab;
	public Transform freeOffersContainer;

	public CoinPack[] coinPacks;
	public TicketPack[] ticketPacks;

	/// <summary>
	/// Real time since startup recorded when the app is paused; stays 0 until the first pause,
	/// which makes OnApplicationPause ignore resumes before any pause was seen.
	/// </summary>
	private float timePaused;
	/// <summary>
	/// Null until the first updateOffers; getOfferWithType builds it on demand, and each rebuild
	/// replaces it with a new list.
	/// </summary>
	private List<FreeOffer> offers;
	/// <summary>
	/// Indexed by playerVipLevel (0 to 5) to fill the bonus text on the coins and tickets tabs; for
	/// example level 3 shows 20.
	/// </summary>
	private int[] vipGains = {0, 5, 10, 20, 30, 40};
	#endregion

	#region static properties

	/// <summary>
	/// Depends on the instance getter, so asking before any StoreController exists in the scene
	/// fails on the null instance.
	/// </summary>
	public static bool isOpen {
		get {
			return instance.container.activeSelf;
		}
	}
	#endregion

	#region static propreties
	/// <summary>
	/// Awake normally sets _instance, so the scene search only runs when this is read before Awake
	/// or after the object was destroyed.
	/// </summary>
	public static StoreController instance {
		get {
			if (_instance==null) {
				_instance = GameObject.FindObjectOfType<StoreController>();
			}
			return _instance;
		}
	}
	#endregion

	#region main events
	void Awake() {
		_instance = this;
	}
	#endregion

	/// <summary>
	/// Does nothing while the mini game is spinning and busy; if it is spinning but not busy, it
	/// backs out of the mini game first.
	/// </summary>
	public void display(StoreTypes type = StoreTypes.Coins)
	{
		if (MiniGameController.isSpining) {
			if (MiniGameController.instance.isBusy) {
				return;
			}
			MiniGameController.instance.buttonBackClicked();
		}
		// Activated before the labels are refreshed so the panel and its tabs exist when
		// updateAllPrices writes to them.
		container.SetActive(true);
		updateAllPrices();

		// Setting isOn raises the toggle's onValueChanged only when the value actually changes, so
		// a toggle that is already on produces no tab event. Any type other than Coins, Ticket or
		// Vip falls through to the free tab.
		if (type == StoreTypes.Coins) {
			coinsToggle.isOn = true;
		} else if (type == StoreTypes.Ticket) {
			ticketsToggle.isOn = true;
		} else if (type == StoreTypes.Vip) {
			vipToggle.isOn = true;
		} else {
			freeToggle.isOn = true;
		}
	}

	#region private methods
	/// <summary>
	/// Refreshes all four areas of the panel; also subscribed to the pricesChanged event in
	/// OnEnable, so a price update refreshes the whole panel.
	/// </summary>
	private void updateAllPrices()
	{
		updateCoinPackLabels();
		updateTicketPackLabels();
		updateOffers();
		UpdateVipPanel();
	}

	/// <summary>
	/// Rebuilds the list from the synced offer data and recreates its UI items. The old items are
	/// destroyed in reverse child order so the indices still to be visited are not shifted.
	/// </summary>
	private void updateOffers() {
		offers = new List<FreeOffer>();
		//clear old offers
		int childCount = freeOffersContainer.transform.childCount;
		for (int i = childCount-1; i>=0; i--) {
			Destroy(freeOffersContainer.transform.GetChild(i).gameObject);
		}

		// Offer types missing from the switch are skipped and never listed.
		foreach (FreeOfferData offerData in ApplicationController.instance.syncedData.freeOffers) {
			switch (offerData.offerType) {
			case FreeOfferType.FBLIKE:
			case FreeOfferType.SIGNIN:
			case FreeOfferType.RATE:
			case FreeOfferType.APP:
			case FreeOfferType.TWITTER:
				// In the Windows editor no offer passes this check, so the free tab shows only the
				// no-offers message there.
				if (Application.platform!=RuntimePlatform.WindowsEditor) {
					// An offer is listed if the user already started it, or if its app package is
					// not installed, and in both cases only while not completed. Keeping a started
					// offer listed lets the second APP click check the install and credit the
					// coins.
					if (offerData.offerStarted || !CyraRex.Sharing.IsAppInstalled(offerData.appPackage)) {
						if (!offerData.offerCompleted) {
							offers.Add(FreeOffer.newOffer(offerData, freeOfferPrefab));
						}
					}
				}
				break;
			}
		}

		// The empty-list message and the offer items are mutually exclusive.
		if (offers.Count>0) {
			noOffersLeftGO.SetActive(false);
			foreach (FreeOffer offer in offers) {
				// Passing false for worldPositionStays keeps each item's prefab layout relative to
				// the container.
				offer.container.transform.SetParent(freeOffersContainer, false);
			}
		} else {
			noOffersLeftGO.SetActive(true);
		}

		if (offersChanged!=null) {
			offersChanged();
		}
	}

	/// <summary>
	/// Returns the first offer of that type, or null when none is listed (for example when it is
	/// completed or hidden in the editor).
	/// </summary>
	public FreeOffer getOfferWithType(FreeOfferType offerType) {
		if (offers==null) {
			updateOffers();
		}
		return offers.FirstOrDefault(offer => offer.offerData.offerType==offerType);
	}

	/// <summary>
	/// Returns 0 when no offer of that type is currently listed.
	/// </summary>
	public int getCoinsForOfferType(FreeOfferType offerType) {
		FreeOffer offer = getOfferWithType(offerType);
		if (offer!=null) {
			return offer.offerData.coins;
		}
		return 0;
	}

	/// <summary>
	/// Handler for profileChanged. It finishes the sign-in offer once the user is logged in and the
	/// data controller does not already mark it completed.
	/// </summary>
	private void updateGoogleProfile() {
		if (ApplicationController.isLoggedIn) {
			FreeOffer offer = getOfferWithType(FreeOfferType.SIGNIN);
			// The list may be stale or not yet built when the profile changes, so it is rebuilt
			// once and searched again.
			if (offer==null) {
				updateOffers();
				offer = getOfferWithType(FreeOfferType.SIGNIN);
			}
			if (offer!=null && !DataController.instance.offerSigninCompleted) {
				// The congratulations popup and analytics event appear only if the user started
				// the offer from the store. The coins are credited below either way.
				if (offer.offerData.offerStarted) {
					offer.offerData.offerStarted = false;
					PopupController.display(I2.Loc.ScriptLocalization.congratulations, I2.Loc.ScriptLocalization.coinsadded);
					PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
					GGAnalytics.instance.SendDesignEvent("Free Store:Earned Coins:GooglePlus", 1f);
				}
				// offerCompleted guards against crediting twice; the following updateOffers then
				// drops the offer from the list.
				if (!offer.offerData.offerCompleted) {
					DataController.instance.addCoins(offer.offerData.coins, CoinTransactionType.FREEOFFER);
					offer.offerData.offerCompleted = true;
				}
				updateOffers();
			}
		}
	}

	/// <summary>
	/// Only switches to the coins tab, where VIP points are earned through coin pack purchases.
	/// </summary>
	public void addVipPoint() {
		tabCoinsClicked(true);
	}

	/// <summary>
	/// The five level labels read vipLevelPoints[0] through [4], so that array needs at least five
	/// entries.
	/// </summary>
	private void UpdateVipPanel() {
		vipPoint.text = DataController.instance.vipPoint.ToString();
		vipLevel1Point.text = DataController.instance.vipLevelPoints[0].ToString();
		vipLevel2Point.text = DataController.instance.vipLevelPoints[1].ToString();
		vipLevel3Point.text = DataController.instance.vipLevelPoints[2].ToString();
		vipLevel4Point.text = DataController.instance.vipLevelPoints[3].ToString();
		vipLevel5Point.text = DataController.instance.vipLevelPoints[4].ToString();
		// The foreground bar width is the background width scaled by progress; for example a
		// 400-unit background at 0.25 progress gives a 100-unit bar. Its height always matches the
		// background.
		vipBarFg.sizeDelta = new Vector2(vipBarBg.sizeDelta.x * DataController.instance.getVipProgress(), 
		                                 vipBarBg.sizeDelta.y);

		// Both markers are shown first and hidden again only in the level-0 (or any unmatched
		// level) branch below.
		vipSelected.gameObject.SetActive(true);
		vipBarTick.gameObject.SetActive(true);
		// Each level branch highlights exactly one background and moves the selection frame and
		// the bar tick onto that level's position.
		if (DataController.instance.playerVipLevel==5) {
			vipLevel1Bg.color = Color.white;
			vipLevel2Bg.color = Color.white;
			vipLevel3Bg.color = Color.white;
			vipLevel4Bg.color = Color.white;
			vipLevel5Bg.color = GameColors.vipBgColor;
			vipSelected.anchoredPosition = vipLevel5Bg.rectTransform.anchoredPosition;
			vipBarTick.anchoredPosition = vipLevel5Bg.rectTransform.anchoredPosition;
		} else if (DataController.instance.playerVipLevel==4) {
			vipLevel1Bg.color = Color.white;
			vipLevel2Bg.color = Color.white;
			vipLevel3Bg.color = Color.white;
			vipLevel4Bg.color = GameColors.vipBgColor;
			vipLevel5Bg.color = Color.white;
			vipSelected.anchoredPosition = vipLevel4Bg.rectTransform.anchoredPosition;
			vipBarTick.anchoredPosition = vipLevel4Bg.rectTransform.anchoredPosition;
		} else if (DataController.instance.playerVipLevel==3) {
			vipLevel1Bg.color = Color.white;
			vipLevel2Bg.color = Color.white;
			vipLevel3Bg.color = GameColors.vipBgColor;
			vipLevel4Bg.color = Color.white;
			vipLevel5Bg.color = Color.white;
			vipSelected.anchoredPosition = vipLevel3Bg.rectTransform.anchoredPosition;
			vipBarTick.anchoredPosition = vipLevel3Bg.rectTransform.anchoredPosition;
		} else if (DataController.instance.playerVipLevel==2) {
			vipLevel1Bg.color = Color.white;
			vipLevel2Bg.color = GameColors.vipBgColor;
			vipLevel3Bg.color = Color.white;
			vipLevel4Bg.color = Color.white;
			vipLevel5Bg.color = Color.white;
			vipSelected.anchoredPosition = vipLevel2Bg.rectTransform.anchoredPosition;
			vipBarTick.anchoredPosition = vipLevel2Bg.rectTransform.anchoredPosition;
		} else if (DataController.instance.playerVipLevel==1) {
			vipLevel1Bg.color = GameColors.vipBgColor;
			vipLevel2Bg.color = Color.white;
			vipLevel3Bg.color = Color.white;
			vipLevel4Bg.color = Color.white;
			vipLevel5Bg.color = Color.white;
			vipSelected.anchoredPosition = vipLevel1Bg.rectTransform.anchoredPosition;
			vipBarTick.anchoredPosition = vipLevel1Bg.rectTransform.anchoredPosition;
		} else {
			vipLevel1Bg.color = Color.white;
			vipLevel2Bg.color = Color.white;
			vipLevel3Bg.color = Color.white;
			vipLevel4Bg.color = Color.white;
			vipLevel5Bg.color = Color.white;
			// With no VIP level there is no position to mark, so both markers stay hidden.
			vipSelected.gameObject.SetActive(false);
			vipBarTick.gameObject.SetActive(false);
		}
	}
	#endregion

	#region event handlers
	/// <summary>
	/// force skips the free-coins prompt and the click sound; purchase callbacks for tickets and
	/// the premium case use it.
	/// </summary>
	public void hide(bool force = false)
	{
		// The prompt appears only when the coins tab is visible, purchasedSKUS is empty, and the
		// last free-store visit is older than currentTimestamp minus 172800.
		if (!force && coinsTabGO.activeSelf && DataController.instance.purchasedSKUS.Equals(string.Empty) && DataController.instance.lastFreeStoreVisitTime<Utilities.currentTimestamp-172800) {
			PopupController.display(I2.Loc.ScriptLocalization.freecoins, I2.Loc.ScriptLocalization.wouldyoulikefreecoins);
			// Stamping the visit time first makes the nested hide() fail the time check and close
			// the panel instead of showing the prompt again.
			PopupController.addButton(I2.Loc.ScriptLocalization.no,delegate {
				DataController.instance.lastFreeStoreVisitTime = Utilities.currentTimestamp;
				hide();
			}, PopupButtonColor.GRAY);
			// Switching to the free tab also stamps the visit time, so this prompt does not come
			// back on the next close.
			PopupController.addButton(I2.Loc.ScriptLocalization.yes, delegate {
				tabFreeClicked(true);
			}, PopupButtonColor.YELLOW);
		} else {
			if (!force) {
				MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
			}
			container.SetActive(false);
			// Closing always restores normal time scale, whatever value it had while the store was
			// open.
			Time.timeScale = 1;
		}
	}

	/// <summary>
	/// Subscriptions are paired with the removals in OnDisable, so a disabled store gets no
	/// profile, price or offer callbacks.
	/// </summary>
	void OnEnable() {
		ApplicationController.profileChanged += updateGoogleProfile;
		ApplicationController.pricesChanged += updateAllPrices;
		SyncedData.offersChanged += updateOffers;
	}
	void OnDisable() {
		ApplicationController.profileChanged -= updateGoogleProfile;
		ApplicationController.pricesChanged -= updateAllPrices;
		SyncedData.offersChanged -= updateOffers;
	}

	public void displayFacebookPage() {
		StartCoroutine(displayFacebookPageCoroutine());
	}
	public void displayTwitterPage() {
		StartCoroutine(displayTwitterPageCoroutine());
	}
	
	/// <summary>
	/// Tries the native app link first, then waits one second and measures the real time that
	/// passed.
	/// </summary>
	private IEnumerator displayTwitterPageCoroutine() {
		Application.OpenURL("twitter://user?screen_name=examplestudio");
		float currentTime = Time.realtimeSinceStartup;
		yield return new WaitForSeconds(1);		
		float passedTime = Time.realtimeSinceStartup - currentTime;
		// If the wait took at least three real seconds, for example because the game was sent to
		// the background while the app opened, the web page is skipped; otherwise it is opened as
		// the fallback.
		if (passedTime < 3.0f) {
			Application.OpenURL("https://twitter.com/examplestudio");
		}
	}

	private IEnumerator displayFacebookPageCoroutine() {
		Application.OpenURL("fb://page/0000000000000000");
		float currentTime = Time.realtimeSinceStartup;
		yield return new WaitForSeconds(1);		
		float passedTime = Time.realtimeSinceStartup - currentTime;
		if (passedTime < 3.0f) {
			Application.OpenURL("https://www.facebook.com/examplestudio");
		}
	}

	/// <summary>
	/// Social and rating offers cannot report completion, so returning after more than five real
	/// seconds away counts as done.
	/// </summary>
	void OnApplicationPause(bool isClosed) {
		try {
			if (isClosed) {
				timePaused = Time.realtimeSinceStartup;
			} else {
				// Only FBLIKE, RATE and TWITTER offers that were started are credited here; SIGNIN
				// and APP offers complete through other paths.
				if (offers!=null && timePaused>0 && Time.realtimeSinceStartup - timePaused > 5f) {
					foreach (FreeOffer offer in offers) {
						if (offer.offerData.offerStarted) {
							switch (offer.offerData.offerType) {
							case FreeOfferType.FBLIKE:
							case FreeOfferType.RATE:
							case FreeOfferType.TWITTER:
								offer.offerData.offerStarted = false;
								offer.offerData.offerCompleted = true;
								DataController.instance.addCoins(offer.offerData.coins, CoinTransactionType.FREEOFFER);
								PopupController.display(I2.Loc.ScriptLocalization.thankyou, I2.Loc.ScriptLocalization.coinsadded);
								PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
								GGAnalytics.instance.SendDesignEvent("Free Store:Earned Coins:"+offer.offerData.offerType.ToString(), 1f);
								break;
							}
						}
					}
				}
				// Runs on every resume, even a short one, so install checks and synced offer
				// changes are picked up.
				updateOffers();
			}
		} catch (System.Exception exp) {
			// Any exception from the resume handling is reported as a critical analytics error
			// instead of propagating out of the Unity callback.
			GGAnalytics.instance.SendErorEvent(GameAnalyticsSDK.GAErrorSeverity.Critical, "Custom : " + exp);
		}
	}

	/// <summary>
	/// Stops with a warning popup when the purchase inventory is not ready. Otherwise it shows a
	/// loading screen and buys the pack matched to the clicked button.
	/// </summary>
	public void buttonCoinPackClicked(GameObject buttonGO) {
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		if (!ApplicationController.instance.checkIfInventoryReady()) {
			PopupController.display(I2.Loc.ScriptLocalization.warning, I2.Loc.ScriptLocalization.payment_notready);
			PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
			return;
		}

		// Pack data is looked up before the purchase starts and captured by the callback below.
		CoinPack coinPack = getCoinPackByGameObject(buttonGO);
		CoinPackData coinPackData = ApplicationController.instance.storedata.getCoinPackWithID(coinPack.sku);
		LoadingController.display(false,false);
		// The callback always hides the loading screen. On success it credits the pack's coins and
		// VIP points; on failure it shows the returned message inside the localized error text.
		CyraRex.IAB.purchaseProduct(coinPack.sku, "consume", delegate(bool success, string message) {
			LoadingController.hide();
			if (success) {
				DataController.instance.addCoins(coinPackData.coins, CoinTransactionType.PURCHASE);
				DataController.instance.addVipPoint(coinPackData.vipPoint);
				MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);
				// Called without force, so the free-coins prompt condition in hide is still
				// checked after a coin purchase.
				hide();
			} else {
				PopupController.display(I2.Loc.ScriptLocalization.error, string.Format(I2.Loc.ScriptLocalization.payment_failed, message));
				PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
			}
		});
		// Sent as soon as the purchase starts, before the callback reports its result.
		GGAnalytics.instance.SendDesignEvent("Paid Store:Clicked:"+coinPack.sku, 1f);
	}
	/// <summary>
	/// Matches by button GameObject and returns the first pack whose container is that object, or
	/// null if none matches.
	/// </summary>
	private CoinPack getCoinPackByGameObject(GameObject go) {
		for (int i = 0; i<coinPacks.Length; i++) {
			if (coinPacks[i].container == go) {
				return coinPacks[i];
			}
		}
		return null;
	}
	/// <summary>
	/// Coin labels use the price string from the stored pack data, with coins formatted with
	/// thousands separators.
	/// </summary>
	private void updateCoinPackLabels() {
		foreach (CoinPack coinPack in coinPacks) {
			CoinPackData fileData = ApplicationController.instance.storedata.getCoinPackWithID(coinPack.sku);
			coinPack.coinsLabel.text = fileData.coins.ToString("N0");
			coinPack.priceLabel.text = fileData.price;
			coinPack.vipPointLabel.text = "+"+fileData.vipPoint;
		}
	}
	
	/// <summary>
	/// Toggle value events fire for both on and off, so each tab handler acts only when its toggle
	/// turns on.
	/// </summary>
	public void tabCoinsClicked(bool state) {
		if (state) {
			MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
			coinsTabGO.SetActive(true);
			freeTabGO.SetActive(false);
			ticketsTabGO.SetActive(false);
			vipTabGO.SetActive(false);
			clearToggleColors();
			GetChild.Text(coinsToggle.gameObject, "label").color = GameColors.coinColor;
			vipComment.gameObject.SetActive(true);
			// Levels above zero show the gain from vipGains; for example level 1 inserts 5 into
			// the text.
			if (DataController.instance.playerVipLevel>0) {
				vipComment.text = I2.Loc.ScriptLocalization.Get("storevipgaincomment").Replace("{0}",vipGains[DataController.instance.playerVipLevel].ToString());
			} else {
				vipComment.text = I2.Loc.ScriptLocalization.Get("storevipcomment");
			}

			GGAnalytics.instance.SendDesignEvent("Screen:Store Coins", 1f);
		}
	}
	public void tabFreeClicked(bool state) {
		if (state) {
			MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
			freeTabGO.SetActive(true);
			coinsTabGO.SetActive(false);
			ticketsTabGO.SetActive(false);
			vipTabGO.SetActive(false);
			clearToggleColors();
			vipComment.gameObject.SetActive(false);
			GetChild.Text(freeToggle.gameObject, "label").color = GameColors.coinColor;
			// Visiting the free tab resets the timer that hide uses to decide whether to prompt
			// about free coins.
			DataController.instance.lastFreeStoreVisitTime = Utilities.currentTimestamp;

			GGAnalytics.instance.SendDesignEvent("Screen:Store Free", 1f);
		}
	}
	public void tabTicketsClicked(bool state) {
		if (state) {
			MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
			ticketsTabGO.SetActive(true);
			coinsTabGO.SetActive(false);
			freeTabGO.SetActive(false);
			vipTabGO.SetActive(false);
			clearToggleColors();
			GetChild.Text(ticketsToggle.gameObject, "label").color = GameColors.coinColor;
			vipComment.gameObject.SetActive(true);
			if (DataController.instance.playerVipLevel>0) {
				vipComment.text = I2.Loc.ScriptLocalization.Get("storevipgaincomment2").Replace("{0}",vipGains[DataController.instance.playerVipLevel].ToString());
			} else {
				vipComment.text = I2.Loc.ScriptLocalization.Get("storevipcomment");
			}
			GGAnalytics.instance.SendDesignEvent("Screen:Store Tickets", 1f);
		}
	}
	public void tabVipClicked(bool state) {
		if (state) {
			MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
			vipTabGO.SetActive(true);
			ticketsTabGO.SetActive(false);
			coinsTabGO.SetActive(false);
			freeTabGO.SetActive(false);
			clearToggleColors();
			vipComment.gameObject.SetActive(false);
			GGAnalytics.instance.SendDesignEvent("Screen:Store VIP", 1f);
		}
	}

	/// <summary>
	/// Resets the label colors before the active tab recolors its own label; the VIP tab recolors
	/// none.
	/// </summary>
	private void clearToggleColors() {
		GetChild.Text(coinsToggle.gameObject, "label").color = Color.white;
		GetChild.Text(ticketsToggle.gameObject, "label").color = Color.white;
		GetChild.Text(freeToggle.gameObject, "label").color = Color.white;
	}

	/// <summary>
	/// Starts or finishes a free offer depending on its type and on whether it was already started.
	/// </summary>
	public void buttonOfferClicked(FreeOffer offer) {
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		switch (offer.offerData.offerType) {
		case FreeOfferType.SIGNIN:
			// If the user is already logged in, the offer is credited at once. Otherwise it is
			// marked started and sign-in begins; crediting then happens in updateGoogleProfile
			// when the profile changes.
			if (ApplicationController.isLoggedIn) {
				offer.offerData.offerStarted = false;
				PopupController.display(I2.Loc.ScriptLocalization.congratulations, I2.Loc.ScriptLocalization.coinsadded);
				PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
				GGAnalytics.instance.SendDesignEvent("Free Store:Earned Coins:GooglePlus", 1f);
				DataController.instance.addCoins(offer.offerData.coins, CoinTransactionType.FREEOFFER);
				offer.offerData.offerCompleted = true;
				updateOffers();
			} else {
				offer.offerData.offerStarted = true;
				CyraRex.PGS.SignIn();
			}
			break;
		case FreeOfferType.FBLIKE:
			// FBLIKE, TWITTER and RATE only mark the offer started here; the coins are granted in
			// OnApplicationPause on return.
			offer.offerData.offerStarted = true;
			displayFacebookPage();
			break;
		case FreeOfferType.TWITTER:
			offer.offerData.offerStarted = true;
			displayTwitterPage();
			break;
		case FreeOfferType.RATE:
			offer.offerData.offerStarted = true;
			Application.OpenURL("market://details?id=com.example.racingfevermoto");
			break;
		case FreeOfferType.APP:
			// APP takes two clicks: the first opens the download link, and the second checks the
			// install, credits the coins and launches the app.
			if (offer.offerData.offerStarted) {
				if (CyraRex.Sharing.IsAppInstalled(offer.offerData.appPackage)) {
					offer.offerData.offerStarted = false;
					offer.offerData.offerCompleted = true;
					DataController.instance.addCoins(offer.offerData.coins, CoinTransactionType.FREEOFFER);
					PopupController.display(I2.Loc.ScriptLocalization.thankyou, I2.Loc.ScriptLocalization.coinsadded);
					PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
					GGAnalytics.instance.SendDesignEvent("Free Store:Earned Coins:"+offer.offerData.offerType.ToString(), 1f);
					GGAnalytics.instance.SendDesignEvent(offer.offerData.appPackage+":Free Coins:"+offer.offerData.revenue+":USD:"+offer.offerData.appName+":"+offer.offerData.appPackage, 1f);
					updateOffers();

					//now open the app
					CyraRex.Sharing.LaunchApp(offer.offerData.appPackage);
				} else {
					PopupController.display(I2.Loc.ScriptLocalization.warning, I2.Loc.ScriptLocalization.pleasemakesuredownload);
					PopupController.addButton(I2.Loc.ScriptLocalization.cancel.ToUpper(), null, PopupButtonColor.GRAY);
					PopupController.addButton(I2.Loc.ScriptLocalization.download.ToUpper(), delegate {
						Application.OpenURL(offer.offerData.appLink);
					}, PopupButtonColor.YELLOW);
				}
			} else {
				// The rebuild keeps this started offer listed even after the app is installed, so
				// the second click remains possible.
				offer.offerData.offerStarted = true;
				Application.OpenURL(offer.offerData.appLink);
				updateOffers();
			}
			break;
		}
	}

	/// <summary>
	/// Same flow as coin packs, but it buys using the pack data's id, adds tickets and raises
	/// ticketPurchased for listeners.
	/// </summary>
	public void buttonTicketPackClicked(GameObject buttonGO) {
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		if (!ApplicationController.instance.checkIfInventoryReady()) {
			PopupController.display(I2.Loc.ScriptLocalization.warning, I2.Loc.ScriptLocalization.payment_notready);
			PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
			return;
		}
		
		TicketPack ticketPack = getTicketPackByGameObject(buttonGO);
		TicketPackData ticketPackData = ApplicationController.instance.storedata.getTicketPackWithID(ticketPack.sku);
		LoadingController.display(false,false);
		CyraRex.IAB.purchaseProduct(ticketPackData.id, "consume", delegate(bool success, string message) {
			LoadingController.hide();
			if (success) {
				DataController.instance.tickets += ticketPackData.ticket;
				if (ticketPurchased!=null) {
					ticketPurchased();
				}
				MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);
				// force closes the panel without the free-coins prompt or the click sound.
				hide(true);
			} else {
				PopupController.display(I2.Loc.ScriptLocalization.error, string.Format(I2.Loc.ScriptLocalization.payment_failed, message));
				PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
			}
		});
		GGAnalytics.instance.SendDesignEvent("Ticket Store:Clicked:"+ticketPackData.id, 1f);
	}

	private TicketPack getTicketPackByGameObject(GameObject go) {
		for (int i = 0; i<ticketPacks.Length; i++) {
			if (ticketPacks[i].container == go) {
				return ticketPacks[i];
			}
		}
		return null;
	}
	/// <summary>
	/// The display price comes from the data controller when it has one and falls back to the
	/// stored pack price when that returns null.
	/// </summary>
	private void updateTicketPackLabels() {
		foreach (TicketPack ticketPack in ticketPacks) {
			TicketPackData fileData = ApplicationController.instance.storedata.getTicketPackWithID(ticketPack.sku);
			ticketPack.ticketsLabel.text = fileData.ticket.ToString("N0");
			ticketPack.priceLabel.text = DataController.instance.getPriceOf(ticketPack.sku) ?? fileData.price;
			ticketPack.vipPointLabel.text = "+"+fileData.vipPoint;

			// When the discount is zero the label keeps whatever text it already had.
			if (fileData.discount>0) {
				ticketPack.discountLabel.text = I2.Loc.ScriptLocalization.discount.Replace("{0}",fileData.discount.ToString());
			}
		}
	}

	/// <summary>
	/// Buys a fixed product id; this class only grants VIP points, and subscribers to
	/// premiumCasePurchased react to the purchase.
	/// </summary>
	public void buyPremiumCase() {
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		if (!ApplicationController.instance.checkIfInventoryReady()) {
			PopupController.display(I2.Loc.ScriptLocalization.warning, I2.Loc.ScriptLocalization.payment_notready);
			PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
			return;
		}
		LoadingController.display(false,false);
		CyraRex.IAB.purchaseProduct("rfm.premiumcase", "consume", delegate(bool success, string message) {
			LoadingController.hide();
			if (success) {
				DataController.instance.addVipPoint(ApplicationController.instance.storedata.premiumCaseVipPoint);

				if (premiumCasePurchased!=null) {
					premiumCasePurchased();
				}

				MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);
				hide(true);
			} else {
				PopupController.display(I2.Loc.ScriptLocalization.error, string.Format(I2.Loc.ScriptLocalization.payment_failed, message));
				PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
			}
		});
		GGAnalytics.instance.SendDesignEvent("Paid Store:Clicked:Premiumcase", 1f);
	}
	#endregion
}
