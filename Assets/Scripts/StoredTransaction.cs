/*
 * Serializable record of a coin amount, its date and its transaction type.
 */
using System;

[Serializable]
public class StoredTransaction {
	public int coins;
	public DateTime date;
	public CoinTransactionType transactionType;
}
