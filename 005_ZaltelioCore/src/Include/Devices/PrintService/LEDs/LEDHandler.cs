using System.Drawing;
using Zaltelio.Core;
using Zaltelio.Debug;

namespace Zaltelio.Devices.LEDs
{
    public abstract class LEDHandler
    {
        /// <param name="aLED">The position of the LED (e.g. LED1)</param>
        /// <param name="aColour">The colour of the LED</param>
        /// <returns>True if the LED colour was set</returns>
        public abstract bool SetColour(LED aLED, Color aColour);
        public abstract bool SwitchOn();
        public abstract bool SwitchOff();
        /// <summary>
        /// No brightness control by default; SetBrightness does nothing unless a subclass overrides
        /// both members.
        /// </summary>
        public virtual bool SupportsBrightness()
        {
            return false;
        }
        public virtual void SetBrightness(int aPercentage)
        {
        }
    }
}
