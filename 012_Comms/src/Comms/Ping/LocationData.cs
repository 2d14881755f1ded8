/*
 * Holds one GPS position as the compact values a tracking ping carries: a fix-quality byte, UTC
 * time, latitude and longitude in milli-arc-seconds, and heading and speed each squeezed into one
 * byte. LocationCache stores these, and PingBuilder encodes them.
 */
using System;
using Zaltelio.Core.Gps;

namespace Zaltelio.Comms.Ping
{
    internal class LocationData
    {
        private enum GpsStatus : byte
        {
            AntennaDisconnected = 0,
            NoFix = 1,
            Fix2D = 2,
            Fix3D = 3,
            EstimatedFix = 4
        }

        private GpsStatus iStatus;
        private DateTime iTime;
        private int iLatitude;
        private int iLongitude;
        private byte iHeading;
        private byte iSpeed;

        public byte Status { get { return (byte)iStatus; } }
        public DateTime Time { get { return iTime; } }
        /// <summary>
        /// Gives whole seconds since UTC midnight (0..86399), which PingBuilder writes as three
        /// little-endian bytes.
        /// </summary>
        public int TimeOfDay { get { return (int)iTime.TimeOfDay.TotalSeconds; } }
        public int Latitude { get { return iLatitude; } }
        public int Longitude { get { return iLongitude; } }
        public byte Heading { get { return iHeading; } }
        public byte Speed { get { return iSpeed; } }

        public LocationData(AutoPlotPosition aPosition)
        {
            // Format location status into a byte
            if (aPosition.Have3DFix)
            {
                // The checks run from the best fix downward, so a position that reports both 3D
                // and 2D becomes Fix3D. AntennaDisconnected is never chosen here.
                iStatus = GpsStatus.Fix3D;
            }
            else if (aPosition.Have2DFix)
            {
                iStatus = GpsStatus.Fix2D;
            }
            else if (aPosition.HaveFix)
            {
                iStatus = GpsStatus.EstimatedFix;
            }
            else
            {
                iStatus = GpsStatus.NoFix;
            }

            iTime = aPosition.UtcTime;
            iLatitude = aPosition.LatitudeMilliArcSeconds;
            iLongitude = aPosition.LongitudeMilliArcSeconds;
            // Halving lets 0..359 degrees fit in a byte, so 270 degrees becomes 135. Fractions
            // truncate, so 271 degrees also gives 135.
            iHeading = ClampToByte(aPosition.HeadingDegrees / 2.0);
            iSpeed = ClampToByte(aPosition.SpeedInKnots);
        }

        private byte ClampToByte(double aValue)
        {
            // Out-of-range values saturate instead of wrapping, and fractions truncate toward
            // zero: 300 gives 255, -4 gives 0, and 12.9 knots gives 12.
            return aValue >= 255.0 ? (byte)255 : aValue <= 0.0 ? (byte)0 : (byte)aValue;
        }
    }
}
