/// <summary>
/// Tutorial panels TutorialController can show; EMPTY means none is shown.
/// </summary>
public enum TutorialStep {
	EMPTY, FRONTLIFT, NITRO, HIGHSPEED
}
