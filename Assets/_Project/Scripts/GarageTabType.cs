/// <summary>
/// Garage tabs: colour, tires, decal and upgrades.
/// </summary>
public enum GarageTabType {
	Color, Tires, Decal, Upgrades
}
