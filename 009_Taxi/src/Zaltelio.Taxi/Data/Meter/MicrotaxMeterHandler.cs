using Zaltelio.Taxi.Data.Meter.F1;

namespace Zaltelio.Taxi.Data.Meter
{
    // The Microtax 06 meter: the F1 protocol at 1200 baud (its BT-PIA port is set to 1200 baud too)
    public class MicrotaxMeterHandler : F1MeterHandler
    {
        public MicrotaxMeterHandler()
        {
            iSerialPortBaudRate = 1200;
        }
    }
}
