/*
 * Shows one modal message popup with a title, a message and a variable set of buttons drawn from a
 * fixed pool. Buttons move between usableButtons (idle, hidden) and activeButtons (shown); hide
 * returns every active button to the idle list and strips its click listeners, so a reused button
 * never carries old handlers. Callers call display first and then addButton for each choice:
 * display hides at once, but the container only becomes visible at the end of the frame, so
 * buttons added after display survive and appear with the popup.
 */
using CyraRex;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PopupController : MonoBehaviour
{
    public Text titleLabel;
    public Sprite yellowSprite,
                   graySprite;
    public Text messageLabel;
    public List<PopupButton> usableButtons;
    public List<PopupButton> activeButtons;
    public Transform container;

    private static PopupController _instance;
    public static PopupController instance
    {
        get
        {
            // Found lazily on first use; Awake assigns the waking instance directly.
            if (_instance == null)
            {
                _instance = FindObjectOfType<PopupController>();
            }

            return _instance;
        }
    }

    public static bool isOpen
    {
        get
        {
            // Reads false between a display call and the end of that frame, because display hides
            // first and only the coroutine shows the container.
            return instance.container.gameObject.activeSelf;
        }
    }

    void Awake()
    {
        _instance = this;
    }

    public static void hide()
    {
        instance.container.gameObject.SetActive(false);

        foreach (PopupButton button in instance.activeButtons)
        {
            button.buttonSprite.GetComponent<Button>().onClick.RemoveAllListeners();
            button.gameObject.SetActive(false);

            instance.usableButtons.Add(button);
        }

        instance.activeButtons.Clear();
    }

    public void buttonCloseClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        hide();
    }

    public static void addButton(string text, UnityAction buttonDelegate = null, PopupButtonColor color = PopupButtonColor.YELLOW)
    {
        // Takes the first idle button; at least one must remain in usableButtons, since nothing
        // handles an empty pool.
        PopupButton button = instance.usableButtons[0];
        instance.usableButtons.Remove(button);
        instance.activeButtons.Add(button);

        button.buttonLabel.text = text;
        button.gameObject.SetActive(true);

        // Moving it to the end of its parent keeps sibling order equal to the order of addButton
        // calls.
        button.gameObject.transform.SetAsLastSibling();

        button.buttonSprite.GetComponent<Button>().onClick.AddListener(
            () =>
            {
                MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

                // Hiding before the callback lets the callback open a new popup without this hide
                // tearing it down.
                hide();

                if (buttonDelegate != null)
                    buttonDelegate();
            }
        );

        if (color == PopupButtonColor.YELLOW)
        {
            button.buttonSprite.sprite = instance.yellowSprite;
            button.buttonLabel.color = GameColors.popupButtonYellow;
        }
        else
        {
            button.buttonSprite.sprite = instance.graySprite;
            button.buttonLabel.color = GameColors.popupButtonGray;
        }
    }

    public IEnumerator displayDelayed(string title, string message)
    {
        yield return new WaitForEndOfFrame();

        instance.container.gameObject.SetActive(true);

        instance.titleLabel.text = title;
        instance.messageLabel.text = message;

        MenuSoundController.instance.playFromPool(AudioType.UI_POPUP);
    }

    public static void display(string title, string message)
    {
        hide();

        PopupController.instance.StartCoroutine(instance.displayDelayed(title, message));
    }
}
