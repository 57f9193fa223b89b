/*
 * Dropdown of string options. Opening rebuilds one button per option under list. Choosing an
 * option stores and shows it, hides the list, and raises eventListener with the chosen text.
 * setValue on its own updates the value and label without raising the event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SelectBox : MonoBehaviour
{
    [Serializable]
    public class SelectBoxEvent : UnityEvent<string>
    {
    }

    public List<string> options = new List<string>();
    public Text valueLabel;
    public GameObject list;
    public GameObject optionPrefab;
    public string value;

    public SelectBoxEvent eventListener = new SelectBoxEvent();

    public void setValue(string newValue)
    {
        value = newValue;
        valueLabel.text = newValue;
    }

    public void buttonOpenClicked()
    {
        // Destroy takes effect at the end of the frame, so the old options are still in the list
        // while the new ones are added.
        foreach (Transform child in list.transform)
        {
            Destroy(child.gameObject);
        }

        foreach (string option in options)
        {
            // Each listener captures its own copy of the option text.
            string optionValue = option;
            GameObject optionGO = Utilities.AddChild(list, optionPrefab);
            GetChild.Text(optionGO, "label").text = option;
            optionGO.GetComponent<Button>().onClick.AddListener(delegate
            {
                optionSelected(optionValue);
            });
        }

        list.SetActive(true);
    }

    public void optionSelected(string option)
    {
        setValue(option);
        close();
        eventListener.Invoke(option);
    }

    public void close()
    {
        list.SetActive(false);
    }
}
