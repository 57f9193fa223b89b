/// <summary>
/// Enum with no named members; only its zero default exists without a cast.
/// </summary>
public enum TriggerType {
}
