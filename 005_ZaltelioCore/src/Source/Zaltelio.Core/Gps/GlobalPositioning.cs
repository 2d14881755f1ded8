/*
 * Converts between degrees and the integer milli-arc-seconds the GPS code stores, passing the
 * reverse and radian conversions to Zaltelio.Geographic.Angle. It also measures great-circle
 * distance in whole centimetres on a spherical earth.
 */
namespace Zaltelio.Core.Gps
{
    using System;

    /// <summary>
    /// Conversions and distances on the earth's surface.
    /// </summary>
    public static class GlobalPositioning
    {
        private const double KMilliArcSecondsPerDegree = 3600000.0;
        /// <summary>
        /// The mean earth radius of 6371.0088 km, expressed in centimetres.
        /// </summary>
        private const double KEarthRadiusCm = 637100880.0;

        public static int DegreesToMilliArcSeconds(double aDegrees)
        {
            // One degree is 3,600,000 mas, so 51.5 degrees gives 185,400,000; even 180 degrees
            // (648,000,000) fits in an int.
            return (int)Math.Round(aDegrees * KMilliArcSecondsPerDegree);
        }

        public static double MilliArcSecondsToDegrees(int aMilliArcSeconds)
        {
            return Zaltelio.Geographic.Angle.MilliarcSecondsToDegrees(aMilliArcSeconds);
        }

        public static double DegreesToRadians(double aDegrees)
        {
            return Zaltelio.Geographic.Angle.DegreesToRadians(aDegrees);
        }

        /// <summary>
        /// Distance in centimetres between two points (haversine formula).
        /// </summary>
        public static ulong GreatCircleDistance(double aLatitude1, double aLongitude1, double aLatitude2, double aLongitude2)
        {
            double lat1 = DegreesToRadians(aLatitude1);
            double lat2 = DegreesToRadians(aLatitude2);
            double dLat = lat2 - lat1;
            double dLon = DegreesToRadians(aLongitude2 - aLongitude1);

            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // The Atan2 form of the central angle. Along the equator, 1 degree of longitude gives
            // about 11,119,508 cm, or 111.2 km.
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

            // Rounded to the nearest centimetre; c is never negative, so the cast to ulong keeps
            // the value.
            return (ulong)Math.Round(KEarthRadiusCm * c);
        }
    }
}
