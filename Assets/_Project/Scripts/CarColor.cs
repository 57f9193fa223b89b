/*
 * Garage paint item with main and specular colours and a reflection amount.
 */
using System;
using UnityEngine;

[Serializable]
public class CarColor : GarageItem {
	public Color mainColor;
	public Color specColor;
	public float reflection;
}
