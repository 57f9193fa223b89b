/*
 * Serializable data: a user's ID and country plus the list of multiplayer room types, each with
 * its level, VIP level, targets, bet, colour and Online count; the race HUD takes its race length
 * from TargetDistance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ServerSettings
{
	public int UserID;
	public string Country;
	public List<MultiPlayerGameType> GameTypes = new List<MultiPlayerGameType>();
}

[Serializable]
public class MultiPlayerGameType
{
	public int RoomID;
	public string Name;
	public LevelType Level;
	public int VipLevel;
	public int TargetPoint;
	public int TargetDistance;
	public int Bet;
	public Color32 Color;
	public int Online;
}
