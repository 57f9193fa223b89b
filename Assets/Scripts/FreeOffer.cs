/*
 * Builds one free-offer tile from a prefab, showing the app name and coin reward. A click sends
 * the offer to StoreController.
 */
using UnityEngine;
using UnityEngine.UI;

public class FreeOffer {
	public GameObject container;
	public FreeOfferData offerData;

	public static FreeOffer newOffer(FreeOfferData offerData, GameObject prefab) {
		FreeOffer offer = new FreeOffer();
		offer.offerData = offerData;
		// Instantiated with no parent, so the caller must place container in the UI.
		offer.container = (GameObject)GameObject.Instantiate(prefab);
		GetChild.Text(offer.container, "title").text = offerData.appName;
		// "N0" shows whole numbers with group separators, for example "12,500" under an English
		// culture.
		GetChild.Text(offer.container, "coins").text = offerData.coins.ToString("N0");
		offer.container.GetComponent<Button>().onClick.AddListener(() => StoreController.instance.buttonOfferClicked(offer));
		return offer;
	}
}
