/*
 * Base for buyable garage items, with a serialized price and runtime-only index and object links.
 * type gives the runtime class name, for example CarColor.
 */
using System;
using UnityEngine;

[Serializable]
public class GarageItem {
	public int price;
	[NonSerialized] public int index;
	[NonSerialized] public GameObject selected;
	[NonSerialized] public GameObject relatedGameObject;

	public string type {
		get { return GetType().Name; }
	}
}
