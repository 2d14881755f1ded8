/*
 * Provides the base for GPS readers: each reader is built around one GpsData that its subclasses
 * fill. Start, Stop, WaitUntilStopped and Enable do nothing here unless a subclass overrides them.
 * Separately, each fused location that arrives through IFusedLocationReceiver is stored under a
 * lock together with the tick count at which it arrived. GetBackupLocation hands that location
 * back only while it is younger than 30 seconds. The lock keeps the location and its time stamp
 * read and written as a pair.
 */
namespace Zaltelio.Core.Gps
{
    using System;

    /// <summary>
    /// Base of the GPS readers: each feeds one GpsData. Keeps the last fused location as a backup.
    /// </summary>
    public abstract class GpsReader : IFusedLocationReceiver
    {
        /// <summary>
        /// Ordered worst to best: callers compare states with &gt; and &lt;.
        /// </summary>
        public enum GpsState
        {
            NotConnected,
            NotPaired,
            InvalidComPort,
            NoDataReceived,
            NoSentancesReceived,
            InvalidData,
            InvalidSentanceSize,
            TooManyNan,
            TooManyDecodeErrors,
            StartupNoData,
            StartupInvalidFix,
            Scanning,
            DataExpired,
            /// <summary>
            /// Expired is an alias that shares DataExpired's value, so it does not shift the
            /// members after it; NoSatFix is still DataExpired plus one.
            /// </summary>
            Expired = DataExpired,
            NoSatFix,
            NoSatelliteFix,
            FixPersist,
            Emulating,
            EstimatedPosExpired,
            EstimatedPos,
            SatFix2DGood,
            SatFix3DGood,
            /// <summary>
            /// Valid shares SatFix3DGood's value, so a state compared as at least Valid includes
            /// SatFix3DGood and Full3D, and Full3D stays the highest.
            /// </summary>
            Valid = SatFix3DGood,
            Full3D
        }

        /// <summary>
        /// Age in milliseconds, measured with Environment.TickCount, after which GetBackupLocation
        /// stops returning the stored fused location.
        /// </summary>
        private const int KBackupLocationExpiryMs = 30000;

        protected GpsData iGpsData;
        private ZaltelioLocation iBackupLocation;
        private int iBackupLocationTime;
        private object iBackupLock = new object();

        protected GpsReader(GpsData aGpsData)
        {
            iGpsData = aGpsData;
        }

        public virtual void Start()
        {
        }

        public virtual void Stop()
        {
        }

        public virtual void WaitUntilStopped()
        {
        }

        public virtual void Enable(bool aEnable)
        {
        }

        /// <summary>
        /// The last fused location if it is recent, else null.
        /// </summary>
        public ZaltelioLocation GetBackupLocation()
        {
            lock (iBackupLock)
            {
                // For example, a location stored at tick 1,000 and read at tick 25,000 is 24,000
                // ms old, which is under 30,000, so it is returned; read at tick 31,000 instead,
                // null is returned.
                if (iBackupLocation != null && Environment.TickCount - iBackupLocationTime < KBackupLocationExpiryMs)
                {
                    return iBackupLocation;
                }

                return null;
            }
        }

        void IFusedLocationReceiver.OnFusedLocationReceived(DateTime aUtcTime, double aAccuracyMetres, double aLatitude, double aLongitude, double aSpeedInMetresPerSecond, double aHeading)
        {
            lock (iBackupLock)
            {
                // Speed, heading and accuracy are narrowed to float. The time stamp kept beside
                // the location is the local arrival tick, not aUtcTime, so expiry counts from
                // reception.
                iBackupLocation = new ZaltelioLocation(aUtcTime, aLatitude, aLongitude, (float)aSpeedInMetresPerSecond, (float)aHeading, (float)aAccuracyMetres);
                iBackupLocationTime = Environment.TickCount;
            }
        }
    }
}
