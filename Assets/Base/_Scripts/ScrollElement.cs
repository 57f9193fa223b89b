/*
 * Tags a scroll page with a level type; selecting it does nothing.
 */
using UnityEngine;

public class ScrollElement : MonoBehaviour {

	public LevelType levelType;

	public void SetSelected()
	{
	}
}
