/*
 * Screen rotations in quarter turns, from 0 to 270 degrees.
 */
namespace CyraRex
{
	public enum Orientation
	{
		Rotation0,
		Rotation90,
		Rotation180,
		Rotation270
	}
}
