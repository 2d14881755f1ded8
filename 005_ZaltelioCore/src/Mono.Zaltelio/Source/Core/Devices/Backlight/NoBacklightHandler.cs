/*
 * Backlight handler for devices without a controllable backlight: the raw range is 0 to 0, and
 * every brightness request returns false.
 */
namespace Zaltelio.Devices.Backlight
{
    public class NoBacklightHandler : BacklightHandler
    {
        public NoBacklightHandler() : base(0, 0)
        {
        }

        protected override bool SetBrightness(int aValue)
        {
            return false;
        }
    }
}
