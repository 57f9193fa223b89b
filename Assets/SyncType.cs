/// <summary>
/// What to sync: everything, only settings or only user data.
/// </summary>
public enum SyncType {
	ALL, SETTINGS, USER
}
