/// <summary>
/// Camera views, from back and hood to top and birds-eye.
/// </summary>
public enum CameraMode {
	NONE, BACK, HOOD, FRONT, TOP, BIRDS, NORMAL
}
