/*
 * Saves the screen as PNG files. While startOnPlay is set, Update starts one capture per frame.
 * Time.captureFramerate at 60 makes game time advance 1/60 s per frame. captureOneShot stops
 * capturing after the first frame, and R toggles capturing. The counter is kept in PlayerPrefs, so
 * file numbers continue across runs.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using UnityEngine.SceneManagement;

public class CaptureScreen : MonoBehaviour
{
    public string savePath;
    public string fileName;

    public bool startOnPlay = true;

    public bool captureOneShot = true;

    int i = 0;

    void Start()
    {
        if (startOnPlay)
        {
            Time.captureFramerate = 60;

        }
        else
        {
            Time.captureFramerate = 0;
        }
     
        i = PlayerPrefs.GetInt("screenshotID", 0);
    }

    void Update()
    {
        if (startOnPlay)
        {
            StartCoroutine(TakeScreenshot(savePath, fileName + "-" + i));
            i++;
            PlayerPrefs.SetInt("screenshotID", i);
         
            if (captureOneShot)
            {
                startOnPlay = false;
            }
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            startOnPlay = !startOnPlay;

            if (startOnPlay)
            {
                Time.captureFramerate = 60;
            }
            else
            {
                Time.captureFramerate = 0;
            }
        }
    }

    IEnumerator TakeScreenshot(string savePath, string fileName)
    {
        // Waiting for the end of the frame lets ReadPixels copy the finished image.
        yield return new WaitForEndOfFrame();

        int width = Screen.width;
        int height = Screen.height;

        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);

        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();
       
        byte[] screenshot = tex.EncodeToPNG();
        // The texture is destroyed once its PNG bytes exist, because it is created anew for each
        // capture.
        Destroy(tex);
        File.WriteAllBytes(savePath + "/" + fileName + ".png", screenshot);
 

    }
}
