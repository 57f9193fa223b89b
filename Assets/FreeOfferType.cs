/// <summary>
/// Kinds of free reward offers, such as sign-in, rating or sharing.
/// </summary>
public enum FreeOfferType {
	SIGNIN, FBLIKE, TWITTER, RATE, MAIL, APP
}
