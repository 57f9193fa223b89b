/// <summary>
/// Game session states: starting, in game, paused, game over.
/// </summary>
public enum GameStatus {
	STARTING, INGAME, PAUSED, GAMEOVER
}
