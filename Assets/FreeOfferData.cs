/*
 * Describes one free offer from the synced settings and maps its started and completed state onto
 * storage chosen by offerType. SIGNIN, FBLIKE, TWITTER, RATE and MAIL keep their started flag in
 * static fields shared by every instance. APP offers key both flags by appPackage in
 * DataController, and completion for the fixed types lives in DataController fields. Any other
 * type reads false and ignores writes.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class FreeOfferData {
	public FreeOfferType offerType;
	public int coins;
	public double revenue;
	public string appName;
	public string appPackage;
	public string appLink;
	public string appIcon;

	/// <summary>
	/// Static, so every offer of the same type shares one in-memory started flag, which is not
	/// persisted here.
	/// </summary>
	static bool offerSigninStarted;
	static bool offerFacebookStarted;
	static bool offerTwitterStarted;
	static bool offerRateStarted;
	static bool offerMailStarted;

	/// <summary>
	/// JsonIgnore keeps this runtime state out of the JSON that SyncedData compares and caches, so
	/// starting an offer does not count as a settings change.
	/// </summary>
	[JsonIgnore]
	public bool offerStarted {
		get {
			switch (offerType){
			case FreeOfferType.SIGNIN:
				return offerSigninStarted;
			case FreeOfferType.FBLIKE:
				return offerFacebookStarted;
			case FreeOfferType.TWITTER:
				return offerTwitterStarted;
			case FreeOfferType.RATE:
				return offerRateStarted;
			case FreeOfferType.MAIL:
				return offerMailStarted;
			case FreeOfferType.APP:
				return DataController.instance.isOfferAppStarted(appPackage);
			default:
				return false;
			}
		}
		set{
			switch(offerType){
			case FreeOfferType.SIGNIN:
				offerSigninStarted = value;
				break;
			case FreeOfferType.FBLIKE:
				offerFacebookStarted = value;
				break;
			case FreeOfferType.TWITTER:
				offerTwitterStarted = value;
				break;
			case FreeOfferType.RATE:
				offerRateStarted = value;
				break;
			case FreeOfferType.MAIL:
				offerMailStarted = value;
				break;
			case FreeOfferType.APP:
				DataController.instance.setOfferAppStarted(appPackage,value);
				break;
			}
		}
	}

	[JsonIgnore]
	public bool offerCompleted{
		get{
			switch (offerType) {
			case FreeOfferType.SIGNIN:
				return DataController.instance.offerSigninCompleted;
			case FreeOfferType.FBLIKE:
				return DataController.instance.offerFacebookCompleted;
			case FreeOfferType.TWITTER:
				return DataController.instance.offerTwitterCompleted;
			case FreeOfferType.RATE:
				return DataController.instance.offerRateCompleted;
			case FreeOfferType.MAIL:
				return DataController.instance.offerMailCompleted;
			case FreeOfferType.APP:
				return DataController.instance.isOfferAppCompleted(appPackage);
			default:
				return false;
			}
		}
		// For APP the assigned value is not passed on: any assignment calls setOfferAppCompleted
		// for the package.
		set{
			switch(offerType){
			case FreeOfferType.SIGNIN:
				DataController.instance.offerSigninCompleted = value;
				break;
			case FreeOfferType.FBLIKE:
				DataController.instance.offerFacebookCompleted = value;
				break;
			case FreeOfferType.TWITTER:
				DataController.instance.offerTwitterCompleted = value;
				break;
			case FreeOfferType.RATE:
				DataController.instance.offerRateCompleted = value;
				break;
			case FreeOfferType.MAIL:
				DataController.instance.offerMailCompleted = value;
				break;
			case FreeOfferType.APP:
				DataController.instance.setOfferAppCompleted(appPackage);
				break;
			}
		}
	}
}
