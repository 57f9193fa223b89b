/*
 * Plain player data: display name, avatar URL and player id.
 */
namespace CyraRex
{
	public class PlayerInfo
	{
		public string name;
		public string avatarUrl;
		public string playerId;
	}
}
