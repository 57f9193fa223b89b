/*
 * Country dropdown fed by ApplicationController.countries. Start adds one option per country with
 * its flag, name and code. Each option gets a back reference to this box, which it uses to call
 * optionSelected. Choosing an option stores its code, updates the flag and name, closes the list,
 * and raises eventListener with the code. setValue on its own does not raise the event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CountrySelectBox : MonoBehaviour
{
    [Serializable]
    public class CountrySelectBoxEvent : UnityEvent<string>
    {
    }

    public Image flagImage;
    public Text nameLabel;
    public RectTransform list;
    public RectTransform contents;
    public GameObject optionPrefab;
    public float maxHeight = 400f;
    public string value;

    public CountrySelectBoxEvent eventListener = new CountrySelectBoxEvent();

    void Start()
    {
        foreach (CountryData country in ApplicationController.instance.countries)
        {
            GameObject optionGO = Utilities.AddChild(contents.gameObject, optionPrefab);
            GetChild.Image(optionGO, "flag").sprite = country.flag;
            GetChild.Text(optionGO, "name").text = country.name;
            CountrySelectBoxOption option = optionGO.GetComponent<CountrySelectBoxOption>();
            option.parentSelectBox = this;
            option.value = country.code;
        }
        resizeContents();
    }

    public void setValue(string code)
    {
        value = code;
        CountryData country = ApplicationController.instance.getCountryFromCode(code);
        flagImage.gameObject.SetActive(country != null);
        // An unknown code is still stored as value, but the flag is hidden and the name is
        // cleared.
        nameLabel.text = country != null ? country.name : string.Empty;
        if (country != null)
        {
            flagImage.sprite = country.flag;
        }
    }

    public void buttonOpenClicked()
    {
        // This toggles, so a second press closes the list.
        list.gameObject.SetActive(!list.gameObject.activeSelf);
    }

    public void close()
    {
        list.gameObject.SetActive(false);
    }

    public void optionSelected(CountrySelectBoxOption option)
    {
        setValue(option.value);
        close();
        eventListener.Invoke(option.value);
    }

    public void resizeContents()
    {
        // The list grows with its contents up to maxHeight. With the default of 400, contents of
        // 250 give 250 and contents of 1200 give 400.
        list.sizeDelta = new Vector2(list.sizeDelta.x, Mathf.Min(contents.rect.height, maxHeight));
    }
}
