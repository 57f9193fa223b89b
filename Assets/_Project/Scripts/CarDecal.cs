/*
 * Garage decal item with a folder name and a tint colour.
 */
using System;
using UnityEngine;

[Serializable]
public class CarDecal : GarageItem {
	public string folder;
	public Color color;
}
