/// <summary>
/// Side of a collision, stored in one byte; NONE is zero.
/// </summary>
public enum CollisionType : byte {
	NONE, FRONT, BACK, LEFT, RIGHT
}
