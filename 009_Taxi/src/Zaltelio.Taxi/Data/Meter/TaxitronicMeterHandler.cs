/*
 * Reads printable text lines from a meter's serial output, finds a total line and forwards the
 * amount as a fare message. HandleMeter builds each line from bytes of value 32 and up and treats
 * any lower byte as the end of the line. ProcessLine pulls the amount out with a regex and scales
 * it to the locale's minor units, and SendFare wraps the result in a fare message sent with retry.
 */
using System.Text.RegularExpressions;
using Zaltelio.Core.Text;
using Zaltelio.Locales;
using static Zaltelio.Parameters.Globals;

namespace Zaltelio.Taxi.Data.Meter
{
    internal class TaxitronicMeterHandler : DefaultMeterHandler
    {
        private byte[] iBuffer = new byte[128];
        private string iReceivedLine = string.Empty;
        /// <summary>
        /// Group 1 is the whole part and group 2 the fractional part; either '.' or ',' is accepted
        /// as the separator.
        /// </summary>
        private Regex iTotalRegex = new Regex("TOTAL.*:\\s*(\\d+)[.,](\\d+)\\s*EUR");

        public TaxitronicMeterHandler()
        {
        }

        protected override bool Init()
        {
            // The port is opened first, and the base Init runs only if that succeeds.
            return InitPort() && base.Init();
        }

        protected override void HandleMeter()
        {
            base.HandleMeter();
            int count = MeterPortRead(iBuffer);
            if (count > 0)
            {
                for (int index = 0; index < count; index++)
                {
                    byte value = iBuffer[index];
                    // Bytes at or above 32 extend the line, and characters past 128 are dropped. A
                    // lower byte ends the line, and a run of such bytes does not produce empty
                    // lines.
                    if (32 <= value)
                    {
                        if (iReceivedLine.Length < 128)
                        {
                            iReceivedLine += (char)value;
                        }
                    }
                    else if (iReceivedLine.Length > 0)
                    {
                        ProcessLine(iReceivedLine);
                        iReceivedLine = string.Empty;
                    }
                }
            }
        }

        private void ProcessLine(string aLine)
        {
            Match match = iTotalRegex.Match(aLine);
            if (match.Success && match.Groups.Count == 3)
            {
                string whole = match.Groups[1].Value;
                string fraction = match.Groups[2].Value;
                // The fraction is cut or zero-padded to the locale's decimal places: with 2
                // places, "12,5" becomes "1250" and "12.345" becomes "1234".
                int decimalPlaces = Locale.Current.MoneyDecimalPlaceCount;
                if (fraction.Length >= decimalPlaces)
                {
                    SendFare(whole + fraction.Substring(0, decimalPlaces));
                    return;
                }
                SendFare(whole + fraction + new string('0', decimalPlaces - fraction.Length));
            }
        }

        private void SendFare(string aTotal)
        {
            int total = StringParser.ToInt32(aTotal);
            // The tariff is five ASCII '0' bytes followed by a 0 byte, and the other numeric
            // arguments are 0.
            byte[] tariff = new byte[] { 48, 48, 48, 48, 48, 0 };
            byte[] message = ExternalMeterCommand.BuildFareMessage(total, 0, 0, 0, tariff, null);
            TaxiDataSource.Current.TransmitMeterMessageWithRetry(MobileToBaseMessage.MeterFare, message);
        }
    }
}
