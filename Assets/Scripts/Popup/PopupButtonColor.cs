/// <summary>
/// Popup button styles, yellow or gray.
/// </summary>
public enum PopupButtonColor {
	YELLOW, GRAY
}
