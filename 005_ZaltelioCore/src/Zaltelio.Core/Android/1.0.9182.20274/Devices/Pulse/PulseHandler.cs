/*
 * Pulse counter base: Start and Stop do nothing, Count returns zero.
 */
namespace Zaltelio.Devices.Pulse
{
    public class PulseHandler
    {
        public virtual void Start()
        {}

        public virtual void Stop()
        {}


		public virtual ulong Count()
        {
            return 0;
        }
    }
}
