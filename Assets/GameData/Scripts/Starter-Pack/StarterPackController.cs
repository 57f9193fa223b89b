using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using I2.Loc;

public class StarterPackController : MonoBehaviour
{
	public GameObject container;
	public RawImage carImage;
	public Text coinLabel;
	public Text ticketLabel;
	public Text oldPriceLabel;
	public Text priceLabel;
	public Text timeLeftLabel;
	public Text iconTimeLeftLabel;
	public Text ribbonLabel;

	public Animator popupAnimation;

	private static StarterPackController _instance; 
	public static StarterPackController instance {
		get { 
			if (_instance == null) {
				_instance = FindObjectOfType<StarterPackController> ();
			}
			return _instance;
		} 
	}

	public static bool isOpen { get { return instance.container.activeSelf; } }
	public static bool isTimerActive;

	void Awake ()
	{
		_instance = this;
		// An install timestamp of 1 marks the offer as already bought, so the controller stays
		// disabled.
		if (DataController.instance.installTimeStamp == 1) { //check if offer is used if yes disable script
			instance.enabled = false;
		}
	}

	private void updateValues ()
	{
		if (ApplicationController.instance.syncedData.starterPack == null) {
			return;
		}
		carImage.texture = MultiPlayerRenderCamera.instance.getCarTexture (ApplicationController.instance.syncedData.starterPack.carModel); //set car model
		coinLabel.text = string.Format (ScriptLocalization.bonus_coin, ApplicationController.instance.syncedData.starterPack.coins.ToString ("N0")); //set coin label
		ticketLabel.text = string.Format (ScriptLocalization.bonus_ticket, ApplicationController.instance.syncedData.starterPack.tickets); //set ticket label
		ribbonLabel.text = ScriptLocalization.discount.Replace ("{0}", "50"); //set ribon label

		// A price reported by the store takes precedence; the synced prices are only a fallback
		// when the store has none.
		if (DataController.instance.getPriceOf ("rfm.starter_pack") != null) {
			priceLabel.text = DataController.instance.getPriceOf ("rfm.starter_pack"); //set new price
			oldPriceLabel.text = DataController.instance.getPriceOf ("rfm.starter_pack_old"); //set old price
		} else {
			priceLabel.text = ApplicationController.instance.syncedData.starterPack.price; //set new price
			oldPriceLabel.text = ApplicationController.instance.syncedData.starterPack.oldPrice; //set old price
		}
		updateTimer (true); //set timer to last value
	}

	//display starter pack popup
	public static void display ()
	{
		instance.enabled = true;
		instance.StartCoroutine (instance.displayDelayed ());
	}

	public IEnumerator displayDelayed ()
	{
		// Values are filled and the popup opened only after the current frame ends.
		yield return new WaitForEndOfFrame ();
		updateValues (); //update pack values

		popupAnimation.Play ("popupOpen");
	}

	//close button event
	public void buttonCloseClicked ()
	{
		MenuSoundController.instance.playFromPool (AudioType.UI_CLICK);
		hide (); //hide pack popup
	}

	void Update ()
	{
		updateTimer (); //update timer per second
	}

	public static float lastTimerUpdate = -5f;

	//will be called per second
	void updateTimer (bool refresh = false)
	{
		// refresh skips the one-second throttle; the static start value of -5 lets the first
		// Update tick at once.
		if (lastTimerUpdate < Time.time - 1f || refresh) { //run per second
			if (ApplicationController.instance.syncedData.starterPack == null) {
				return;
			}
			lastTimerUpdate = Time.time; //seconds tick
			System.TimeSpan diff = System.DateTime.UtcNow.Subtract (new System.DateTime (1970, 1, 1)); //find timestamps between now and 1970
			int startTimestamp = (int)diff.TotalSeconds; //now timestamp
			int installTimestamp = DataController.instance.installTimeStamp; //install timestamp

			// Seconds left, e.g. installed at 1000, duration 3600, now 2000 gives 2600 seconds,
			// shown as 00:43:20.
			var timespan = System.TimeSpan.FromSeconds (installTimestamp + ApplicationController.instance.syncedData.starterPack.duration - startTimestamp);//find when offer ends (installtimestamp + duration - currenttimestamp)

			if (isOpen) {
				// Hours come from TotalHours, not Hours, so an offer longer than a day shows
				// 25:00:00 rather than wrapping to 01.
				timeLeftLabel.text = string.Format ("{0:D2}:{1:D2}:{2:D2}", Mathf.FloorToInt ((float)timespan.TotalHours), timespan.Minutes, timespan.Seconds); //set time label on popup
			}
			iconTimeLeftLabel.text = string.Format ("{0:D2}:{1:D2}:{2:D2}", Mathf.FloorToInt ((float)timespan.TotalHours), timespan.Minutes, timespan.Seconds); //set time label on starter pack icon

			// Disabling stops Update, so this expiry branch runs only once per enable.
			if (timespan.TotalSeconds < 1d) { //if time over
				hide ();
				instance.enabled = false;
				MenuController.instance.displayStarterPackIcon (); //hide start pack icon from menu
			}
		}
	}

	//hide starter pack popup
	public void hide ()
	{
		// Closing an already hidden popup does nothing.
		if (!isOpen) {
			return;
		}

		popupAnimation.Play ("DEFAULT");
		container.SetActive (false);
	}

	//purchase press
	public void buttonBuyClicked ()
	{
		MenuSoundController.instance.playFromPool (AudioType.UI_CLICK);

		//loading
		LoadingController.display (false, false);

		//iap
		CyraRex.IAB.purchaseProduct ("rfm.starter_pack", "consume", delegate(bool success, string message) {
			//hide loading
			LoadingController.hide ();
			if (success) {
				//reward user
				DataController.instance.addCoins (ApplicationController.instance.syncedData.starterPack.coins, CoinTransactionType.STARTERPACK);//add coins
				DataController.instance.tickets += ApplicationController.instance.syncedData.starterPack.tickets;//add tickets
				DataController.instance.setCarPurchased (ApplicationController.instance.syncedData.starterPack.carModel, true);//set car purchased
				DataController.instance.lastSelectedCarModel = ApplicationController.instance.syncedData.starterPack.carModel;//set selected car
				// Marks the offer used; Awake checks this value on later loads.
				DataController.instance.installTimeStamp = 1;//close this offer
				MenuController.instance.displayActiveScreen ();//refresh menu
				hide (); //hide popup
			} else {
				//handle error
				PopupController.display (ScriptLocalization.error, message);
				PopupController.addButton (ScriptLocalization.ok, null, PopupButtonColor.GRAY);
			}
		});

		// The analytics event is sent on every buy click, before the purchase result arrives.
		GGAnalytics.instance.SendDesignEvent ("Paid Store:Clicked:starter_pack", 1f);
	}
}
