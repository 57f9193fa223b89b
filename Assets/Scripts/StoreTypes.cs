/// <summary>
/// Store sections: coins, tickets and VIP.
/// </summary>
public enum StoreTypes {
	Coins, Ticket, Vip
}
