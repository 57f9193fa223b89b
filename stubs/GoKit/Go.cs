// Stand-in for GoKit's tween engine (Go, GoTween, GoTweenConfig, GoEaseType), run on the engine's clock.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GoEaseType { QuadOut, CubicOut, BackIn, BackOut }

public class GoTweenConfig {
	internal List<Func<Transform, Action<float>>> properties = new List<Func<Transform, Action<float>>>();
	internal GoEaseType easeType;

	private GoTweenConfig vector(Func<Transform, Vector3> get, Action<Transform, Vector3> set, Vector3 endValue, bool isRelative) {
		properties.Add(target => {
			Vector3 start = get(target);
			Vector3 end = isRelative ? start + endValue : endValue;
			return k => set(target, start * (1f - k) + end * k);
		});
		return this;
	}

	public GoTweenConfig anchoredPosition(Vector2 endValue, bool isRelative = false) {
		return vector(t => ((RectTransform)t).anchoredPosition, (t, v) => ((RectTransform)t).anchoredPosition = v, endValue, isRelative);
	}

	public GoTweenConfig position(Vector3 endValue, bool isRelative = false) {
		return vector(t => t.position, (t, v) => t.position = v, endValue, isRelative);
	}

	public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false) {
		return vector(t => t.localPosition, (t, v) => t.localPosition = v, endValue, isRelative);
	}

	public GoTweenConfig scale(Vector3 endValue, bool isRelative = false) {
		return vector(t => t.localScale, (t, v) => t.localScale = v, endValue, isRelative);
	}

	public GoTweenConfig localRotation(Vector3 endValue, bool isRelative = false) {
		return vector(t => t.localEulerAngles, (t, v) => t.localEulerAngles = v, endValue, isRelative);
	}

	public GoTweenConfig setEaseType(GoEaseType easeType) {
		this.easeType = easeType;
		return this;
	}
}

public class GoTween {
	private float duration;
	private float start = Time.time;
	private GoEaseType easeType;
	private List<Action<float>> properties;

	public GoTween(Transform target, float duration, GoTweenConfig config) {
		this.duration = duration;
		easeType = config.easeType;
		properties = config.properties.ConvertAll(property => property(target));
	}

	internal bool update() {
		float elapsed = Time.time - start;
		float k = elapsed >= duration ? 1f : ease(elapsed / duration);
		properties.ForEach(property => property(k));
		return elapsed >= duration;
	}

	private float ease(float t) {
		const float s = 1.70158f;
		switch (easeType) {
		case GoEaseType.QuadOut: return t * (2f - t);
		case GoEaseType.CubicOut: return (t - 1f) * (t - 1f) * (t - 1f) + 1f;
		case GoEaseType.BackIn: return t * t * ((s + 1f) * t - s);
		default: return (t - 1f) * (t - 1f) * ((s + 1f) * (t - 1f) + s) + 1f;
		}
	}
}

public class Go : MonoBehaviour {
	private static Go instance;
	private List<GoTween> tweens = new List<GoTween>();

	public static GoTween to(Transform target, float duration, GoTweenConfig config) {
		if (!instance) {
			GameObject go = new GameObject("GoKit");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<Go>();
		}
		GoTween tween = new GoTween(target, duration, config);
		instance.tweens.Add(tween);
		return tween;
	}

	void Update() {
		tweens.RemoveAll(tween => tween.update());
	}
}
