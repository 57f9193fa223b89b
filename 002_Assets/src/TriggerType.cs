public enum TriggerType {
}
