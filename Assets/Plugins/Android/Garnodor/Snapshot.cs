/*
 * Plain data holding a snapshot's raw bytes.
 */
namespace CyraRex
{
	public class Snapshot
	{
		public byte[] Data;
	}
}
