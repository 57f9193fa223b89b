/// <summary>
/// Race rule sets, from normal and timed to elimination and boss.
/// </summary>
public enum RaceMode {
	Normal, Timed, Elimination, NoCrash, NoNitro, NoTraffic, Boss
}
