/// <summary>
/// Multiplayer rewards: extra coins, a silver case or a gold case.
/// </summary>
public enum MultiPlayerRewardTypes {
	COIN_PLUS, SILVER_CASE, GOLD_CASE
}
