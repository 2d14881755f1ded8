namespace Zaltelio.Core.Gps
{
    using Zaltelio.Core.Gps.NmeaParser;

    /// <summary>
    /// The device's own GPS: positions from the platform's location service, fix mode, DOP and
    /// satellites from its NMEA sentences.
    /// </summary>
    public class InternalGpsReader : GpsReader
    {
        private AndroidLocationListener iListener;
        private NmeaDecoder iDecoder;

        /// <param name="aComPort">not used: the location service owns the GPS's port</param>
        public InternalGpsReader(GpsData aGpsData, string aComPort, int aBaudRate)
            : base(aGpsData)
        {
            iDecoder = new NmeaDecoder(aGpsData, false);
        }

        public override void Start()
        {
            if (iListener == null)
            {
                // Other modes than GPS only also take the network's locations
                iListener = new AndroidLocationListener(this, iGpsData.LocationMode != LocationMode.GpsOnly);
            }
            else
            {
                iListener.Enable(true);
            }

            iGpsData.SetState(GpsState.Scanning);
        }

        public override void Stop()
        {
            Enable(false);
        }

        public override void Enable(bool aEnable)
        {
            if (iListener != null)
            {
                iListener.Enable(aEnable);
            }
        }

        public void OnLocationReceived(ZaltelioLocation aLocation)
        {
            iGpsData.SetLocation(aLocation.UtcTime, aLocation.Latitude, aLocation.Longitude, aLocation.Speed, aLocation.Bearing);
            iGpsData.SetState(GpsState.Valid);
        }

        /// <summary>
        /// Takes one NMEA sentence; false if it is refused.
        /// </summary>
        public bool OnNmeaReceived(string aSentence)
        {
            return iDecoder.Decode(aSentence);
        }
    }
}
