/*
 * Serializable catalogue of coin and ticket packs. A lookup finds a pack by sku or id and returns
 * null if there is none. When DataController has a price for that ID, the lookup writes it into
 * the pack's price string, which changes the list entry itself.
 */
using System.Collections.Generic;

[System.Serializable]
public class StoreData {
	public int premiumCaseVipPoint;
	public List<CoinPackData> coinPacks;
	public List<TicketPackData> ticketPacks;

	public CoinPackData getCoinPackWithID(string id)
	{
		CoinPackData data = null;

		if(coinPacks.Exists(i => i.sku == id)){
			data =  coinPacks.Find(i => i.sku == id);

			if(DataController.instance.getPriceOf(data.sku) != null){
				data.price = DataController.instance.getPriceOf(data.sku);
			}
		}

		return data;
	}

	public TicketPackData getTicketPackWithID(string id)
	{
		TicketPackData data = null;

		if(ticketPacks.Exists(i => i.id == id)){
			data =  ticketPacks.Find(i => i.id == id);

			if(DataController.instance.getPriceOf(data.id) != null){
				data.price = DataController.instance.getPriceOf(data.id);
			}
		}

		return data;
	}
}
	
/// <summary>
/// Plain price record whose price is a double, unlike the string price on the pack types.
/// </summary>
public class StoreItem{
	public string name;
	public string sku;
	public double price;
	public string currencyCode;
}

[System.Serializable]
public class CoinPackData{
	public string sku;
	public int coins;
	public int discount;
	public int vipPoint;
	public string price;
	public bool adFree;
}

[System.Serializable]
public class TicketPackData{
	public string id;
	public int ticket;
	public int discount;
	public int vipPoint;
	public string price;
	public bool adFree;
}
