/*
 * Server-defined purchase promotion whose price properties prefer the store price DataController
 * holds for the SKU and fall back to the price string from the server; its promoted state is
 * stored by id.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class Promotion {
		public string id;
		public string imageURL;
		public int coins;
		public int tickets;
		public int duration;
		public string carModel;
		public bool noAD;
		public string SKU;
		public string oldSKU;
		public string price;
		public string oldPrice;
		public string marketURL;
		[JsonIgnore]
		public string getPrice{
			get{
				if(DataController.instance.getPriceOf(SKU)!=null){
					return DataController.instance.getPriceOf(SKU);
				}
				else{
					return price;
				}
			}
		}
		
		[JsonIgnore]
		public string getOldPrice{
			get{
				if(DataController.instance.getPriceOf(oldSKU)!=null){
					return DataController.instance.getPriceOf(oldSKU);
				}
				else{
					return oldPrice;
				}
			}
		}
		
		/// <summary>
		/// Keyed by id, so two promotions sharing an id share this flag.
		/// </summary>
		[JsonIgnore]
		public bool isPromoted{
			get{
				return DataController.instance.isPromotionPromoted(id);
			}
			set{
				DataController.instance.setPromotionPromoted(id,value);
			}
		}
	}
