/*
 * Collects what a GPS reader and its NMEA decoder report into one shared record. Decoders push in
 * state changes, positions, fix mode, DOP and satellites, and state, DOP and satellites are also
 * forwarded to the optional diagnostics sink. Position fields are written and read under iLock, so
 * GetPosition copies a consistent set into an AutoPlotPosition. GetPosition takes the fix type
 * from the current state and the last fix mode. DataExpired measures time since the last location
 * against a five-second limit.
 */
namespace Zaltelio.Core.Gps
{
    using System;
    using System.Collections.Generic;
    using Zaltelio.Core.Threading;

    /// <summary>
    /// The latest data from one GPS: state, position, motion, time, fix mode, DOP and satellites.
    /// </summary>
    public class GpsData
    {
        /// <summary>
        /// The number of milliseconds without a new location after which DataExpired reports true.
        /// </summary>
        private const int KDataExpiryMs = 5000;

        public event SimpleAction StateChanged;
        public event Action<DateTime> TimeReceived;

        private IGpsDiagnostics iDiagnostics;
        private LocationMode iLocationMode;
        private GpsReader.GpsState iGpsState = GpsReader.GpsState.NoDataReceived;
        private object iLock = new object();

        private DateTime iUtcTime;
        private bool iTimeValid;
        private int iLatitude;
        private int iLongitude;
        private double iHeadingDegrees;
        private double iSpeedInMetresPerSecond;
        /// <summary>
        /// Starts at 3, so before any fix-mode report a good 3D state maps to Fix3D in GetPosition.
        /// </summary>
        private int iFixMode = 3;
        private double iDop;
        private int iLastDataTime;

        public GpsData(IGpsDiagnostics aDiagnostics, LocationMode aLocationMode)
        {
            iDiagnostics = aDiagnostics;
            iLocationMode = aLocationMode;
        }

        public LocationMode LocationMode
        {
            get { return iLocationMode; }
        }

        public GpsReader.GpsState GpsState
        {
            get { return iGpsState; }
        }

        /// <summary>
        /// True when the GPS had a fix and no position has come for a while.
        /// </summary>
        public bool DataExpired
        {
            get
            {
                lock (iLock)
                {
                    // Relies on GpsState enum order, so only states after Emulating can expire.
                    // With the last location at tick 10,000 and the time now at 16,000, the gap of
                    // 6,000 exceeds 5,000, so the data has expired.
                    return iGpsState > GpsReader.GpsState.Emulating && Environment.TickCount - iLastDataTime > KDataExpiryMs;
                }
            }
        }

        public void SetState(GpsReader.GpsState aState)
        {
            // Repeated calls with the same state do nothing, so listeners and diagnostics hear of
            // each change only once.
            if (iGpsState != aState)
            {
                iGpsState = aState;

                if (iDiagnostics != null)
                {
                    iDiagnostics.Update(aState);
                }

                if (StateChanged != null)
                {
                    StateChanged();
                }
            }
        }

        /// <summary>
        /// A new position (degrees, m/s, degrees from north).
        /// </summary>
        public void SetLocation(DateTime aUtcTime, double aLatitude, double aLongitude, double aSpeedInMetresPerSecond, double aHeadingDegrees)
        {
            lock (iLock)
            {
                iUtcTime = aUtcTime;
                // An unset DateTime (year 1) fails this year check, so it is never reported as a
                // valid time.
                iTimeValid = aUtcTime.Year > 2000;
                iLatitude = GlobalPositioning.DegreesToMilliArcSeconds(aLatitude);
                iLongitude = GlobalPositioning.DegreesToMilliArcSeconds(aLongitude);
                iSpeedInMetresPerSecond = aSpeedInMetresPerSecond;
                iHeadingDegrees = aHeadingDegrees;
                // Stamped on every location, whether or not the time is valid; DataExpired
                // measures from this value.
                iLastDataTime = Environment.TickCount;
            }

            // Raised outside the lock, so a slow handler does not hold up threads waiting on
            // iLock.
            if (iTimeValid && TimeReceived != null)
            {
                TimeReceived(aUtcTime);
            }
        }

        /// <summary>
        /// Fix mode from $GPGSA: 1 none, 2 = 2D, 3 = 3D.
        /// </summary>
        public void SetFixMode(int aFixMode)
        {
            iFixMode = aFixMode;
        }

        public void SetDop(double aDop)
        {
            iDop = aDop;

            if (iDiagnostics != null)
            {
                iDiagnostics.Update(aDop);
            }
        }

        public void SetActiveSatellites(List<SatelliteInfo> aSatellites)
        {
            if (iDiagnostics != null)
            {
                iDiagnostics.Update(aSatellites);
            }
        }

        public AutoPlotPosition GetPosition(short aSuggestedZone)
        {
            AutoPlotPosition.FixType fix;

            switch (iGpsState)
            {
                case GpsReader.GpsState.SatFix2DGood:
                    fix = AutoPlotPosition.FixType.Fix2D;
                    break;

                case GpsReader.GpsState.SatFix3DGood:
                case GpsReader.GpsState.Full3D:
                    // A 3D-good state still gives Fix2D when the last fix mode was 2; Full3D with
                    // mode 2 gives Fix2D.
                    fix = iFixMode == 2 ? AutoPlotPosition.FixType.Fix2D : AutoPlotPosition.FixType.Fix3D;
                    break;

                case GpsReader.GpsState.EstimatedPos:
                    fix = AutoPlotPosition.FixType.Estimated;
                    break;

                default:
                    // Every other state, such as Emulating, NoDataReceived or InvalidData, counts
                    // as no fix.
                    fix = AutoPlotPosition.FixType.NoFix;
                    break;
            }

            // Copied under the lock, so a concurrent SetLocation cannot mix old and new values in
            // one position.
            lock (iLock)
            {
                return new AutoPlotPosition(fix, iUtcTime, iTimeValid, iLatitude, iLongitude, iHeadingDegrees, iSpeedInMetresPerSecond, iDop, aSuggestedZone);
            }
        }
    }
}
