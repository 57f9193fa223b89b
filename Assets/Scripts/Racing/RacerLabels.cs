/// <summary>
/// Labels for the player and five other racers.
/// </summary>
public enum RacerLabels {
	Player, Racer1, Racer2, Racer3, Racer4, Racer5
}
