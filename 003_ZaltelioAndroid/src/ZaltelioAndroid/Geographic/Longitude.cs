/*
 * A longitude kept as a whole number of milliarcseconds, the only state it holds. Degrees and
 * radians are worked out from that count through Angle whenever they are asked for. It is stored
 * and read as one Int32, and text formatting goes through AngleSplitter.
 */
using Zaltelio.Core.IO;

namespace Zaltelio.Geographic
{
    /// <summary>
    /// Longitudinal position measured East/West of the prime meridian. East is positive and west is negative.
    /// The twin of <see cref="Latitude"/>.
    /// </summary>
    public struct Longitude
    {
        /// <summary>
        /// One degree is 3,600,000 milliarcseconds, so an int holds about ±596 degrees, more than
        /// ±180; precision is one milliarcsecond.
        /// </summary>
        private int iMilliarcSeconds;

        public Longitude(int aMilliarcSeconds)
        {
            iMilliarcSeconds = aMilliarcSeconds;
        }

        public Longitude(ExtendedBinaryReader aReader)
        {
            iMilliarcSeconds = aReader.ReadInt32();
        }

        public void Write(ExtendedBinaryWriter aWriter)
        {
            aWriter.Write(iMilliarcSeconds);
        }

        /// <summary>
        /// Whatever fraction of a milliarcsecond the degrees hold is lost, since the count is an
        /// int.
        /// </summary>
        public static Longitude FromDegrees(double aDegrees)
        {
            return new Longitude(Angle.DegreesToMilliarcSeconds(aDegrees));
        }

        public static Longitude FromRadians(double aRadians)
        {
            double degrees = Angle.RadiansToDegrees(aRadians);
            return new Longitude(Angle.DegreesToMilliarcSeconds(degrees));
        }

        public int MilliarcSeconds
        {
            get { return iMilliarcSeconds; }
        }

        public double Degrees
        {
            get { return Angle.MilliarcSecondsToDegrees(iMilliarcSeconds); }
        }

        /// <summary>
        /// Goes through Degrees each time; nothing is cached.
        /// </summary>
        public double Radians
        {
            get { return Angle.DegreesToRadians(Degrees); }
        }

        public override string ToString()
        {
            return ToString(AngleFormat.Degrees);
        }

        /// <summary>
        /// The formatting works from the raw milliarcsecond count, not from Degrees.
        /// </summary>
        public string ToString(AngleFormat aAngleFormat)
        {
            AngleSplitter splitter = new AngleSplitter(iMilliarcSeconds);
            return splitter.ToString(aAngleFormat);
        }
    }
}
