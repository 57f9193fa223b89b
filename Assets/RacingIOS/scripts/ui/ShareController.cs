/*
 * Runs a screenshot-sharing view: opening it hides the garage and shared menus, and sharing
 * captures the rendered screen, saves it as a PNG and hands it to an Android share intent. A flag
 * blocks a second capture while one is in progress. A finally block then puts the badges, hidden
 * objects and text field back the way they were.
 */
using System;
using System.Collections;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ShareController : MonoBehaviour
{

    public GameObject containerGO;
    public GameObject[] hideObjects;
    public GameObject androidBadge;
    public GameObject iosBadge;
    public InputField text;
    public bool isProcessingScreenshot = false;

    private static ShareController _instance;
	public static bool isOpen = false;

	/// <summary>
	/// Falls back to a scene search when Awake has not yet stored the instance.
	/// </summary>
	public static ShareController instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = GameObject.FindObjectOfType<ShareController>(); 
			}
			return _instance;
		}
	}

	void Awake()
	{
		_instance = this;
	}

	public void buttonPictureClicked()
	{
        // Opening the view and closing it further down toggle the same three objects in opposite
        // directions and keep isOpen in step.
        containerGO.SetActive(true);
        GarageController.instance.containerGO.SetActive(false);
        SharedMenusController.instance.hide();
		isOpen = true;
	}

	public void buttonPictureShareClicked()
	{
		// Ignores presses while a capture coroutine is still running.
		if (!isProcessingScreenshot)
			StartCoroutine(shareScreenshot());
	}

	public void buttonPictureCloseClicked()
	{
        containerGO.SetActive(false);
        GarageController.instance.containerGO.SetActive(true);
        SharedMenusController.instance.display();
		isOpen = false;
	}

	public IEnumerator shareScreenshot()
	{
        // The input field is left out of the picture when it still shows the localized placeholder
        // text or is empty.
        if (ScriptLocalization.addtext.Equals(text.text) || text.text.Equals(String.Empty))
            text.enabled = false;

        isProcessingScreenshot = true;
        try
        {
            // The badges are shown and the listed objects hidden only for the capture, and the
            // finally block restores them.
            androidBadge.SetActive(true);
            iosBadge.SetActive(true);
            foreach (GameObject go in hideObjects)
                go.SetActive(false);
            // Waits until the frame with the changed UI has finished rendering, so that ReadPixels
            // copies that frame.
            yield return new WaitForEndOfFrame();
			Texture2D screenTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, true);
			screenTexture.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
			screenTexture.Apply();
		
			byte[] dataToSave = screenTexture.EncodeToPNG();
			// The texture is destroyed right after PNG encoding, because only the bytes are needed
			// from then on.
			Destroy(screenTexture);
			// The timestamp has one-second resolution, so two captures in the same second write to
			// the same file.
			string destination = System.IO.Path.Combine(Application.persistentDataPath, System.DateTime.Now.ToString("yyyy-MM-dd-HHmmss") + ".png");
			System.IO.File.WriteAllBytes(destination, dataToSave);

            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + destination);

            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), "http://game.example");
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), "http://game.example");
            intentObject.Call<AndroidJavaObject>("setType", "image/png");

            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            currentActivity.Call("startActivity", intentObject);
        }
        finally
        {
            // Runs whether the capture and share finished or threw, clearing the busy flag and
            // re-enabling the text field.
            androidBadge.SetActive(false);
            iosBadge.SetActive(false);
            isProcessingScreenshot = false;
            foreach (GameObject go in hideObjects)
                go.SetActive(true);
            text.enabled = true; 
        }
	}

}
