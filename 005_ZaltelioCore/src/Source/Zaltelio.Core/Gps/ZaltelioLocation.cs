/*
 * Holds a snapshot of one location that cannot change after construction: a UTC time, latitude and
 * longitude as doubles, and speed, bearing and accuracy as floats. GpsReader builds one from each
 * fused location it receives. GetPosition turns it into an AutoPlotPosition marked Estimated,
 * converting latitude and longitude to milli-arc-seconds and passing on the caller's suggested
 * zone.
 */
namespace Zaltelio.Core.Gps
{
    using System;

    /// <summary>
    /// A location from the platform's location service (degrees, m/s, degrees, metres).
    /// </summary>
    public class ZaltelioLocation
    {
        private DateTime iUtcTime;
        private double iLatitude;
        private double iLongitude;
        private float iSpeed;
        private float iBearing;
        private float iAccuracy;

        public DateTime UtcTime
        {
            get { return iUtcTime; }
        }

        public double Latitude
        {
            get { return iLatitude; }
        }

        public double Longitude
        {
            get { return iLongitude; }
        }

        public float Speed
        {
            get { return iSpeed; }
        }

        public float Bearing
        {
            get { return iBearing; }
        }

        public float Accuracy
        {
            get { return iAccuracy; }
        }

        public ZaltelioLocation(DateTime aUtcTime, double aLatitude, double aLongitude, float aSpeed, float aBearing, float aAccuracy)
        {
            iUtcTime = aUtcTime;
            iLatitude = aLatitude;
            iLongitude = aLongitude;
            iSpeed = aSpeed;
            iBearing = aBearing;
            iAccuracy = aAccuracy;
        }

        /// <summary>
        /// An estimated position (not a satellite fix) at this location.
        /// </summary>
        public AutoPlotPosition GetPosition(short aSuggestedZone)
        {
            // Bearing is passed before speed in AutoPlotPosition's argument order. Accuracy is not
            // passed on, and the 0.0 argument is the same for every estimated position.
            return new AutoPlotPosition(AutoPlotPosition.FixType.Estimated, iUtcTime, true,
                                        GlobalPositioning.DegreesToMilliArcSeconds(iLatitude),
                                        GlobalPositioning.DegreesToMilliArcSeconds(iLongitude),
                                        iBearing, iSpeed, 0.0, aSuggestedZone);
        }
    }
}
