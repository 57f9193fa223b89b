/*
 * Shows a notification text, keeps it for two seconds (or not at all for the opposite-direction
 * type), then fades the widget to transparent over half a second and hands itself back to
 * InGameController.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationWidget : MonoBehaviour {

  public NotificationType notificationType;

	public Text notificationLabel;
	public Image notificationBG;
	public Image widget;

  private float dissappearTime;
  private bool isDissapearing;
  private float dissappearDuration = 0.5f;
  private float activeDuration = 2f;
  private Color transparentColor = new Color(1f, 1f, 1f, 0f);

	public void Prepare(NotificationType newType, string text)
	{
		notificationType = newType;
    notificationLabel.text = text;
    notificationLabel.enabled = true;
    notificationBG.enabled = true;
    // Opposite-direction notices start fading at once instead of staying for activeDuration.
    if (newType == NotificationType.OPPOSITE_DIRECTION) {
      dissappearTime = Time.time;
    } 
    else {
      dissappearTime = Time.time + activeDuration;
    }
    isDissapearing = false;
    // Re-enabling restarts Update, which the end of a previous fade switched off.
    this.enabled = true;
    widget.color = Color.white;
	}

	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update()
	{
    if (dissappearTime < Time.time) {
      isDissapearing = true;
      // Fade progress runs from 0 to 1: 0.25 s after dissappearTime it is 0.5, so the widget is
      // half transparent.
      widget.color = Color.Lerp(Color.white, transparentColor, (Time.time - dissappearTime) / dissappearDuration);
    }

    if (isDissapearing && Time.time > dissappearTime + dissappearDuration) {
      InGameController.instance.disableNotification(this);
      isDissapearing = false;
      this.enabled = false;
    }
	}
}
