/*
 * Forwards every size change of this RectTransform to parentSelectBox.resizeContents, so
 * parentSelectBox must be assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CountrySelectBoxContents : UIBehaviour
{
    public CountrySelectBox parentSelectBox;

    protected override void OnRectTransformDimensionsChange()
    {
        parentSelectBox.resizeContents();
    }
}
