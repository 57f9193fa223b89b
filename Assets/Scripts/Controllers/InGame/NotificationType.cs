/// <summary>
/// In-game notice kinds; the single member is opposite-direction driving.
/// </summary>
public enum NotificationType {
	OPPOSITE_DIRECTION
}
