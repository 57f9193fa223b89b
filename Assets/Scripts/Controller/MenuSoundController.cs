/*
 * Plays menu music and pooled UI sounds, keeping one instance alive across scene loads. Start
 * builds one child AudioSource per clip and indexes the pools by AudioType. Volumes follow
 * DataController's change events. playFromPool and sfxVolumeChanged use that dictionary, so they
 * rely on Start having run.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuSoundController : MonoBehaviour
{
    public AudioSource menuMusicSource;
    public AudioSource miniGameMusicSource;

    public AudioPool[] pool;
    private Dictionary<AudioType, AudioPool> audioList;

    public static MenuSoundController instance;

    void Awake()
    {
        // Unity objects convert to false once destroyed, so a new instance takes over only if none
        // is alive; a duplicate from a reloaded scene destroys itself.
        if (instance)
            DestroyObject(gameObject);
        else
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
    }

    private void Start()
    {
        DontDestroyOnLoad(gameObject);
        audioList = new Dictionary<AudioType, AudioPool>();
        foreach (var v in pool)
        {
            v.length = v.clips.Length;
            v.sources = new AudioSource[v.length];
            for (int i = 0; i < v.length; i++)
            {
                AudioClip clip = v.clips[i];
                GameObject go = new GameObject();
                go.name = clip.name;
                go.transform.SetParent(transform);
                go.AddComponent<AudioSource>();
                go.GetComponent<AudioSource>().clip = clip;
                v.sources[i] = go.GetComponent<AudioSource>();

            }
            // If two pools share a type, the later one replaces the earlier in the dictionary.
            audioList[v.type] = v;
        }
        musicVolumeChanged(DataController.instance.musicVolume);
        sfxVolumeChanged(DataController.instance.sfxVolume);
    }

    void OnEnable()
    {
        DataController.sfxVolumeChanged += new DataController.sfxVolumeChangedDelegate(sfxVolumeChanged);
        DataController.musicVolumeChanged += new DataController.musicVolumeChangedDelegate(musicVolumeChanged);
    }

    void OnDisable()
    {
        DataController.sfxVolumeChanged -= new DataController.sfxVolumeChangedDelegate(sfxVolumeChanged);
        DataController.musicVolumeChanged -= new DataController.musicVolumeChangedDelegate(musicVolumeChanged);
    }

    public void playFromPool(AudioType audioType)
    {
        // A type with no pool makes the dictionary indexer throw KeyNotFoundException.
        audioList[audioType].play();
    }

    public void sfxVolumeChanged(float newVolume)
    {
        foreach(var v in audioList)
        {
            v.Value.setVolume(newVolume);
        }
    }

    public void musicVolumeChanged(float newVolume)
    {
        menuMusicSource.volume = newVolume;
        miniGameMusicSource.volume = newVolume;
    }

    public static void startMenuMusic()
    {
        instance.menuMusicSource.Play();
    }

    public static void stopMenuMusic()
    {
        instance.menuMusicSource.Stop();
    }

    public static void startMiniGameMusic()
    {
        instance.miniGameMusicSource.volume = DataController.instance.musicVolume;
        instance.miniGameMusicSource.Play();
    }

    public static void stopMiniGameMusic(bool shouldFade)
    {
        if(shouldFade)
        {
            instance.StartCoroutine(instance.fadeOutMiniGameMusic());
        }
        else
        {
            instance.miniGameMusicSource.Stop();
        }
    }

    /// <summary>
    /// Fades linearly to silence over one second, starting from the volume at the time of the call.
    /// From 0.8, the volume is 0.4 after half a second. The source is then stopped.
    /// </summary>
    System.Collections.IEnumerator fadeOutMiniGameMusic()
    {
        float startTime = Time.time;
        float startVolume = instance.miniGameMusicSource.volume;
        while(Time.time < startTime + 1.0f)
        {
            float lerpTime = (Time.time - startTime) / 1.0f;
            instance.miniGameMusicSource.volume = (1-lerpTime) * startVolume;
            yield return new WaitForEndOfFrame();
        }
        instance.miniGameMusicSource.Stop();
    }
}
