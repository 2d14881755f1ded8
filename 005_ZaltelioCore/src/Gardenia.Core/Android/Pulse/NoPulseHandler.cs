/*
 * PulseHandler with empty Start and Stop; Count always returns zero.
 */
namespace Zaltelio.Devices.Pulse
{
	public class NoPulseHandler : PulseHandler
	{
		public override void Start()
		{
		}
		
		public override void Stop()
		{
		}
		
		public override ulong Count()
		{
			return 0;
		}
	}
}
