/// <summary>
/// Race bonus conditions: finishing in time, not crashing or not using nitro.
/// </summary>
public enum RaceBonusType {
	None, WhenFinishInTime, WhenDoNotCrash, WhenNotUseNitro
}
