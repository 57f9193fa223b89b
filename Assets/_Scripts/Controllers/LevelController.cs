/*
 * Sets up a level when its scene loads. It applies the selected weather's fog, ambient light,
 * lightmap, light probes and shader globals, and turns night-only halo and glow objects on or off.
 * It then lays the level's tiles end to end along z by moving and cloning them according to each
 * tile's successor list. Awake does the setup and the layout; Start starts a drifting-fog
 * coroutine for winter daytime and applies the sky-light quality setting, which is applied again
 * whenever DataController reports a quality change. levelLength keeps the z distance covered by
 * the first full pass through the tile sequence.
 */
using System;

using System.Collections;

using UnityEngine;



public class LevelController : MonoBehaviour

{

	public AnimationCurve roadCurve;

	public Material roadMaterial;

	public WeatherData[] weatherDatas;

	[NonSerialized]

	public float levelLength;

	private static LevelController _instance;

	public Shader roadShaderLQ;

	[NonSerialized]

	public WeatherData currentWeatherData;

	/// <summary>
	/// Same lazy lookup as other controllers; Awake replaces the stored value with itself.
	/// </summary>
	public static LevelController instance

	{
        get
        {
            if (_instance == null)
            {
                _instance = (LevelController)(FindObjectOfType(typeof(LevelController)));
            }
            
            return _instance;
        }

    }

	private void Awake()
	{
        _instance = this;
        this.currentWeatherData = getWeatherForType(ApplicationController.currentWeatherType);
		RenderSettings.fog = true;
		RenderSettings.fogColor = this.currentWeatherData.fogColor;
		RenderSettings.fogMode = this.currentWeatherData.fogMode;
		RenderSettings.fogDensity = this.currentWeatherData.fogDensity;
		RenderSettings.ambientLight = this.currentWeatherData.ambientColor;
		LightmapData[] lightmaps = new LightmapData[1];
		lightmaps[0] = new LightmapData();
		lightmaps[0].lightmapFar = this.currentWeatherData.lightmapTexture;
		LightmapSettings.lightProbes = this.currentWeatherData.lightprobes;
		LightmapSettings.lightmapsMode = LightmapsMode.Single;
		LightmapSettings.lightmaps = lightmaps;
		Shader.SetGlobalTexture("_ReflectionTex", this.currentWeatherData.ambientReflection);
		Shader.SetGlobalTexture("_TrafficReflectionTex", this.currentWeatherData.trafficReflection);
		// Night lighting flags are 1 for every weather type except Day.
		Shader.SetGlobalFloat("_Lights", (ApplicationController.currentWeatherType != WeatherType.Day) ? 1 : 0);
		Shader.SetGlobalFloat("_TrafficLights", (ApplicationController.currentWeatherType != WeatherType.Day) ? 1 : 0);
		foreach (Transform child in base.transform.GetComponentsInChildren(typeof(Transform), true))
		{
			if (child.name.Contains("halo") || child.name.Contains("glow"))
			{
				child.gameObject.SetActive(ApplicationController.currentWeatherType != WeatherType.Day);
			}
		}
		// Locomotives are moved to the scene root, so they are no longer children when the level
		// object is marked static below.
		foreach (LocomotiveController locomotive in base.transform.GetComponentsInChildren(typeof(LocomotiveController), true))
		{
			locomotive.transform.SetParent(null);
		}
		this.prepareTiles();
		base.gameObject.isStatic = true;
	}

	private void Start()
	{
		if (ApplicationController.currentLevelType == LevelType.Winter && ApplicationController.currentWeatherType == WeatherType.Day && RenderSettings.fog)
		{
			StartCoroutine(changeFogDensityCoroutine());
		}
		setQuality(DataController.instance.qualityLevel);
	}

	private IEnumerator changeFogDensityCoroutine()
	{
		// Target density is the weather's base density plus up to 0.05, approached at between
		// 0.0001 and 0.005 density units per second.
		float newDensity = currentWeatherData.fogDensity + UnityEngine.Random.Range(0f, 0.05f);
		float changingSpeed = UnityEngine.Random.Range(0.0001f, 0.005f);
		while (Mathf.Abs(RenderSettings.fogDensity - newDensity) > 0.0001f)
		{
			RenderSettings.fogDensity = Mathf.MoveTowards(RenderSettings.fogDensity, newDensity, Time.deltaTime * changingSpeed);
			yield return new WaitForEndOfFrame();
		}
		Invoke("changeFogDensityCoroutine", UnityEngine.Random.Range(3f, 10f));
	}

