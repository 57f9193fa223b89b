/*
 * Selectable entry carrying a value string; clicking it passes this option to
 * parentSelectBox.optionSelected.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CountrySelectBoxOption : MonoBehaviour, IPointerClickHandler
{
    public CountrySelectBox parentSelectBox;

    public string value;

    public void OnPointerClick(PointerEventData data)
    {
        parentSelectBox.optionSelected(this);
    }
}
