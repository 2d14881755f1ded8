/*
 * Static conversions between milliarc-seconds, degrees and radians, at 3,600,000 milliarc-seconds
 * per degree (3600 seconds times 1000).
 */
using System;

namespace Zaltelio.Geographic
{
    /// <summary>
    /// Provides conversion methods for angles. 
    /// </summary>
    public struct Angle
    {
        private const int MilliarcSecondsPerDegree = 3600000;
        private const double PI_OVER_180 = Math.PI / 180;
        private const double _180_OVER_PI = 180 / Math.PI;
        
        public static double MilliarcSecondsToDegrees(int aMilliarcSeconds)
        {
            // Dividing by a double avoids integer division, so 1800000 gives 0.5 rather than 0.
            return aMilliarcSeconds / (double)MilliarcSecondsPerDegree;
        }
        
        public static double MilliarcSecondsToDegrees(double aMilliarcSeconds)
        {
            return aMilliarcSeconds / (double)MilliarcSecondsPerDegree;
        }

        public static int DegreesToMilliarcSeconds(double aDegrees)
        {
            // The int cast truncates toward zero, so 1.0000000001 degrees gives 3600000. Angles
            // beyond about ±596.5 degrees do not fit in an int.
            return (int)(aDegrees * MilliarcSecondsPerDegree);
        }

        public static double DegreesToRadians(double aDegrees)
        {
            return aDegrees * PI_OVER_180;
        }

        public static double RadiansToDegrees(double aRadians)
        {
            return aRadians * _180_OVER_PI;
        }
    }
}
