/*
 * Plays one sound type's clips in turn, each from its own source, so overlapping plays do not cut
 * each other off.
 */
using UnityEngine;

[System.Serializable]
public class AudioPool
{
	public string name;
	public AudioType type;
	[System.NonSerialized] public AudioSource[] sources;
	public AudioClip[] clips;
	[System.NonSerialized] public int index;
	[System.NonSerialized] public int length;
	public float minInterval;
	private float lastPlay;

	public void play ()
	{
		// Plays are dropped until more than minInterval seconds have passed since the last
		// accepted play.
		if (Time.time - lastPlay > minInterval) {
			lastPlay = Time.time;
			sources [index].Play ();
			index = (index + 1) % length;
		}
	}

	public void setVolume (float newVolume)
	{
		for (int i = 0; i < length; i ++) {
			sources [i].volume = newVolume;
		}
	}

}
