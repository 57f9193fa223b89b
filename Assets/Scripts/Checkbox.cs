/*
 * An on/off switch: each click flips isChecked, whose setter moves the toggle knob, shows or hides
 * the active graphic, sets the ON/OFF label and fires eventListener with the new value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
public class Checkbox : MonoBehaviour, IPointerClickHandler
{

    public RectTransform toggleTransform;
    public RectTransform activeTransform;
    public Text toggleLabel;

    [System.Serializable]
    public class CheckBoxEvent : UnityEvent<bool>
    {
    }

    [SerializeField]
    private bool _isChecked;
    public bool isChecked
    {
        get { return _isChecked; }
        set
        {
            // Only a real change updates the visuals and fires eventListener, so assigning the
            // current value raises no event.
            if (_isChecked != value)
            {
                _isChecked = value;
                updateTogglePosition();
                eventListener.Invoke(value);
            }
        }
    }

    [Header("On Checked (Bool)")]
    public CheckBoxEvent eventListener;

    void OnValidate()
    {
        // Keeps the knob in step with _isChecked when it is edited in the Inspector, without
        // firing eventListener.
        updateTogglePosition();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        isChecked = !isChecked;
    }

    private void updateTogglePosition()
    {
        if (toggleTransform == null) { return; }

        if (isChecked)
        {
            // Checked puts the knob at x 44 and unchecked at x -44, both at y -2.
            toggleTransform.localPosition = new Vector2(44, -2);
        }
        else
        {
            toggleTransform.localPosition = new Vector2(-44, -2);
        }

        if (activeTransform != null)
        {
            activeTransform.gameObject.SetActive(isChecked);
        }
        if (toggleLabel != null)
        {
            toggleLabel.text = isChecked ? "ON" : "OFF";
        }

    }

}
