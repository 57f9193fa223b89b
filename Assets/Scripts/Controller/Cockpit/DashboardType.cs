/// <summary>
/// Values a cockpit dashboard can show: speed, rpm, gear, distance.
/// </summary>
public enum DashboardType {
	Speed, Rpm, Gear, Distance
}
