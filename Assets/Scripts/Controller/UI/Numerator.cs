/*
 * Stepper that moves a float by step between minValue and maxValue, shows it in valueLabel, and
 * raises eventListener only when the stored value really changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Numerator : MonoBehaviour
{
    [Serializable]
    public class NumeratorEvent : UnityEvent<float>
    {
    }

    public Text valueLabel;
    public float minValue = 0f;
    public float maxValue = 10f;
    public float step = 1f;

    public NumeratorEvent eventListener = new NumeratorEvent();

    [SerializeField]
    private float _value;
    public float value
    {
        get { return _value; }
        set
        {
            // With min 0, max 10 and step 1, increasing from 10 gives 11, clamped to 10. The label
            // is redrawn but no event fires. Increasing from 9.5 gives 10 and fires with 10.
            float newValue = Mathf.Clamp(value, minValue, maxValue);
            valueLabel.text = newValue.ToString();
            if (_value != newValue)
            {
                _value = newValue;
                eventListener.Invoke(newValue);
            }
        }
    }

    public void buttonIncreaseClicked()
    {
        value += step;
    }

    public void buttonDecreaseClicked()
    {
        value -= step;
    }
}
