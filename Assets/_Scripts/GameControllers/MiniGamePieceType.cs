/// <summary>
/// Mini-game piece kinds: coin, ticket or car.
/// </summary>
public enum MiniGamePieceType {
	COIN, TICKET, CAR
}
