/// <summary>
/// Whether a car is the player's or an opponent's.
/// </summary>
public enum CarType {
	PLAYER, OPPONENT
}
