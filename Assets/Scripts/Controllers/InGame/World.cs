/*
 * Animates a rotating globe with marker images. Because the script also runs in edit mode, Update
 * outside play mode keeps each point on a sphere of radius 0.5 around the globe, facing outward
 * with only its yaw kept. In play mode the globe turns at 40 degrees per second and each point's
 * image fades and grows in while its yaw is between 110 and 230, fades out once past 230, and
 * follows the point's screen position. Each WorldPointData holds the flags that stop a second fade
 * from starting while one is running.
 */
using UnityEngine;
using System.Collections;
using System;

[ExecuteInEditMode()]
public class World : MonoBehaviour {

  public WorldPointData[] points;

  /// <summary>
  /// Every point starts hidden and fully transparent whenever the globe is enabled, so the
  /// play-mode checks start from a known state.
  /// </summary>
  void OnEnable() {
    foreach (WorldPointData worldPoint in points) {
      worldPoint.isVisible = false;
      worldPoint.isAnimating = false;
      worldPoint.image.color = new Color(1f, 1f, 1f, 0);
    }
  }

  void OnDrawGizmos() {
    Gizmos.color = Color.yellow;
    foreach (World.WorldPointData worldPoint in points) {
      Gizmos.DrawSphere(worldPoint.tranform.position, 0.1f);
    }
  }

  private void Update()
  {
    if (Application.isPlaying) {
      transform.Rotate(Vector3.up, 40 * Time.deltaTime);
      foreach (World.WorldPointData worldPoint in points) {
        // The isAnimating check keeps a second fade from starting during the 0.3 s a fade runs.
        if (!worldPoint.isVisible &&
            !worldPoint.isAnimating)
        {
          if (worldPoint.tranform.eulerAngles.y > 110 &&
              worldPoint.tranform.eulerAngles.y < 230)
          {
            // WorldPointData is a plain serializable class, so its coroutines have to run on this
            // component.
            StartCoroutine(worldPoint.makeVisible());
          }
        }

        if (worldPoint.isVisible &&
            !worldPoint.isAnimating)
        {
          // A visible point is hidden only when its yaw passes 230; it stays visible after the yaw
          // wraps past 360 back to low values.
          if (worldPoint.tranform.eulerAngles.y > 230)
          {
            StartCoroutine(worldPoint.makeHidden());
          }
        }

        // The image is placed at the point's x and y with a fixed z of 1.
        worldPoint.image.rectTransform.position = new Vector3(worldPoint.tranform.position.x, 
                                                               worldPoint.tranform.position.y, 
                                                               1f);
      }
    }
    else {
      foreach (World.WorldPointData worldPoint in points) {
        // Normalizing and halving keeps each point 0.5 from the centre: a local position of (3, 0,
        // 4) becomes (0.3, 0, 0.4).
        worldPoint.tranform.localPosition = Vector3.Normalize(worldPoint.tranform.localPosition) / 2;
        // Looking at the centre's position mirrored through the point, 2p − c, makes the point
        // face directly away from the globe.
        worldPoint.tranform.LookAt(2 * worldPoint.tranform.position - this.transform.position);
        // Pitch and roll are dropped, so the play-mode visibility check depends only on yaw.
        worldPoint.tranform.eulerAngles = new Vector3(0f, worldPoint.tranform.eulerAngles.y, 0f);
      }
    }
  }

  [Serializable]
  public class WorldPointData {
    public Transform tranform;
    public bool isVisible;
    public UnityEngine.UI.Image image;
    public bool isAnimating;

    /// <summary>
    /// Sets both flags before the first frame so Update does not start the same fade again, then
    /// over 0.3 s raises alpha from 0 to 1 and scale from 0.3 to 0.7; the final values are set
    /// after the loop because the last frame can stop short of 1.
    /// </summary>
    public IEnumerator makeVisible() {
      isVisible = true;
      isAnimating = true;

      float start = Time.time;
      float duration = 0.3f;
      float end = start + duration;
      while (Time.time < end) {
        image.color = new Color(1f, 1f, 1f, Mathf.Lerp(0f, 1f, (Time.time - start) / duration));
        image.rectTransform.localScale = Vector3.Lerp(Vector3.one * 0.3f, Vector3.one * 0.7f, (Time.time - start) / duration);
        yield return new WaitForEndOfFrame();
      }
      image.rectTransform.localScale = Vector3.one * 0.7f;
      image.color = new Color(1f, 1f, 1f, 1f);
      isAnimating = false;
    }

    /// <summary>
    /// The reverse of makeVisible: alpha from 1 to 0 and scale from 0.7 to 0.3 over 0.3 s, with the
    /// end values set after the loop.
    /// </summary>
    public IEnumerator makeHidden() {
      isVisible = false;
      isAnimating = true;

      float start = Time.time;
      float duration = 0.3f;
      float end = start + duration;
      while (Time.time < end) {
        image.color = new Color(1f, 1f, 1f, Mathf.Lerp(1f, 0f, (Time.time - start) / duration));
        image.rectTransform.localScale = Vector3.Lerp(Vector3.one * 0.7f, Vector3.one * 0.3f, (Time.time - start) / duration);
        yield return new WaitForEndOfFrame();
      }
      image.rectTransform.localScale = Vector3.one * 0.3f;
      image.color = new Color(1f, 1f, 1f, 0f);
      isAnimating = false;
    }
  }
}
