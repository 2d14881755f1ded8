/*
 * Holds one GPS sample: integer milli-arc-seconds plus heading, speed, DOP and a fix type, with no
 * setters after construction. Properties derive degrees, cm/s and knots from the stored values.
 * The same packed record is written for every output: Write emits it with the real fix,
 * CreateMessage prefixes it with the suggested zone, and CreateInvalidMessage sends the same data
 * marked NoFix. GpsData.GetPosition builds these objects.
 */
namespace Zaltelio.Core.Gps
{
    using System;
    using System.IO;

    /// <summary>
    /// A position to plot and send to the base: where, how fast, which way, when, and how good the fix is.
    /// </summary>
    public class AutoPlotPosition
    {
        public enum FixType : byte
        {
            NoFix = 1,
            Fix2D = 2,
            Fix3D = 3,
            Estimated = 4
        }

        /// <summary>
        /// A knot is 1852 m per hour, so this factor is 3600/1852; 10 m/s gives about 19.44 knots.
        /// </summary>
        internal const double KKnotsPerMetrePerSecond = 1.9438444924406;

        private FixType iFix;
        private DateTime iUtcTime;
        private bool iTimeValid;
        private int iLatitudeMilliArcSeconds;
        private int iLongitudeMilliArcSeconds;
        private double iHeadingDegrees;
        private double iSpeedInMetresPerSecond;
        private double iDop;
        private short iSuggestedZone;

        /// <summary>
        /// A position with no fix.
        /// </summary>
        public AutoPlotPosition()
        {
            // Set explicitly because FixType starts at 1, so the default enum value 0 would match
            // no member.
            iFix = FixType.NoFix;
        }

        public AutoPlotPosition(FixType aFix, DateTime aUtcTime, bool aTimeValid, int aLatitudeMilliArcSeconds, int aLongitudeMilliArcSeconds,
                                double aHeadingDegrees, double aSpeedInMetresPerSecond, double aDop, short aSuggestedZone)
        {
            iFix = aFix;
            iUtcTime = aUtcTime;
            iTimeValid = aTimeValid;
            iLatitudeMilliArcSeconds = aLatitudeMilliArcSeconds;
            iLongitudeMilliArcSeconds = aLongitudeMilliArcSeconds;
            iHeadingDegrees = aHeadingDegrees;
            iSpeedInMetresPerSecond = aSpeedInMetresPerSecond;
            iDop = aDop;
            iSuggestedZone = aSuggestedZone;
        }

        #region Fix
        public bool HaveFix
        {
            // Estimated counts as a fix here, unlike in HaveGpsFix.
            get { return iFix != FixType.NoFix; }
        }

        public bool Have2DFix
        {
            get { return iFix == FixType.Fix2D; }
        }

        public bool Have3DFix
        {
            get { return iFix == FixType.Fix3D; }
        }

        /// <summary>
        /// A fix from the satellites, not an estimated or emulated one.
        /// </summary>
        public bool HaveGpsFix
        {
            get { return iFix == FixType.Fix2D || iFix == FixType.Fix3D; }
        }

        public bool TimeValid
        {
            get { return iTimeValid; }
        }

        /// <summary>
        /// A fix whose dilution of precision (in tenths) is within the limit.
        /// </summary>
        public bool IsDataValid(ushort aMaximumDop)
        {
            // DOP is compared in tenths: a DOP of 1.5 becomes 15, which passes a limit of 20 but
            // not 10. An estimated fix also passes if its DOP is within the limit.
            return HaveFix && iDop * 10.0 <= aMaximumDop;
        }
        #endregion

        #region Position
        public int LatitudeMilliArcSeconds
        {
            get { return iLatitudeMilliArcSeconds; }
        }

        public int LongitudeMilliArcSeconds
        {
            get { return iLongitudeMilliArcSeconds; }
        }

        public double LatitudeDegrees
        {
            get { return GlobalPositioning.MilliArcSecondsToDegrees(iLatitudeMilliArcSeconds); }
        }

        public double LongitudeDegrees
        {
            get { return GlobalPositioning.MilliArcSecondsToDegrees(iLongitudeMilliArcSeconds); }
        }

        public short SuggestedZone
        {
            get { return iSuggestedZone; }
        }
        #endregion

        #region Motion
        public double HeadingDegrees
        {
            get { return iHeadingDegrees; }
        }

        /// <summary>
        /// Speed in cm/s.
        /// </summary>
        public int Speed
        {
            // Rounded to the nearest value: 1.234 m/s is 123.4 cm/s, giving 123.
            get { return (int)Math.Round(SpeedInCmPerSecond); }
        }

        public double SpeedInMetresPerSecond
        {
            get { return iSpeedInMetresPerSecond; }
        }

        public double SpeedInCmPerSecond
        {
            get { return iSpeedInMetresPerSecond * 100.0; }
        }

        public double SpeedInKnots
        {
            get { return iSpeedInMetresPerSecond * KKnotsPerMetrePerSecond; }
        }

        public DateTime UtcTime
        {
            get { return iUtcTime; }
        }
        #endregion

        #region Messages
        /// <summary>
        /// Writes the GPS record: status, time of day (3 bytes), latitude and longitude (mas), heading/2, knots.
        /// </summary>
        public void Write(BinaryWriter aWriter)
        {
            Write(aWriter, iFix);
        }

        public byte[] CreateMessage()
        {
            return CreateMessage(iFix);
        }

        public byte[] CreateInvalidMessage()
        {
            return CreateMessage(FixType.NoFix);
        }

        private byte[] CreateMessage(FixType aFix)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // The zone is written first as a two-byte short, so each message is 16 bytes.
                    writer.Write(iSuggestedZone);
                    Write(writer, aFix);
                }

                return stream.ToArray();
            }
        }

        private void Write(BinaryWriter aWriter, FixType aFix)
        {
            // Whole seconds since midnight, from 0 to 86399, which fits in the three bytes written
            // below.
            int timeOfDay = (int)iUtcTime.TimeOfDay.TotalSeconds;

            aWriter.Write((byte)aFix);
            // Low byte first: 12:34:56 is 45296 s, or 0x00B0F0, written as F0, B0, 00.
            aWriter.Write((byte)timeOfDay);
            aWriter.Write((byte)(timeOfDay >> 8));
            aWriter.Write((byte)(timeOfDay >> 16));
            // BinaryWriter writes each int as four little-endian bytes, making the record
            // 1+3+4+4+1+1 = 14 bytes.
            aWriter.Write(iLatitudeMilliArcSeconds);
            aWriter.Write(iLongitudeMilliArcSeconds);
            // Halving lets 0–360 degrees fit in a byte; 359 degrees becomes 179.5, which is
            // truncated to 179.
            aWriter.Write(ClampToByte(iHeadingDegrees / 2.0));
            // Speeds above 255 knots are sent as 255; 10 m/s is 19.44 knots, sent as 19.
            aWriter.Write(ClampToByte(SpeedInKnots));
        }

        private static byte ClampToByte(double aValue)
        {
            // Values between 0 and 255 are truncated toward zero by the cast, not rounded.
            return aValue >= 255.0 ? (byte)255 : aValue <= 0.0 ? (byte)0 : (byte)aValue;
        }
        #endregion
    }
}
