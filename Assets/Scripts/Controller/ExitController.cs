/*
 * Exit-confirmation popup that also lists other apps from ApplicationController's synced data.
 * display rebuilds the list each time with one entry per exit app. Each entry has its name, an
 * icon loaded through Utilities' image cache with this controller hosting the download, and a
 * click that opens the app's URL. Stay closes the popup, and Quit calls Application.Quit.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExitController : MonoBehaviour
{
    public GameObject container;
    public GameObject appsContainer;
    public GameObject appPrefab;

    private static ExitController _instance;
    public static ExitController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ExitController>();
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

    public static void display()
    {
        foreach (Transform child in instance.appsContainer.transform)
        {
            // Entries from the previous display are removed at the end of the frame, not at once.
            Destroy(child.gameObject);
        }

        foreach (ExitApp app in ApplicationController.instance.syncedData.exitApps)
        {
            // Copied so each button's listener opens its own app's URL.
            string url = app.url;
            GameObject appGO = Utilities.AddChild(instance.appsContainer, instance.appPrefab);
            GetChild.Text(appGO, "name").text = app.name;
            RawImage icon = GetChild.RawImage(appGO, "icon");
            // On a cache miss, the icon arrives after the popup is already showing. A failed
            // download sets the icon texture to null.
            Utilities.loadImageWithCache(app.icon, instance, delegate (Texture2D texture)
            {
                icon.texture = texture;
            });
            appGO.GetComponent<Button>().onClick.AddListener(delegate
            {
                Application.OpenURL(url);
            });
        }

        instance.container.SetActive(true);
        MenuSoundController.instance.playFromPool(AudioType.UI_POPUP);
    }

    public void hide()
    {
        container.SetActive(false);
    }

    public void buttonStayClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        hide();
    }

    public void buttonQuitClicked()
    {
        Application.Quit();
    }
}
