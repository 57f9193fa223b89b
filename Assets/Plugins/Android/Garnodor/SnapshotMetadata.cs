/*
 * Plain data holding a snapshot's name.
 */
namespace CyraRex
{
	public class SnapshotMetadata
	{
		public string Name;
	}
}
