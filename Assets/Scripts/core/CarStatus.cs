/// <summary>
/// Car states, from normal through a small hit and blinking to crashed.
/// </summary>
public enum CarStatus {
	NORMAL, SMALL_HIT, BLINKING, CRASHED
}
