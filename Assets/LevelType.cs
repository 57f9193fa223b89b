/// <summary>
/// Named level environments, from Village to Suburb.
/// </summary>
public enum LevelType {
	Village, Desert, Winter, City, Winter2, City2, Suburb
}
