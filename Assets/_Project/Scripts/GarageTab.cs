/*
 * Serializable set of scene objects for one garage tab, tagged with its tab type.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class GarageTab {
	public GarageTabType type;
	public GameObject container;
	public GameObject button;
	public GameObject highlight;
	public Image icon;
}
