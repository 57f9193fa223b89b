// Stand-in for Unity's AudioSource, AudioClip and AudioListener (engine not available here).
namespace UnityEngine {
	public class AudioClip : Object { }

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
		public void PlayOneShot(AudioClip clip) { }
	}

	public static class AudioListener {
		public static float volume = 1f;
	}
}
