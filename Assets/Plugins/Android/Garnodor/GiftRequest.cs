/*
 * Plain data for one received gift: id, payload, type and sender details.
 */
namespace CyraRex
{
	public class GiftRequest
	{
		public string ID;
		public string PayLoad;
		public int Type;
		public string SenderName;
		public string SenderIconURI;
	}
}
