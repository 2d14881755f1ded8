using System;
using Zaltelio.Taxi.Data.Meter.F1;

namespace Zaltelio.Taxi.Data.Meter
{
    // The Nitax 57 meter (serial or Bluetooth): the F1 protocol; the M3 version (Nitax57Heartbeat)
    // wants an XON every two seconds to know the MDT is there
    public class NitaxMeterHandler : F1MeterHandler
    {
        private const byte KXOn = 17;
        private const int KHeartbeatPeriod = 2000;

        private bool iM3;
        private int iLastHeartbeat;

        public NitaxMeterHandler(bool aM3)
        {
            iM3 = aM3;
            iLastHeartbeat = Environment.TickCount;
        }

        protected override void HandleMeter()
        {
            base.HandleMeter();

            if (iM3 && Environment.TickCount - iLastHeartbeat > KHeartbeatPeriod)
            {
                iLastHeartbeat = Environment.TickCount;
                Write(new byte[] { KXOn });
            }
        }
    }
}
