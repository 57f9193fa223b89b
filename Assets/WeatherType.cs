/// <summary>
/// Time-of-day presets: day, evening, night, standard.
/// </summary>
public enum WeatherType {
	Day, Evening, Night, Standard
}
