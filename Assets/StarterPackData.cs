/*
 * Serializable starter pack terms synced as SyncedData.starterPack: duration, coins, tickets, car
 * model and prices.
 */
using System;

[Serializable]
public class StarterPackData {
	public int duration;
	public int coins;
	public int tickets;
	public string carModel;
	public string price;
	public string oldPrice;
}
