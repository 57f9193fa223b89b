/// <summary>
/// Ways a cockpit indicator is drawn: analog, digital or bar.
/// </summary>
public enum IndicatorType {
	Analog, Digital, Bar
}
