/*
 * Serializable record pairing a country's name and code with its flag sprite.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[Serializable]
public class CountryData
{
    public string name;
    public string code;
    public Sprite flag;
}
