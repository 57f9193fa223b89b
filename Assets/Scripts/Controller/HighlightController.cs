/*
 * Popup that spotlights one UI image with a title and description. show copies the target's sprite
 * and screen position onto highlight, as a square of size. Closing hides the popup and then calls
 * MenuController.executeNextStartupAction, so this popup can serve as one step in a chain of
 * startup actions run in turn.
 */
using UnityEngine;
using UnityEngine.UI;

public class HighlightController : MonoBehaviour
{
    public GameObject container;
    public Image highlight;
    public Text titleLabel;
    public Text descriptionLabel;

    private static HighlightController _instance;
    public static HighlightController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<HighlightController>();
            }
            return _instance;
        }
    }

    public static bool isOpen
    {
        get
        {
            return instance.container.activeSelf;
        }
    }

    void Awake()
    {
        _instance = this;
    }

    public static void show(Image target, float size, string title, string description)
    {
        instance.highlight.sprite = target.sprite;
        instance.highlight.rectTransform.position = target.rectTransform.position;
        instance.highlight.rectTransform.sizeDelta = new Vector2(size, size);
        instance.titleLabel.text = title;
        instance.descriptionLabel.text = description;
        instance.container.SetActive(true);
        MenuSoundController.instance.playFromPool(AudioType.UI_POPUP);
    }

    public void hide()
    {
        container.SetActive(false);
        // This runs on every hide, including direct calls that skip the click sound.
        MenuController.executeNextStartupAction();
    }

    public void buttonCloseClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        hide();
    }
}
