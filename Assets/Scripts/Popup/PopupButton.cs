/*
 * Serializable bundle of one pooled popup button's object, background image, label and click
 * delegate.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class PopupButton
{
    public GameObject gameObject;
    public Image buttonSprite;
    public Text buttonLabel;
    public ButtonDelegate buttonDelegate;

    public delegate void ButtonDelegate();
}
