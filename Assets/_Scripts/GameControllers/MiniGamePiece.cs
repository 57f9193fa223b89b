/*
 * One prize slot on the mini game strip, with the serializable data that describes its prize.
 * Start derives the particle effect and hold time from the prize type and sound, and prepare sets
 * the icon and destroys the child objects that a coin or ticket slot does not use. When the pin's
 * trigger touches a slot, it becomes the controller's activePiece. After the controller awards it,
 * scaleAndDisplay lifts the slot out of the strip and enlarges it. Coin and ticket slots return by
 * themselves, while a car slot flips to show the car and waits for its close or view button. Every
 * return path ends in MiniGameController.fadeOutBG, which resets the strip and clears the busy
 * state.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class MiniGamePiece : MonoBehaviour
{
	public MiniGamePieceData data;
	public Text text;
	public Image bg;
	public Image pon1;
	public Image pon2;
	public Image iconImage;
	public RawImage carTexture;
	public Image iconCar;
	public Image iconClose;
	private Vector3 _originalPosition;
	private Color _originalColor;	
	public Image button;
	public Text youwinLabel;
	public RectTransform pon1Transform;
	public RectTransform pon2Transform;

	void Start ()
	{
		// Fills runtime-only fields of the shared data from type and audioType; a coin or ticket
		// slot whose sound is not listed keeps the default waitDuration of 4.
		if (data.type == MiniGamePieceType.COIN) {
			if (data.audioType == AudioType.UI_BIG_WIN) {
				data.particleGO = MiniGameController.instance.coinRain7Seconds;
				data.waitDuration = 6;
			} else if (data.audioType == AudioType.UI_MEDIUM_WIN) {
				data.particleGO = MiniGameController.instance.coinRain3Seconds;
				data.waitDuration = 3;
			} else if (data.audioType == AudioType.UI_SMALL_WIN) {
				data.particleGO = null;
				data.waitDuration = 1.5f;
			}
		} else if (data.type == MiniGamePieceType.TICKET) {
			if (data.audioType == AudioType.UI_BIG_WIN) {
				data.particleGO = MiniGameController.instance.confettiRain2Seconds;
				data.waitDuration = 3;
			} else {
				data.particleGO = null;
				data.waitDuration = 1.5f;
			}
		} else if (data.type == MiniGamePieceType.CAR) {
			// Car slots always use the car sound, whatever was set in the inspector.
			data.audioType = AudioType.UI_CAR_WIN;
			data.particleGO = null;
			data.waitDuration = 2.5f;
			text.text = I2.Loc.ScriptLocalization.freecar;
		}
	}

	/// <summary>
	/// Any 2D trigger contact counts; the slot touched last when the spin ends is the prize that
	/// displayResult awards.
	/// </summary>
	void OnTriggerEnter2D ()
	{
		MiniGameController.activePiece=this;
	}

	public void prepare ()
	{
		if (data.type == MiniGamePieceType.COIN) {
			// Coin icons grow with the amount: 7,500 is above 5,000 but at most 20,000, so it gets
			// coinIcon3.
			if (data.amount <= 1000) {
				iconImage.sprite = MiniGameController.instance.coinIcon1;
			} else if (data.amount <= 5000) {
				iconImage.sprite = MiniGameController.instance.coinIcon2;
			} else if (data.amount <= 20000) {
				iconImage.sprite = MiniGameController.instance.coinIcon3;
			} else if (data.amount <= 50000) {
				iconImage.sprite = MiniGameController.instance.coinIcon4;
			} else if (data.amount <= 100000) {
				iconImage.sprite = MiniGameController.instance.coinIcon5;
			} else {
				iconImage.sprite = MiniGameController.instance.coinIcon6;
			}
			iconImage.SetNativeSize ();
			iconImage.gameObject.SetActive (true);
			text.text = data.amount.ToString ("N0");
			// Removed at once rather than at the end of the frame, so these car-only children are
			// gone for coin slots before anything else runs.
			DestroyImmediate (iconCar.gameObject);
			DestroyImmediate (iconClose.gameObject);
			DestroyImmediate (carTexture.gameObject);
			DestroyImmediate (youwinLabel.gameObject);
			DestroyImmediate (button.gameObject);
		} else if (data.type == MiniGamePieceType.TICKET) {
			// 1 ticket gives ticketIcon1, 2 gives ticketIcon2, and more gives ticketIcon3.
			if (data.amount <= 1) {
				iconImage.sprite = MiniGameController.instance.ticketIcon1;
			} else if (data.amount <= 2) {
				iconImage.sprite = MiniGameController.instance.ticketIcon2;
			} else {
				iconImage.sprite = MiniGameController.instance.ticketIcon3;
			}
			iconImage.SetNativeSize ();
			iconImage.gameObject.SetActive (true);
			text.text = data.amount.ToString ("N0");
			DestroyImmediate (iconCar.gameObject);
			DestroyImmediate (iconClose.gameObject);
			DestroyImmediate (carTexture.gameObject);
			DestroyImmediate (youwinLabel.gameObject);
			DestroyImmediate (button.gameObject);
		} else if (data.type == MiniGamePieceType.CAR) {
			iconCar.gameObject.SetActive (true);
			text.text = I2.Loc.ScriptLocalization.freecar;
			DestroyImmediate (iconImage.gameObject);
		}
	}

	public IEnumerator scaleBackAnimation ()
	{
		// Position and scale are tweened in parallel over one second, and the wait lets them
		// finish before the slot goes back into the strip.
		Go.to (transform, 1, new GoTweenConfig ().localPosition (_originalPosition, false).setEaseType (GoEaseType.QuadOut));
		Go.to (transform, 1, new GoTweenConfig ().scale (Vector3.one, false).setEaseType (GoEaseType.QuadOut));
		yield return new WaitForSeconds (1);
		MiniGameController.fadeOutBG (true);
		// Keeps the world position while moving back under the strip; first sibling places it
		// behind the other slots in draw order.
		transform.SetParent (MiniGameController.instance.currentPieces, true);
		transform.SetAsFirstSibling ();
	}

	public void scaleAndDisplay ()
	{
		MenuSoundController.instance.playFromPool (data.audioType);
		// Moving under the container takes the slot out of the scrolling strip so it is not moved
		// or wrapped with it.
		transform.SetParent (MiniGameController.instance.container.transform, true);
		transform.localScale = Vector3.one;
		// Saved so both return paths can restore the colour after the car flip darkens it.
		_originalColor = bg.color;
		StartCoroutine (scaleAnimation ());
	}

	public void closeClicked ()
	{
		StartCoroutine (turnBackAnimation ());
		StartCoroutine (scaleBackAnimation ());
	}

	/// <summary>
	/// Instant form of the close animations, used before leaving for the garage; fadeOutBG(false)
	/// leaves the mini game music off.
	/// </summary>
	private void scaleBackAndTurnInstantly ()
	{
		transform.localEulerAngles = Vector3.zero;
		transform.localPosition = _originalPosition;
		transform.localScale = Vector3.one;
		transform.SetParent (MiniGameController.instance.currentPieces, true);
		transform.SetAsFirstSibling ();
		bg.color = _originalColor;
		if (data.type == MiniGamePieceType.CAR) {
			iconCar.gameObject.SetActive (true);
		}
		text.gameObject.SetActive (true);
		carTexture.gameObject.SetActive (false);
		button.gameObject.SetActive (false);
		youwinLabel.gameObject.SetActive (false);
		iconClose.gameObject.SetActive (false);
		MiniGameController.fadeOutBG (false);
	}

	public void buttonViewITEMClicked ()
	{
		scaleBackAndTurnInstantly ();
		if (data.type == MiniGamePieceType.CAR) {
			MiniGameController.buttonViewCarClicked ();
		} else {
			MiniGameController.buttonViewTireClicked ();
		}
	}

	private IEnumerator turnBackAnimation ()
	{
		// Turns the card to 90 degrees, edge-on, before swapping its content, so the swap happens
		// while the face cannot be seen.
		Go.to (transform, .5f, new GoTweenConfig ().localRotation (new Vector3 (0, 90, 0), false).setEaseType (GoEaseType.BackIn));
		yield return new WaitForSeconds (.5f);
		Go.to (transform, .5f, new GoTweenConfig ().localRotation (Vector3.zero, false).setEaseType (GoEaseType.BackOut));
		bg.color = _originalColor;
		if (data.type == MiniGamePieceType.CAR) {
			iconCar.gameObject.SetActive (true);
		}
		text.gameObject.SetActive (true);
		carTexture.gameObject.SetActive (false);
		button.gameObject.SetActive (false);
		youwinLabel.gameObject.SetActive (false);
		iconClose.gameObject.SetActive (false);
	}

	private IEnumerator scaleAnimation ()
	{
		// Recorded after the reparent, so it is local to the container and the return tweens aim
		// at it.
		_originalPosition = transform.localPosition;
		// Moves the slot to the centre of the viewport, 30 units from the menu camera, and doubles
		// its size over two seconds.
		Go.to (transform, 2, new GoTweenConfig ().position (MenuController.instance.menuCamera.ViewportToWorldPoint (new Vector3 (.5f, .5f, 30)), false).setEaseType (GoEaseType.CubicOut));
		Go.to (transform, 2, new GoTweenConfig ().scale (new Vector3 (2, 2, 2), false).setEaseType (GoEaseType.CubicOut));
		// Holds on the prize for waitDuration, as set in Start for each prize type and sound.
		yield return new WaitForSeconds (data.waitDuration);
		if (data.type == MiniGamePieceType.CAR) {
			// Car prizes flip: edge-on at 90 degrees, swap the content to the rendered car and
			// buttons, then finish at 180. They stay up until the player presses a button.
			Go.to (transform, 1, new GoTweenConfig ().localRotation (new Vector3 (0, 90, 0), false).setEaseType (GoEaseType.BackIn));
			yield return new WaitForSeconds (1);
			bg.color = new Color (.13f, .13f, .13f);
			iconCar.gameObject.SetActive (false);
			text.gameObject.SetActive (false);
			button.gameObject.SetActive (true);
			youwinLabel.gameObject.SetActive (true);
			iconClose.gameObject.SetActive (true);
			if (data.type == MiniGamePieceType.CAR) {
				carTexture.texture = MultiPlayerRenderCamera.instance.getCarTexture (MiniGameController.unlockedCarModel.model);
				carTexture.gameObject.SetActive (true);
			}
			Go.to (transform, 1, new GoTweenConfig ().localRotation (new Vector3 (0, 180, 0), false).setEaseType (GoEaseType.BackOut));
		} else {
			StartCoroutine (scaleBackAnimation ());
		}
	}
}

[System.Serializable]
public class MiniGamePieceData
{
	public MiniGamePieceType type;
	public int amount;
	public AudioType audioType;
	[HideInInspector]
	public GameObject particleGO;
	/// <summary>
	/// Unlike realCount, the weight chooseWinningPiece uses, count is not read by the code here.
	/// </summary>
	public int count;
	public int realCount;
	[HideInInspector]
	public float waitDuration = 4;	
}
