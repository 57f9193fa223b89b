/*
 * Shows lightning at random intervals. Starting 5 to 10 seconds after Start, it flashes a random
 * bolt and the camera's lightning state for 0.1 s, waits 0.1 s, then flashes again for 0.05 s. A
 * random thunder clip plays only when sfx volume is above zero, and the next strike is scheduled 5
 * to 10 seconds later.
 */
using System.Collections;

using UnityEngine;


public class LightningController : MonoBehaviour

{

	private AudioSource myAudio;

	public GameObject[] lightnings;

	public AudioClip[] lightningSounds;

	private void Start()
	{
		// Component.audio gives the AudioSource on this GameObject.
		this.myAudio = audio;
		Invoke("Show", Random.Range(5f, 10f));
	}

	private void Show()
	{
		StartCoroutine(ShowCoroutine());
	}

	private IEnumerator ShowCoroutine()
	{
		lightnings[Random.Range(0, lightnings.Length)].SetActive(true);
		CameraController.instance.showLightning(true);
		if (DataController.instance.sfxVolume > 0f)
		{
			myAudio.PlayOneShot(lightningSounds[Random.Range(0, lightningSounds.Length)]);
		}
		yield return new WaitForSeconds(0.1f);
		for (int j = 0; j < lightnings.Length; j++)
		{
			lightnings[j].SetActive(false);
		}
		CameraController.instance.showLightning(false);
		yield return new WaitForSeconds(0.1f);
		lightnings[Random.Range(0, lightnings.Length)].SetActive(true);
		CameraController.instance.showLightning(true);
		yield return new WaitForSeconds(0.05f);
		for (int i = 0; i < lightnings.Length; i++)
		{
			lightnings[i].SetActive(false);
		}
		CameraController.instance.showLightning(false);
		Invoke("Show", Random.Range(5f, 10f));
	}

}
