/*
 * SwipeHandler whose Start and Stop overrides both do nothing.
 */
using Zaltelio.Devices;

namespace Zaltelio.Devices.Swipe
{
	public class NoSwipeHandler : SwipeHandler
	{
		public override void Start()
		{
		}
		
		public override void Stop()
		{
		}
	}
}
