/*
 * Ad positions, sent to the Android ad plugin as their integer order.
 */
namespace CyraRex
{
	public enum AdPlacement
	{
		BottomCenter,
		ShopBanner
	}
}
