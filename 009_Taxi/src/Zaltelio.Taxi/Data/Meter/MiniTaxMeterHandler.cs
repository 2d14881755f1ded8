using Zaltelio.Taxi.Data.Meter.F1;

namespace Zaltelio.Taxi.Data.Meter
{
    // The MiniTax meter (serial or Bluetooth): the F1 protocol. The Taxit version gives only the hired
    // and free events, as a taxit (meter on) line does; the String version gives the fare with them too.
    public class MiniTaxMeterHandler : F1MeterHandler
    {
        private bool iString;

        public MiniTaxMeterHandler(bool aString)
        {
            iString = aString;
        }

        protected override void ProcessMessage(byte[] aData, int aLength)
        {
            base.ProcessMessage(aData, iString ? aLength : 1);
        }
    }
}
