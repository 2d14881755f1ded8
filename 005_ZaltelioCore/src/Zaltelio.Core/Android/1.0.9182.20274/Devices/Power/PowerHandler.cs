using Zaltelio.Core.Threading;

namespace Zaltelio.Devices.Power
{
    public class PowerHandler
    {
        public event SimpleAction Restarted;

        public virtual void ShutDown()
        {}

        public virtual void Restart()
        {
            if (Restarted != null)
            {
                Restarted();
            }
        }
    }
}
