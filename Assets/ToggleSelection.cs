/*
 * Toggle handler: shows selection when on, and shows the optional defaultIcon when off.
 */
using UnityEngine;

public class ToggleSelection : MonoBehaviour {
		
		public GameObject selection;
		public GameObject defaultIcon;
		
		public void select(bool isOn){
			selection.SetActive (isOn);
			if(defaultIcon != null){
				defaultIcon.SetActive (!isOn);
			}
		}
	}
