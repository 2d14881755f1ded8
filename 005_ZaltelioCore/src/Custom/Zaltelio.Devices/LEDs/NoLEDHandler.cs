/*
 * LED handler that drives nothing: switching on, switching off and setting any colour each return
 * false, reporting the request as not done.
 */
using System.Drawing;
namespace Zaltelio.Devices.LEDs
{
    public class NoLEDHandler : LEDHandler
    {
        public override bool SwitchOn()
        {
            return false;
        }
        public override bool SwitchOff()
        {
            return false;
        }
        public override bool SetColour(LED aLed, Color aColour)
        {
            return false;
        }
    }
}
