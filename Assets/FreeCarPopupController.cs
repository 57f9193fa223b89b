/*
 * Popup that announces a free car. It shows the model's texture from MultiPlayerRenderCamera and a
 * localized description with the hour count filled in, plays the popup sound, and hides again on
 * close. Like the other popup controllers, it is reached through a scene instance that is found
 * lazily.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class FreeCarPopupController : MonoBehaviour
{
    public GameObject container;
    public RawImage carImage;
    public Text descriptionLabel;

    private static FreeCarPopupController _instance;
    public static FreeCarPopupController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<FreeCarPopupController>();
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

    public static void display(string model, int hours)
    {
        instance.carImage.texture = MultiPlayerRenderCamera.instance.getCarTexture(model);
        // Every "%1" in the localized text becomes the hour count, so hours 24 gives "24".
        instance.descriptionLabel.text = ScriptLocalization.freecardescription.Replace("%1", hours.ToString());
        instance.container.SetActive(true);
        MenuSoundController.instance.playFromPool(AudioType.UI_POPUP);
    }

    public void buttonCloseClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        container.SetActive(false);
    }
}
