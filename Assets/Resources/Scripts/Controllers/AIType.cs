/// <summary>
/// Kinds of AI-driven cars, including police.
/// </summary>
public enum AIType {
	NORMAL, LONG, SPORT, RACER, POLICE
}
