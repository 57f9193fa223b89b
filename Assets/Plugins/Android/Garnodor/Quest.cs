/*
 * Plain data holding one quest's id.
 */
namespace CyraRex
{
	public class Quest
	{
		public string questId;
	}
}
