/*
 * Holds one CarData's options, upgrade stats, gear count and engine sound, read once in the
 * constructor, so later reassignments on the source do not reach it.
 */
using UnityEngine;

public class CachedCarData {
	public CarColor[] availableColors;
	public CarDecal[] availableDecals;
	public CarTire[] availableTires;
	public bool hasExtraLife;
	public float upgradedMaxSpeed;
	public float upgradedBraking;
	public float upgradedHandling;
	public float upgradedAcceleration;
	public int maxEngineGear;
	public string engineSoundID;
	public CarColor lastSelectedColor;
	public CarDecal lastSelectedDecal;
	public CarTire lastSelectedTire;

	public CachedCarData(CarData orgData){
		// Only the array references are copied, so both objects share the same arrays and their
		// elements.
		availableColors = orgData.availableColors;
		availableDecals = orgData.availableDecals;
		availableTires = orgData.availableTires;
		hasExtraLife = orgData.hasExtraLife;
		upgradedMaxSpeed = orgData.upgradedMaxSpeed;
		upgradedBraking = orgData.upgradedBraking;
		upgradedHandling = orgData.upgradedHandling;
		upgradedAcceleration = orgData.upgradedAcceleration;
		maxEngineGear = orgData.maxEngineGear;
		engineSoundID = orgData.engineSoundID;
		lastSelectedColor = orgData.lastSelectedColor;
		lastSelectedDecal = orgData.lastSelectedDecal;
		lastSelectedTire = orgData.lastSelectedTire;
	}
}
