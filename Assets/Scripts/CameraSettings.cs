/*
 * Serializable pairing of a name, a camera mode and its base field of view.
 */
using System;

[Serializable]
public class CameraSettings {
	public string name;
	public CameraMode mode;
	public float fov;
}
