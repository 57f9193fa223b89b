/*
 * Serializable bundle of per-weather render settings: fog, ambient colour, lightmap, light probes,
 * reflections, sky light, skybox and a lights-on flag.
 */
using System;
using UnityEngine;

[Serializable]
public class WeatherData {
	public WeatherType weatherType;
	public Color fogColor;
	public FogMode fogMode;
	public float fogDensity;
	public Color ambientColor;
	public Texture2D lightmapTexture;
	public LightProbes lightprobes;
	public Texture ambientReflection;
	public Texture trafficReflection;
	public Transform skyLight;
	public bool isLightsOpen;
	public Texture skyboxTexture;
}
