/*
 * Plain data holding a quest milestone's reward data string.
 */
namespace CyraRex
{
	public class QuestMilestone
	{
		public string rewardData;
	}
}
