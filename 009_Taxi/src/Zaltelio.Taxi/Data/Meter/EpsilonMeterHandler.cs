using Zaltelio.Core.Printing;
using Zaltelio.Taxi.Data.Meter.F1;

namespace Zaltelio.Taxi.Data.Meter
{
    // The Prestrict Epsilon meter: the F1 protocol, and the meter prints the MDT's tickets (the printer
    // type ExternalMeterPrinter), sent a line at a time in frames that begin with 'P'
    public class EpsilonMeterHandler : F1MeterHandler
    {
        private const byte KPrintData = (byte)'P';
        private byte[] iPrintBuffer = new byte[MaxAuxCommsRxMessageLength];

        public EpsilonMeterHandler()
        {
            iPrinter = new ExternalCardPrinter();
        }

        protected override void HandleMeter()
        {
            base.HandleMeter();

            if (iPrinter.CheckActive())
            {
                int count = iPrinter.Data.ExtractWholeLines(iPrintBuffer);
                if (count > 0)
                {
                    byte[] frame = new byte[count + 1];
                    frame[0] = KPrintData;
                    System.Buffer.BlockCopy(iPrintBuffer, 0, frame, 1, count);
                    SendFrame(frame);
                }
            }
        }
    }
}
