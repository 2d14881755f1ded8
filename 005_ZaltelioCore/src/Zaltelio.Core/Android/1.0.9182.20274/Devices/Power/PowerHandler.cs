using Zaltelio.Core.Threading;

namespace Zaltelio.Devices.Power
{
    /// <summary>
    /// The base does no power work. Restart only raises Restarted, and ShutDownButtonPressed is
    /// never raised here, so overrides of Restart must call the base to keep that event firing.
    /// </summary>
    public class PowerHandler
    {
        public event SimpleAction Restarted;
        public event SimpleAction ShutDownButtonPressed;

        public virtual void Start()
        {}

        public virtual void ShutDown()
        {}

        public virtual void Restart()
        {
            if (Restarted != null)
            {
                Restarted();
            }
        }

        /// <summary>
        /// Turns the device's power back on after the power key asked to turn it off
        /// </summary>
        public virtual void TurnOn()
        {}

        /// <summary>
        /// Returns whether the operating system acts on the power key itself
        /// </summary>
        public virtual bool OpSysActionsPowerKeyPress()
        {
            return false;
        }

        /// <summary>
        /// Cancels a pending power request
        /// </summary>
        public virtual void CancelRequest()
        {}
    }
}
