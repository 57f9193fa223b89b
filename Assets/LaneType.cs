/// <summary>
/// Road lane layouts: one direction or both directions.
/// </summary>
public enum LaneType {
	Oneway, Twoway
}
