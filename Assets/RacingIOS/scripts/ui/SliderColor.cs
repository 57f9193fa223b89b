/*
 * Sets a slider's value and tints its fill image between the min and max colours by value over
 * maxValue; 25 of 100 gives a colour a quarter of the way to MaxValueColor.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderColor : MonoBehaviour {

    public Image FillImage;
    public Color MaxValueColor = Color.green;
    public Color MinValueColor = Color.red;

    Slider slider;

    void Awake()
    {
        slider = gameObject.GetComponent<Slider>();
    }

    public void UpdateSliderBar(float val)
    {
        slider.value = val;
        FillImage.color = Color.Lerp(MinValueColor, MaxValueColor, val / slider.maxValue);
    }
}
