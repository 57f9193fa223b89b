/// <summary>
/// Acceleration control setting, one of MANUEL or AUTO.
/// </summary>
public enum AccelerationMode {
	MANUEL, AUTO
}
