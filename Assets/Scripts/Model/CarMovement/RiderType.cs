/// <summary>
/// Rider kinds; the single member is Rider.
/// </summary>
public enum RiderType {
	Rider
}
