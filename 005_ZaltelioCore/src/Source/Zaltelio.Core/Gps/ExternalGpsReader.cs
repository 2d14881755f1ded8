/*
 * Feeds NMEA text from a Bluetooth receiver into an NmeaDecoder that writes into the shared
 * GpsData. ExpectingBluetoothGps switches the reader on or off and sets the GPS state to match.
 * While it is on, AddBluetoothGpsData accumulates text, decodes each complete newline-ended
 * sentence, and keeps any unfinished tail for the next call.
 */
namespace Zaltelio.Core.Gps
{
    using System.Text;
    using Zaltelio.Core.Gps.NmeaParser;

    /// <summary>
    /// An external GPS receiver (over Bluetooth) that sends NMEA sentences.
    /// </summary>
    public class ExternalGpsReader : GpsReader
    {
        private const string KBluetoothPortName = "Bluetooth";

        public event OnSerialPortChangedDelegate SerialPortChanged;
        public event OnBaudRateChangedDelegate BaudRateChanged;

        private NmeaDecoder iDecoder;
        private bool iExpectingBluetoothGps;
        private StringBuilder iBuffer = new StringBuilder();

        public ExternalGpsReader(GpsData aGpsData)
            : base(aGpsData)
        {
            iDecoder = new NmeaDecoder(aGpsData, true);
        }

        public bool ExpectingBluetoothGps
        {
            get { return iExpectingBluetoothGps; }
            set
            {
                iExpectingBluetoothGps = value;
                // Clearing the buffer drops any half sentence from before the switch, so it is not
                // joined to new data.
                iBuffer.Length = 0;

                if (value)
                {
                    if (SerialPortChanged != null)
                    {
                        // Turning on reports the Bluetooth port name to listeners before the state
                        // becomes NoDataReceived.
                        SerialPortChanged(KBluetoothPortName);
                    }

                    iGpsData.SetState(GpsState.NoDataReceived);
                }
                else
                {
                    iGpsData.SetState(GpsState.NotConnected);
                }
            }
        }

        public override void Start()
        {
            // While Bluetooth data is expected, Start leaves the state alone and does not override
            // what the setter chose.
            if (!iExpectingBluetoothGps)
            {
                iGpsData.SetState(GpsState.NotConnected);
            }
        }

        /// <summary>
        /// Data as received: sentences may be split over several calls.
        /// </summary>
        public void AddBluetoothGpsData(string aData)
        {
            if (!iExpectingBluetoothGps)
            {
                return;
            }

            iBuffer.Append(aData);
            string buffered = iBuffer.ToString();
            // Only text up to the last newline is complete; buffering "…*1A\r\n$GPG" decodes the
            // first part and keeps "$GPG" for the next call.
            int end = buffered.LastIndexOf('\n');

            if (end >= 0)
            {
                iBuffer.Length = 0;
                iBuffer.Append(buffered.Substring(end + 1));

                foreach (string line in buffered.Substring(0, end).Split('\n'))
                {
                    // Trim removes the carriage return of CR LF line endings, and blank lines are
                    // skipped.
                    string sentence = line.Trim();
                    // A rejected sentence marks the data invalid only while the state is below
                    // NoSatFix in enum order, so one bad line does not demote a state at or beyond
                    // NoSatFix.
                    if (sentence.Length > 0 && !iDecoder.Decode(sentence) && iGpsData.GpsState < GpsState.NoSatFix)
                    {
                        iGpsData.SetState(GpsState.InvalidData);
                    }
                }
            }
        }
    }
}
