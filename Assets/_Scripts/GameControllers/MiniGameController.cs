/*
 * Runs the case-opening mini game: a horizontal strip of prize pieces scrolls under a pin and
 * stops on a weighted random prize, which is then awarded and shown. A button handler or the
 * purchase event sets isBusy, plays the open animation and, half a second later, startMovement
 * picks the winner and the stop position. Update then drives the strip along an animation curve
 * and plays tick sounds. When time runs out, displayResult awards the prize of the piece last
 * touched by the pin, and fadeOutBGAnimation, started through fadeOutBG by that piece, resets the
 * strip and clears isBusy and isSpining, which every entry point checks first.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class MiniGameController : MonoBehaviour
{
	public GameObject container;
	public RectTransform standartPieces;
	public RectTransform premiumPieces;
	public Text premiumPriceLabel;
	public Transform topPin;
	public Transform bottomPin;
	public GameObject coinRain7Seconds;
	public GameObject coinRain3Seconds;
	public GameObject confettiRain2Seconds;
	public Image fadeSprite;
	public Animator wheelAnimator;
	public AnimationCurve wheelAnimation;
	public GameObject premiumCaseBuyButton;
	public GameObject premiumCaseFreeButton;
	public GameObject premiumCaseTimer;
	public Text premiumCaseTimeLabel;

	[Header ("Pieces and Colors")]
	public Color[] standartColors;
	public Color[] premiumColors;
	public MiniGamePieceData[] standartPieceDatas;
	public MiniGamePieceData[] premiumPieceDatas;

	[Header ("Sprites")]
	public Sprite coinIcon1;
	public Sprite coinIcon2;
	public Sprite coinIcon3;
	public Sprite coinIcon4;
	public Sprite coinIcon5;
	public Sprite coinIcon6;
	public Sprite ticketIcon1;
	public Sprite ticketIcon2;
	public Sprite ticketIcon3;

	public static CarData unlockedCarModel;
	public static CarTire unlockedTireModel;
	public static bool isSpining;
	/// <summary>
	/// Backing field for the lazy instance property; Start also assigns it directly.
	/// </summary>
	private static MiniGameController _instance;
	public static MiniGamePiece activePiece=null;
	
	[HideInInspector]
	public float totalLength;
	[HideInInspector]
	public RectTransform currentPieces;
	[HideInInspector]
	public bool isBusy;
	private float _spinStartTime;
	private float _totalSpinDuration;
	private float _spinEndTime;
	private MiniGamePiece _winningPiece;
	private bool _topPinShouldSound;
	private float _nextPinSoundTime;
	private float _currentWheelVelocity;
	private float _finalPos;
	private float _startPos;
	private bool _isSwipeStarted;
	private float _swipeStartWorldPosX;
	private float _swipeStartTransformPosX;
	/// <summary>
	/// Rolling window of the last ten swipe distances, trimmed in Update.
	/// </summary>
	private List<float> _lastSpeeds;
	private bool _isPremiumCase;
	/// <summary>
	/// Set only by updateFreePremiumCaseTimer when the countdown reaches zero, and cleared when the
	/// free case is used.
	/// </summary>
	private bool _freePremiumCaseReady;
	private float _lastTimerUpdate;

	/// <summary>
	/// Reads whether the container is active, so it reflects display and hide rather than any spin
	/// state.
	/// </summary>
	public static bool isOpen {
		get {
			return instance.container.activeSelf;
		}
	}

	public static MiniGameController instance {
		get {
			if (_instance == null) {
				// The first access that finds _instance empty searches the scene, so callers can
				// reach the controller before its Start has run.
				_instance = FindObjectOfType<MiniGameController> ();
			}
			return _instance;
		}
	}

	void Start ()
	{
		_instance = this;
		currentPieces = standartPieces;
		_lastSpeeds = new List<float> ();
	}

	/// <summary>
	/// Makes a weighted draw: each data entry is added realCount times, so an entry with realCount
	/// 3 is three times as likely as one with 1. Only type and amount identify the prize, so the
	/// winner is any child piece that matches both.
	/// </summary>
	private MiniGamePiece chooseWinningPiece (MiniGamePieceData[] pieceDatas)
	{
		List<MiniGamePieceData> pieceList = new List<MiniGamePieceData> ();
		for (int i = 0; i<pieceDatas.Length; i++) {
			for (int j = 0; j<pieceDatas[i].realCount; j++) {
				pieceList.Add (pieceDatas [i]);
			}
		}
		MiniGamePieceData winningPieceData = pieceList [UnityEngine.Random.Range (0, pieceList.Count)];
		// Shuffles the child pieces in place (Fisher–Yates), so when several pieces share the
		// winning type and amount, a random one of them is chosen instead of always the first.
		MiniGamePiece[] pieces = GetComponentsInChildren<MiniGamePiece> ();
		for (int i = 0; i < pieces.Length; i++) {
			int j = UnityEngine.Random.Range (i, pieces.Length);
			MiniGamePiece piece = pieces [i];
			pieces [i] = pieces [j];
			pieces [j] = piece;
		}
		for (int i = 0; i < pieces.Length; i++) {
			MiniGamePiece currentPiece = pieces [i];
			if (currentPiece.data.type == winningPieceData.type && currentPiece.data.amount == winningPieceData.amount) {
				return currentPiece;
			}
		}
		// Reached when no child piece matches the drawn type and amount.
		return null;
	}

	public void display ()
	{
		container.SetActive (true);
		updatePremiumCasePrice ();
		updatePremiumCaseButtons ();
		updateFreePremiumCaseTimer ();
		MenuSoundController.stopMenuMusic ();
		MenuSoundController.startMiniGameMusic ();
		DataController.instance.shouldDisplayTrainerForCaseOpen = false;
		GGAnalytics.instance.SendDesignEvent ("Screen:Case Open", 1f);
	}

	public void hide ()
	{
		// Closing is refused while a case is opening, so music and screen state cannot be switched
		// in the middle of a spin.
		if (isBusy) {
			return;
		}
		MenuSoundController.stopMiniGameMusic (false);
		MenuSoundController.startMenuMusic ();
		container.SetActive (false);
	}

	private void updatePremiumCasePrice ()
	{
		string priceString = DataController.instance.getPriceOf ("rfm.premiumcase");
		// Treats a null or empty store price as unknown and shows only the localized buy text.
		if (priceString != null && priceString != string.Empty) {
			premiumPriceLabel.text = I2.Loc.ScriptLocalization.buy + " " + priceString;
		} else {
			premiumPriceLabel.text = I2.Loc.ScriptLocalization.buy;
		}
	}

	#region Button Events

	public void buttonBackClicked ()
	{
		if (isBusy) {
			return;
		}
		MenuSoundController.instance.playFromPool (AudioType.UI_CLICK);
		hide ();
		MenuController.instance.displayActiveScreen ();
		MenuSoundController.startMenuMusic ();
	}

	/// <summary>
	/// Static so that MiniGamePiece can call it; it relies on unlockedCarModel having been set by a
	/// car win in displayResult.
	/// </summary>
	public static void buttonViewCarClicked ()
	{
		MenuSoundController.instance.playFromPool (AudioType.UI_CLICK);
		instance.hide ();
		MenuController.instance.displaySelectedCarModelInGarage (unlockedCarModel.model);
	}

	public static void buttonViewTireClicked ()
	{
		MenuSoundController.instance.playFromPool (AudioType.UI_CLICK);
		instance.hide ();
		ApplicationController.getCarWithModel (unlockedCarModel.model).lastSelectedTire = unlockedTireModel;
		MenuController.instance.displaySelectedCarModelInGarage (unlockedCarModel.model);
	}

	public void buttonBuyTicketsClicked ()
	{
		MenuSoundController.instance.playFromPool (AudioType.UI_CLICK);
		StoreController.instance.display (StoreTypes.Ticket);
	}

	public void buttonStandartCaseClicked ()
	{
		if (isBusy) {
			return;
		}
		MenuSoundController.instance.playFromPool (AudioType.UI_CLICK);
		// Without a ticket the strip is snapped back to its origin and a popup offers a purchase,
		// so no spin starts.
		if (DataController.instance.tickets<1) {                      
			_isSwipeStarted = false;
			PopupController.display (I2.Loc.ScriptLocalization.warning, I2.Loc.ScriptLocalization.noticketsleft);
			PopupController.addButton (I2.Loc.ScriptLocalization.cancel, null, PopupButtonColor.GRAY);
			PopupController.addButton (I2.Loc.ScriptLocalization.buy, delegate() {
				buttonBuyTicketsClicked();
			}, PopupButtonColor.YELLOW);
			currentPieces.GetComponent<RectTransform> ().localPosition=Vector3.zero;
			return;
		}
		DataController.instance.tickets--;
		isBusy = true;
		_isPremiumCase = false;
		standartPieces.gameObject.SetActive (true);
		premiumPieces.gameObject.SetActive (false);
		currentPieces = standartPieces;
		wheelAnimator.Play ("standartCaseOpen");
		Invoke ("startMovement", .5f);
	}

	public void buttonPremiumCaseClicked ()
	{
		if (isBusy) {
			return;
		}
		MenuSoundController.instance.playFromPool (AudioType.UI_CLICK);
		if (_freePremiumCaseReady && DataController.instance.playerVipLevel > 0) {
			// Integer division sets the cooldown: VIP level 3 gives 1440 / 3 = 480 minutes before
			// the next free case. Level 0 never gets here because of the check above.
			DataController.instance.nextFreePremiumCaseDate = System.DateTime.Now.AddMinutes (1440 / DataController.instance.playerVipLevel);
			_freePremiumCaseReady = false;
			openPremiumCase ();
		} else {
			// Paid path; a completed purchase raises StoreController.premiumCasePurchased, which
			// OnEnable routes to openPremiumCase.
			StoreController.instance.buyPremiumCase ();
		}
	}

	public void openPremiumCaseFromDailyLoginBonus ()
	{
		openPremiumCase ();
	}

	private void openPremiumCase ()
	{
		if (isBusy) {
			return;
		}
		isBusy = true;
		_isPremiumCase = true;
		standartPieces.gameObject.SetActive (false);
		premiumPieces.gameObject.SetActive (true);
		currentPieces = premiumPieces;
		wheelAnimator.Play ("premiumCaseOpen");
		Invoke ("startMovement", .5f);
	}

	public void openFremiumCaseFromDailyLoginBonus ()
	{
		openFremiumCase ();
	}

	/// <summary>
	/// Opens a standard-style case like buttonStandartCaseClicked does, but without checking or
	/// spending a ticket.
	/// </summary>
	private void openFremiumCase ()
	{
		if (isBusy) {
			return;
		}
		isBusy = true;
		_isPremiumCase = false;
		standartPieces.gameObject.SetActive (true);
		premiumPieces.gameObject.SetActive (false);
		currentPieces = standartPieces;
		wheelAnimator.Play ("standartCaseOpen");
		Invoke ("startMovement", .5f);
	}

	#endregion
	/// <summary>
	/// Fixes the whole spin in advance. With totalLength 2000, FloorToInt(10000 / 2000) = 5 full
	/// strip lengths are added to the winning piece's x, plus a random offset of -94 to 120 so the
	/// stop point varies within the piece. The duration is a random 11 to 14 seconds.
	/// </summary>
	public void startMovement ()
	{
		isSpining = true;
		_spinStartTime = Time.time;
		_totalSpinDuration = Random.Range (11f, 14f);
		_spinEndTime = _spinStartTime + _totalSpinDuration;
		_winningPiece = chooseWinningPiece (_isPremiumCase ? premiumPieceDatas : standartPieceDatas);
		_startPos = currentPieces.anchoredPosition.x;
		_finalPos = _winningPiece.transform.localPosition.x + totalLength * Mathf.FloorToInt ((10000 / totalLength)) + Random.Range (-94f, 120f);
		// The spin is counted and reported to analytics here, before the wheel moves.
		DataController.instance.miniGameSpinCount ++;
		if (_isPremiumCase) {
			GGAnalytics.instance.SendDesignEvent ("PremiumCaseOpen:Won:" + _winningPiece.data.type + " " + _winningPiece.data.amount, 1f);
		} else {
			GGAnalytics.instance.SendDesignEvent ("StandartCaseOpen:Won:" + _winningPiece.data.type + " " + _winningPiece.data.amount, 1f);
		}
	}

	/// <summary>
	/// Only owned cars with at least one purchased tire qualify. The break keeps a car from being
	/// added once per owned tire, which would skew the draw. With none, the first car in the list
	/// is returned.
	/// </summary>
	public static CarData getRandomUnlockedCar ()
	{
		List<CarData> availableCarList = new List<CarData> ();
		foreach (CarData currentCar in ApplicationController.instance.cars) {
			if (currentCar.isPurchased) {
				foreach (CarTire currentTire in currentCar.availableTires) {
					if (DataController.instance.isGarageItemPurchased (currentCar.model, currentTire)) {
						availableCarList.Add (currentCar);
						break;
					}
				}
			}
		}
		if (availableCarList.Count == 0) {
			return ApplicationController.instance.cars [0];
		}
		return availableCarList [UnityEngine.Random.Range (0, availableCarList.Count)];
	}

	/// <summary>
	/// Follows the order of ApplicationController.instance.cars: the first unowned car, or the last
	/// car when everything is owned.
	/// </summary>
	public static CarData getNextLockedCar ()
	{
		foreach (CarData currentCar in ApplicationController.instance.cars) {
			if (!currentCar.isPurchased) {
				return currentCar;
			}
		}
		return ApplicationController.instance.cars [ApplicationController.instance.cars.Count - 1];
	}

	/// <summary>
	/// The prize comes from activePiece, the last piece whose trigger the pin entered, not from
	/// _winningPiece.
	/// </summary>
	private IEnumerator displayResult ()
	{
		MenuSoundController.stopMiniGameMusic (true);
		// Set before the first yield, so it runs as soon as Update starts the coroutine and keeps
		// the next frames from starting it again.
		_spinStartTime = 0;
		yield return new WaitForSeconds (1);
		fadeSprite.enabled = true;
		fadeSprite.color = new Color (1, 1, 1, 0);
		activePiece.scaleAndDisplay ();
		if (activePiece.data.particleGO != null) {
			activePiece.data.particleGO.SetActive (true);
		}
		if (activePiece.data.type == MiniGamePieceType.COIN) {
            SharedMenusController.coinChangeAnimationDuration = activePiece.data.waitDuration;
			DataController.instance.addCoins (activePiece.data.amount, CoinTransactionType.MINIGAME);
		} else if (activePiece.data.type == MiniGamePieceType.TICKET) {
			DataController.instance.tickets += activePiece.data.amount;
		} else if (activePiece.data.type == MiniGamePieceType.CAR) {
			unlockedCarModel = getNextLockedCar ();
			DataController.instance.setCarPurchased (unlockedCarModel.model, true);
			DataController.instance.lastSelectedCarModel = unlockedCarModel.model;
		}
		float startTime = Time.time;
		// The alpha equals the elapsed time, so the black overlay fades from 0 to about 0.5 over
		// half a second.
		while (startTime + .5f > Time.time) {
			fadeSprite.color = new Color (0, 0, 0, Time.time - startTime);
			yield return new WaitForEndOfFrame ();
		}
	}

	/// <summary>
	/// Static entry point that MiniGamePiece uses once the prize display has finished.
	/// </summary>
	public static void fadeOutBG(bool startMusic){
		instance.StartCoroutine(instance.fadeOutBGAnimation(startMusic));
	}

	private IEnumerator fadeOutBGAnimation (bool startMusic)
	{
		float startTime = Time.time;
		while (startTime + .5f > Time.time) {
			// The alpha mirrors displayResult, going from 0.5 back down to 0 over half a second.
			fadeSprite.color = new Color (0, 0, 0, startTime+.5f-Time.time);
			yield return new WaitForEndOfFrame ();
		}
		fadeSprite.enabled = false;
		// Tweens the strip back to anchored x 0 so the next spin starts from the origin.
		Go.to (currentPieces, .5f, new GoTweenConfig ().anchoredPosition (new Vector2 (0, 0), false).setEaseType (GoEaseType.QuadOut));
		yield return new WaitForSeconds (.5f);
		coinRain3Seconds.SetActive (false);
		coinRain7Seconds.SetActive (false);
		confettiRain2Seconds.SetActive (false);
		if (_isPremiumCase) {
			wheelAnimator.Play ("premiumCaseClose");
			updatePremiumCaseButtons ();
		} else {
			wheelAnimator.Play ("standartCaseClose");
		}
		yield return new WaitForSeconds (.5f);
		// Both flags are cleared only after the close animation has had its half second, so no new
		// case can open while it is still playing.
		isBusy = false;
		isSpining = false;
		if (startMusic) {
			MenuSoundController.startMiniGameMusic ();
		}
	}

	private void updateFreePremiumCaseTimer ()
	{
		System.TimeSpan remainingTime = DataController.instance.nextFreePremiumCaseDate - System.DateTime.Now;
		// Days are folded into the hours: 1 day 2 h 3 min 4 s shows as "26:03:04".
		premiumCaseTimeLabel.text = string.Format ("{0:00}:{1:00}:{2:00}", remainingTime.Hours + remainingTime.Days * 24, remainingTime.Minutes, remainingTime.Seconds);
		if (remainingTime.TotalSeconds <= 0) {
			_freePremiumCaseReady = true;
			updatePremiumCaseButtons ();
		}
	}

	private void updatePremiumCaseButtons ()
	{
		// The free button is offered only to VIP players when the countdown is done; otherwise the
		// label is cleared, and the timer object is shown only to VIP players.
		if (_freePremiumCaseReady && DataController.instance.playerVipLevel > 0) {
			premiumCaseBuyButton.SetActive (false);
			premiumCaseFreeButton.SetActive (true);
		} else {
			premiumCaseTimeLabel.text = string.Empty;
			premiumCaseBuyButton.SetActive (true);
			premiumCaseFreeButton.SetActive (false);
			premiumCaseTimer.SetActive (DataController.instance.playerVipLevel > 0);
		}
	}

	void Update ()
	{
		if (!isSpining) {
			// While idle, the countdown is refreshed at most once per second, and only for VIP
			// players still waiting for a free case.
			if (!_freePremiumCaseReady && DataController.instance.playerVipLevel > 0 && _lastTimerUpdate < Time.time - 1) {
				_lastTimerUpdate = Time.time;
				updateFreePremiumCaseTimer ();
			}
			return;
		}
		// Swipe input runs only while isSpining is set and isBusy is clear. A leftward drag moves
		// the strip, and once it passes anchored x -100 a spin starts.
		if (!isBusy) {
			if (Input.GetMouseButtonDown (0)) {
				_isSwipeStarted = true;
				_swipeStartTransformPosX = currentPieces.transform.position.x;
				_swipeStartWorldPosX = MenuController.instance.menuCamera.ScreenToWorldPoint (new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 1.247f)).x;
			} else if (_isSwipeStarted && Input.GetMouseButton (0)) {
				float newWorldPosX = MenuController.instance.menuCamera.ScreenToWorldPoint (new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 1.247f)).x;
				float distance = newWorldPosX - _swipeStartWorldPosX;
				_lastSpeeds.Add (distance);
				if (_lastSpeeds.Count > 10) {
					_lastSpeeds.RemoveAt (0);
				}
				if (distance < 0) {
					currentPieces.transform.position = new Vector3 (distance + _swipeStartTransformPosX, currentPieces.transform.position.y, currentPieces.transform.position.z);
				}
			} else if (Input.GetMouseButtonUp (0)) {
				_isSwipeStarted = false;
			}
			if (_isSwipeStarted) {
				if (currentPieces.anchoredPosition.x < -100) {
					startMovement ();
				}
			}
		}
		if (_spinStartTime > 0) {
			if (Time.time < _spinEndTime) {
				float oldPosition = currentPieces.anchoredPosition.x;
				// The curve maps the elapsed fraction (0 to 1) to the share of the total distance
				// covered. The % keeps the strip within one totalLength; C# % keeps the sign of
				// the dividend, so leftward positions stay negative.
				currentPieces.anchoredPosition = new Vector2 ((wheelAnimation.Evaluate ((Time.time - _spinStartTime) / _totalSpinDuration) *
				                                              -1 * (_finalPos + _startPos) + _startPos) % totalLength, currentPieces.anchoredPosition.y);
				// Positive while the strip moves left, in units per second. It chooses the tick
				// mode below.
				_currentWheelVelocity = (oldPosition - currentPieces.anchoredPosition.x) / Time.deltaTime;
			} else {
				StartCoroutine (displayResult ());
			}
			// Below 500 units per second, ticks follow the pin's angle: the pin is armed when its
			// z angle is between 200 and 350 and clicks when it returns near 0. Faster spins use
			// timed ticks instead.
			if (_currentWheelVelocity < 500) {
				if (!_topPinShouldSound) {
					if (topPin.localEulerAngles.z > 200 && topPin.localEulerAngles.z < 350) {
						_topPinShouldSound = true;
					}
				}
				if (_topPinShouldSound) {
					if (topPin.localEulerAngles.z < 20 || topPin.localEulerAngles.z > 350) {
						_topPinShouldSound = false;
						MenuSoundController.instance.playFromPool (AudioType.UI_MINIGAMETICK);
					}
				}
			} else if (_nextPinSoundTime < Time.time) {
				MenuSoundController.instance.playFromPool (AudioType.UI_MINIGAMETICK);
				// The tick interval shrinks as speed grows: at 1000 units per second the next tick
				// is 0.2343 s away.
				_nextPinSoundTime = Time.time + 234.3f / _currentWheelVelocity;
			}
		}
		// Mirrors the top pin every frame, with y, rotation and scale negated.
		bottomPin.localPosition = new Vector3 (topPin.localPosition.x, -topPin.localPosition.y, topPin.localPosition.z);
		bottomPin.localEulerAngles = -topPin.localEulerAngles;
		bottomPin.localScale = -topPin.localScale;
	}

	void OnEnable ()
	{
		// Subscriptions are paired with OnDisable, so a disabled controller neither opens cases
		// nor gets price updates, and re-enabling does not add the handlers twice.
		StoreController.premiumCasePurchased += openPremiumCase;
		ApplicationController.pricesChanged += updatePremiumCasePrice;
	}

	void OnDisable ()
	{
		StoreController.premiumCasePurchased -= openPremiumCase;
		ApplicationController.pricesChanged -= updatePremiumCasePrice;
	}
}
