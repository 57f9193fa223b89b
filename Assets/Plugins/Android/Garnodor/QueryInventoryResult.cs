/*
 * Result of an inventory query: owned purchases and product details, as two lists.
 */
using System.Collections.Generic;

namespace CyraRex
{
	public class QueryInventoryResult
	{
		public List<Purchase> purchases;
		public List<SkuInfo> skus;
	}
}
