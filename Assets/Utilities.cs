/*
 * Shared helpers for time, device info, hashing, child instantiation, and URL image loading with
 * an in-memory cache. The cache is a static dictionary that lasts as long as the app runs.
 * loadImageWithCache answers a cached URL at once and otherwise starts loadImage as a coroutine on
 * the given host, which fills the cache on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class Utilities {
	static Dictionary<string, Texture2D> imageCache = new Dictionary<string, Texture2D>();

	public static int currentTimestamp {
		// Whole seconds since the Unix epoch, in UTC.
		get { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
	}

	public static string uniqueID {
		get { return DataController.deviceUniqueIdentifier; }
	}

	public static ControlMode defaultControlMode {
		get { return SystemInfo.supportsAccelerometer ? ControlMode.GYROSCOPE : ControlMode.BUTTONS; }
	}

	public static string md5(string text) {
		byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text));
		// Lowercase hex of the MD5 of the UTF-8 bytes, always 32 characters.
		return Convert.ToHexString(hash).ToLowerInvariant();
	}

	public static int calculateDeviceQualityLevel() {
		int memory = SystemInfo.systemMemorySize;
		int cores = SystemInfo.processorCount;
		// systemMemorySize is in megabytes. 4096 MB with 6 cores fails this test on cores and
		// returns 2 below.
		if (memory >= 3000 && cores >= 8) {
			return 3;
		}
		if (memory >= 2000 && cores >= 4) {
			return 2;
		}
		return memory >= 1000 ? 1 : 0;
	}

	public static GameObject AddChild(GameObject parent, GameObject prefab) {
		GameObject child = (GameObject)GameObject.Instantiate(prefab);
		// Passing false keeps the prefab's local position, rotation and scale under the new
		// parent.
		child.transform.SetParent(parent.transform, false);
		// Only the new root takes the parent's layer; its children keep the layers from the
		// prefab.
		child.layer = parent.layer;
		return child;
	}

	public static void loadImageWithCache(string url, MonoBehaviour host, Action<Texture2D> callback) {
		Texture2D texture;
		if (imageCache.TryGetValue(url, out texture)) {
			callback(texture);
		} else {
			// The download runs as a coroutine on host, so it stops if host is disabled or
			// destroyed.
			host.StartCoroutine(loadImage(url, callback));
		}
	}

	static IEnumerator loadImage(string url, Action<Texture2D> callback) {
		WWW www = new WWW(url);
		yield return www;
		if (string.IsNullOrEmpty(www.error)) {
			// Only successful loads are cached. A failed URL calls back with null and is fetched
			// again on the next request.
			imageCache[url] = www.texture;
			callback(imageCache[url]);
		} else {
			callback(null);
		}
		www.Dispose();
	}
}
