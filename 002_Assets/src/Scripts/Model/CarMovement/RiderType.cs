public enum RiderType {
	Rider
}
