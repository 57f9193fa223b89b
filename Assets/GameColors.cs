/*
 * Shared UI colours as static read-only values. The three-argument constructor leaves alpha at 1,
 * so only racerBgEmpty is see-through. Several entries repeat the same value. The gold (1, 0.8,
 * 0.2) serves coins, active race points, the player and winners. One green serves value increases
 * and finished points, and one red serves decreases and eliminated racers. Editing one of these
 * entries does not change the others.
 */
using UnityEngine;

public static class GameColors {
	public static readonly Color coinColor = new Color(1f, 0.8f, 0.2f);
	public static readonly Color ticketColor = new Color(0.4f, 0.8f, 1f);
	public static readonly Color grayColor = new Color(0.5f, 0.5f, 0.5f);
	public static readonly Color vipBgColor = new Color(0.9f, 0.7f, 0.1f);
	public static readonly Color valueIncreaseColor = new Color(0.3f, 0.73f, 0f);
	public static readonly Color valueDecreaseColor = new Color(0.9f, 0.2f, 0.2f);
	public static readonly Color popupButtonYellow = new Color(0.2f, 0.2f, 0.2f);
	public static readonly Color popupButtonGray = Color.white;
	public static readonly Color racePointActive = new Color(1f, 0.8f, 0.2f);
	public static readonly Color racePointCurrent = Color.white;
	public static readonly Color racePointDone = new Color(0.3f, 0.73f, 0f);
	public static readonly Color racePointLocked = new Color(0.4f, 0.4f, 0.4f);
	public static readonly Color racePointLine = new Color(0.3f, 0.3f, 0.3f);
	public static readonly Color onlinePointActive = new Color(0.2f, 0.6f, 1f);
	public static readonly Color onlinePointLocked = new Color(0.4f, 0.4f, 0.4f);
	public static readonly Color onlinePointLine = new Color(0.2f, 0.6f, 1f);
	public static readonly Color racePlayerColor = new Color(1f, 0.8f, 0.2f);
	public static readonly Color raceEliminatedColor = new Color(0.9f, 0.2f, 0.2f);
	public static readonly Color racerWinnerColors = new Color(1f, 0.8f, 0.2f);
	public static readonly Color racerLoserColors = new Color(0.5f, 0.5f, 0.5f);
	/// <summary>
	/// Black at half opacity (alpha 0.5).
	/// </summary>
	public static readonly Color racerBgEmpty = new Color(0f, 0f, 0f, 0.5f);
}
