/// <summary>
/// Game modes the player can choose, from racing to free roam.
/// </summary>
public enum GameType {
	Racing, Missions, Police, Customizable, Multiplayer, Challenge, FreeRoam
}