	/// <summary>
	/// Walks the tile graph starting at index 0 of getTiles; nextTileTypes values are indices into
	/// that array. On a tile's first visit the tile itself is moved to the current position, and
	/// repeat clones follow it. A pass ends on returning to index 0: the first time, levelLength is
	/// recorded and a second pass begins; the second time, the walk stops. Example: tile 0 with
	/// length 10 and repeat 2, then tile 1 with length 5 and repeat 0, puts tiles at 0, 10, 20 and
	/// 30 and gives a levelLength of 35.
	/// </summary>
	private void prepareTiles()
	{
		LevelTile[] tiles = getTiles();
		bool firstPassDone = false;
		int tileIndex = 0;
		float position = 0f;
		// An extra copy of the first tile is placed one tile-length behind z=0, so road exists
		// behind the start.
		GameObject firstTileCopy = UnityEngine.Object.Instantiate(tiles[0].gameObject) as GameObject;
		firstTileCopy.isStatic = true;
		firstTileCopy.name = tiles[0].name;
		firstTileCopy.transform.SetParent(base.transform, true);
		firstTileCopy.transform.position = new Vector3(0f, 0f, -tiles[0].tileLength);
		while (true)
		{
			int extraRepeat = 0;
			LevelTile levelTile = tiles[tileIndex];
			if (levelTile.currentNextTileId == 0)
			{
				levelTile.transform.position = new Vector3(0f, 0f, position);
				position += levelTile.tileLength;
			}
			else if (levelTile.repeat == 0)
			{
				// On a revisit a tile with repeat 0 still gets one clone, so every visit adds
				// road.
				extraRepeat = 1;
			}
			// The second pass caps the first tile's repeat at 10 and writes that cap into the tile
			// itself.
			if (tileIndex == 0 && firstPassDone && levelTile.repeat > 10)
			{
				levelTile.repeat = 10;
			}
			for (int i = 0; i < levelTile.repeat + extraRepeat; i++)
			{
				GameObject tileCopy = UnityEngine.Object.Instantiate(levelTile.gameObject) as GameObject;
				tileCopy.isStatic = true;
				tileCopy.name = levelTile.name;
				tileCopy.transform.SetParent(base.transform, true);
				tileCopy.transform.position = new Vector3(0f, 0f, position);
				position += levelTile.tileLength;
			}
			if (levelTile.currentNextTileId < levelTile.nextTileTypes.Length)
			{
				tileIndex = levelTile.nextTileTypes[levelTile.currentNextTileId];
				levelTile.currentNextTileId++;
			}
			else if (tileIndex != 0)
			{
				tileIndex = levelTile.nextTileTypes[0];
				levelTile.currentNextTileId = 1;
			}
			if (tileIndex != 0)
			{
				continue;
			}
			if (firstPassDone)
			{
				break;
			}
			firstPassDone = true;
			levelLength = position;
		}
	}

	public LevelTile[] getTiles()
	{
		return GetComponentsInChildren<LevelTile>();
	}

	/// <summary>
	/// First match wins; an unlisted type falls back to the first entry.
	/// </summary>
	public WeatherData getWeatherForType(WeatherType type)
	{
		foreach (WeatherData weatherData in weatherDatas)
		{
			if (weatherData.weatherType == type)
			{
				return weatherData;
			}
		}
		return weatherDatas[0];
	}

	/// <summary>
	/// The current weather's sky light is shown only at quality level 2 or higher and only while
	/// isLightsOpen; all others are turned off.
	/// </summary>
	private void setQuality(int level)
	{
		foreach (WeatherData weatherData in weatherDatas)
		{
			weatherData.skyLight.gameObject.SetActive((level > 1) ? (weatherData.weatherType == this.currentWeatherData.weatherType && weatherData.isLightsOpen) : false);
		}
	}

	public void hideSkyLight()
	{
		// Clearing the flag keeps later setQuality calls from turning this light back on.
		this.currentWeatherData.isLightsOpen = false;
		this.currentWeatherData.skyLight.gameObject.SetActive(false);
	}

	private void OnEnable()
	{
		DataController.qualityChanged += setQuality;
	}

	private void OnDisable()
	{
		DataController.qualityChanged -= setQuality;
	}
}
