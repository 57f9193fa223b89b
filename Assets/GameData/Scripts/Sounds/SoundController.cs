/*
 * Manages the game's audio from one component. Start builds one AudioSource per clip in each
 * configured pool and indexes the pools by type, so playFromPool and sfxVolumeChanged only work
 * after Start. DataController volume events set the stored volumes, and GameController pause and
 * resume fade the global AudioListener volume. Engine and wind volumes are kept in fields:
 * setCarEngineSoundPitch and the fade methods change those fields, and Update multiplies them by
 * sfxVolume every frame. Wind plays only while the music volume is exactly zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundController : MonoBehaviour
{
	//Sound Controller instance
	private static SoundController _instance;

	/// <summary>
	/// The instance is found on first access if Start has not yet assigned it.
	/// </summary>
	public static SoundController instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<SoundController> ();
			}
			return _instance;
		}
	}

	private float sfxVolume;

	private float musicVolume;

	private float carEngineVolume; //Engine volume
	private float carEngineLoadVolume; //Engine load volume

	private float carEnginePitch; //Engine sound pitch
	private float carWindVolume; //Wind sound volume

	public AudioSource audioCarEngine; //Engine
	public AudioSource audioCarEngineLoad; //High RPM 
	public AudioSource audioCarNitroStart;
	public AudioSource audioCarNitroLoop;	
	public AudioSource audioCarNitroEnd;
	public AudioSource audioCarBrake;	
	public AudioSource audioWind;	
	public AudioSource audioMusic;
	public AudioClip[] musicSounds;
	public AudioPool[] pool;
	private IEnumerator audioCarBrakeEnumerator;
	private IEnumerator fadeAllSoundsEnumerator;
	int lastShiftState = 1;
	/// <summary>
	/// Filled in Start, keyed by each pool's type; a later pool with the same type replaces an
	/// earlier one.
	/// </summary>
	private Dictionary<AudioType, AudioPool> audioList;
	private bool lastLoadState;

	void OnEnable ()
	{
		DataController.sfxVolumeChanged += sfxVolumeChanged;
		DataController.musicVolumeChanged += musicVolumeChanged;
		GameController.gamePaused += gamePaused;
		GameController.gameResumed += gameResumed;
		GameController.gameRestarted += gameRestarted;
	}

	void OnDisable ()
	{
		DataController.sfxVolumeChanged -= sfxVolumeChanged;
		DataController.musicVolumeChanged -= musicVolumeChanged;
		GameController.gamePaused -= gamePaused;
		GameController.gameResumed -= gameResumed;
		GameController.gameRestarted -= gameRestarted;
	}

	void Start ()
	{
		_instance = this;

		// Every pooled source is parented under this one new root object.
		GameObject poolRoot = new GameObject ();
		poolRoot.name = "AudioPool";

		audioList = new Dictionary<AudioType, AudioPool> ();
		foreach (AudioPool item in pool) {
			// The length is taken from the clip count and later used by AudioPool.play to wrap its
			// index.
			item.length = item.clips.Length;
			item.sources = new AudioSource[item.length];
			for (int i = 0; i < item.length; i++) {
				AudioClip clip = item.clips [i];
				GameObject newAudioSource = new GameObject ();
				newAudioSource.name = clip.name;
				newAudioSource.transform.SetParent (poolRoot.transform);
				newAudioSource.AddComponent<AudioSource> ();
				newAudioSource.GetComponent<AudioSource> ().clip = clip;
				item.sources [i] = newAudioSource.GetComponent<AudioSource> ();
			}
			audioList [item.type] = item;
		}

		//init volume on start
		sfxVolumeChanged (DataController.instance.sfxVolume);
		musicVolumeChanged (DataController.instance.musicVolume);

	}

	public void playFromPool (AudioType audioType)
	{
		// The type must have a pool in the inspector list, because the dictionary indexer throws
		// for a missing key.
		audioList [audioType].play ();
	}

	void gamePaused ()
	{
		fadeOutAllSounds ();
	}

	void gameResumed ()
	{
		fadeInAllSounds ();
	}

	void gameRestarted ()
	{
		// Restores full listener volume, which pausing may have faded to zero.
		AudioListener.volume = 1f;
	}

	public void sfxVolumeChanged (float newVolume)
	{
		// Engine and wind sources are not set here; Update picks up this value each frame.
		sfxVolume = newVolume;
		foreach (var item in audioList) {
			item.Value.setVolume (newVolume);
		}
	}

	public void musicVolumeChanged (float newVolume)
	{
		musicVolume = newVolume;
		audioMusic.volume = newVolume;
		//force music to play or pause
		if (musicVolume > 0) {
			//play if stopped
			if (!audioMusic.isPlaying) {
				startMusic ();
			}
		} else {
			audioMusic.Stop ();
		}

		// Music and wind are exclusive: wind plays only at a music volume of exactly 0.
		if (musicVolume == 0) {
			audioWind.Play ();
		} else {
			audioWind.Stop ();
		}

	}

	public void fadeInAllSounds ()
	{
		// Stopping the running fade keeps two coroutines from writing AudioListener.volume at
		// once.
		if (fadeAllSoundsEnumerator != null) {
			StopCoroutine (fadeAllSoundsEnumerator);
		}
		// Fades the listener back to sfxVolume rather than 1, so resuming with sfxVolume 0.6 ends
		// at 0.6.
		fadeAllSoundsEnumerator = fadeAllSounds (sfxVolume);
		StartCoroutine (fadeAllSoundsEnumerator);
	}

	public void fadeOutAllSounds ()
	{
		if (fadeAllSoundsEnumerator != null) {
			StopCoroutine (fadeAllSoundsEnumerator);
		}
		fadeAllSoundsEnumerator = fadeAllSounds (0);
		StartCoroutine (fadeAllSoundsEnumerator);
	}

	IEnumerator fadeAllSounds (float volume)
	{
		// The fade moves at 2 units per unscaled second, so it still runs while paused and goes
		// from 1 to 0 in about 0.5 s.
		float vol = AudioListener.volume;
		if (vol < volume) {
			while (vol < volume) {
				yield return new WaitForEndOfFrame ();	
				AudioListener.volume = vol;
				vol += Time.unscaledDeltaTime * 2f;
			}
		} else {
			while (vol > volume) {
				yield return new WaitForEndOfFrame ();	
				AudioListener.volume = vol;
				vol -= Time.unscaledDeltaTime * 2f;
			}
		}
		// The loop writes the value from before each step, so this final line sets the exact
		// target.
		AudioListener.volume = volume;
	}

	//set audio clips for selected car
	public void setCarEngineSound (string id, Transform carTransform)
	{
		// Clips load from Sounds/Car/<id>_off and Sounds/Car/<id>_on; the as cast yields null if
		// no clip is found.
		audioCarEngine.clip = Resources.Load ("Sounds/Car/" + id + "_off") as AudioClip;
		audioCarEngineLoad.clip = Resources.Load ("Sounds/Car/" + id + "_on") as AudioClip;

		audioCarEngine.transform.SetParent (carTransform);
		audioCarEngineLoad.transform.SetParent (carTransform);
		audioCarNitroStart.transform.SetParent (carTransform);
		audioCarNitroLoop.transform.SetParent (carTransform);
		audioCarNitroEnd.transform.SetParent (carTransform);
		// These sources follow the car once parented to it, while the brake and music sources stay
		// where they are.
		audioWind.transform.SetParent (carTransform);
		audioCarEngine.transform.localPosition = Vector3.zero;
		audioCarEngineLoad.transform.localPosition = Vector3.zero;
		audioCarNitroStart.transform.localPosition = Vector3.zero;
		audioCarNitroLoop.transform.localPosition = Vector3.zero;
		audioCarNitroEnd.transform.localPosition = Vector3.zero;
		audioWind.transform.localPosition = new Vector3 (0, 1.33f, 0);
	}

	//set wind sound volume related to car speed
	public void setWindSoundVolume (float vol)
	{
		// The value is only stored here; Update applies it scaled by sfxVolume.
		carWindVolume = vol;
	}

	//start playing music
	public void startMusic ()
	{
		// Picks a random clip and does nothing when there are no clips or the music volume is 0.
		if (musicSounds.Length > 0 && musicVolume > 0) {
			audioMusic.clip = musicSounds [Random.Range (0, musicSounds.Length)];
			audioMusic.Play ();
		}
	}

	//stop music
	public void stopMusic ()
	{
		audioMusic.Pause ();
	}

	public void resumeMusic ()
	{
		audioMusic.Play ();
	}

	//tween music volume 
	public void fadeInMusicVolume ()
	{
		if (!audioMusic.isPlaying) {
			startMusic ();
		}
		// The tween starts from 0 whatever the current volume and reaches musicVolume in 0.4 s.
		StartCoroutine (tweenSound (audioMusic, 0f, musicVolume, 0.4f));
	}

	//tween music volume 
	public void fadeOutMusicVolume ()
	{
		StartCoroutine (tweenSound (audioMusic, audioMusic.volume, 0f, 0.4f));
	}

	//start engine sound
	public void startCarEngineSound ()
	{
		//stop all sounds to start fresh
		carEngineVolume = 0f;
		carEngineLoadVolume = 0f;
		//set default volumes
		audioCarEngine.volume = carEngineVolume;
		audioCarEngineLoad.volume = carEngineLoadVolume;
		//start all sounds
		audioCarEngine.Play ();
		audioCarEngineLoad.Play ();

		//wind is not playing if music is playing
		if (musicVolume == 0) {
			carWindVolume = 0f;
			audioWind.volume = carWindVolume;
			audioWind.Play ();
		} else {
			audioWind.Stop ();
		}

	}

	//fade in car sounds
	public void fadeInCarEngineVolume ()
	{
		// Each call moves the idle volume partway toward the rpm-0.1 target of 0.55 with no load.
		setCarEngineSoundPitch (0.1f, 1, false);

	}

	//fade out car sounds
	public void fadeOutCarEngineVolume ()
	{
		// Update applies these zeros on the next frame; wind is zeroed only if it is playing.
		carEngineVolume = 0f;
		carEngineLoadVolume = 0f;
		if (audioWind.isPlaying) {
			carWindVolume = 0f;
		}
	}

	/*
		rpm - percentage between current engine rpm and max rpm
		shift - current shift gear
		load - low or high load state
	 */
	public void setCarEngineSoundPitch (float rpm, int shift, bool load)
	{
		// Load crossfades between the two engine sources, with each value eased by a factor of
		// deltaTime*10. For example, rpm 0.5 gives a volume target of 0.75 and a pitch target of
		// 0.95, and at 60 fps each call covers about a sixth of the remaining gap.
		float preVol = 0.5f + rpm * 0.5f;

		if (load) {
			carEngineVolume = Mathf.Lerp (carEngineVolume, 0, Time.deltaTime * 10f);
			carEngineLoadVolume = Mathf.Lerp (carEngineLoadVolume, preVol, Time.deltaTime * 10f);
		} else {
			carEngineVolume = Mathf.Lerp (carEngineVolume, preVol, Time.deltaTime * 10f);
			carEngineLoadVolume = Mathf.Lerp (carEngineLoadVolume, 0, Time.deltaTime * 10f);
		}

		float targetPitch = 0.7f + rpm * 0.5f;
		carEnginePitch = Mathf.Lerp (carEnginePitch, targetPitch, Time.deltaTime * 10f);
		// Multiplying by timeScale lowers the engine pitch during slow motion.
		audioCarEngine.pitch = carEnginePitch * Time.timeScale;
		audioCarEngineLoad.pitch = carEnginePitch * Time.timeScale;
	}

	void Update ()
	{
		// The engine sources are halved, so carEngineVolume 0.75 with sfxVolume 0.8 gives 0.3.
		audioCarEngine.volume = carEngineVolume * sfxVolume * 0.5f;
		audioCarEngineLoad.volume = carEngineLoadVolume * sfxVolume * 0.5f;
		audioWind.volume = carWindVolume * sfxVolume;
	}

	//play brake sound
	public void startBrakeSound ()
	{
		//if break sound is playing stop that enumerator
		if (audioCarBrakeEnumerator != null) {
			StopCoroutine (audioCarBrakeEnumerator);
			audioCarBrakeEnumerator = null;
		}
		//set values and start play brake sound
		audioCarBrake.pitch = Random.Range (0.9f, 1.1f);
		audioCarBrake.volume = sfxVolume;
		audioCarBrake.Play ();
	}

	//end brake sound
	public void endBrakeSound ()
	{
		audioCarBrakeEnumerator = endBrakeSoundEnumerator ();
		StartCoroutine (audioCarBrakeEnumerator);
	}

	//end brake enumerator
	public IEnumerator endBrakeSoundEnumerator ()
	{
		// Fades linearly from sfxVolume to 0 over 0.3 s of scaled time, then stops and clears the
		// handle.
		float timeStart = Time.time;
		float duration = 0.3f;
		float timeEnd = timeStart + duration;

		float startVolume = sfxVolume;
		float endVolume = 0;

		while (Time.time < timeEnd) {
			audioCarBrake.volume = Mathf.Lerp (startVolume, endVolume, (Time.time - timeStart) / duration);
			yield return new WaitForEndOfFrame ();
		}
		audioCarBrake.Stop ();
		audioCarBrakeEnumerator = null;
	}

	//start nitro sound
	public void startNitroSound ()
	{
		// Nitro volumes are set once from sfxVolume and are not refreshed by Update.
		audioCarNitroStart.volume = sfxVolume;
		audioCarNitroStart.Play ();

		audioCarNitroLoop.volume = sfxVolume;
		audioCarNitroLoop.Play ();
	}

	//stop nitro sounds
	public void stopNitroSound ()
	{
		audioCarNitroStart.Stop ();
		audioCarNitroLoop.Stop ();
		audioCarNitroEnd.volume = sfxVolume;
		audioCarNitroEnd.Play ();
	}

	//stop all car sounds
	public void stopCarEngineSound ()
	{
		audioCarEngine.Stop ();
		audioCarEngineLoad.Stop ();
		audioWind.Stop ();
	}

	//sound downer for slow motion
	public void slowDownAudio ()
	{
		// Music pitch follows timeScale, so a timeScale of 0.5 halves it until endSlowDownAudio
		// restores 1.
		audioMusic.pitch = Time.timeScale;
	}

	//menu sound upper
	public void endSlowDownAudio ()
	{
		audioMusic.pitch = 1f;
	}

	/// <summary>
	/// A linear tween using scaled Time.time. With a duration of 0 the loop is skipped, and the
	/// final line sets endVolume directly.
	/// </summary>
	public IEnumerator tweenSound (AudioSource audio, float startVolume, float endVolume, float duration)
	{
		float timeStart = Time.time;
		float timeEnd = timeStart + duration;
		while (Time.time < timeEnd) {
			audio.volume = Mathf.Lerp (startVolume, endVolume, (Time.time - timeStart) / duration);
			yield return new WaitForEndOfFrame ();
		}
		audio.volume = endVolume;
	}

}
