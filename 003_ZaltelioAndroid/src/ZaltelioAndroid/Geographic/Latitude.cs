using Zaltelio.Core.IO;

namespace Zaltelio.Geographic
{
    /// <summary>
    /// Latitudinal position measured North/South of the equator. The latitude north of the equator is 
    /// defined as positive values, while that south of the equator corresponds to negative values. 
    /// As a result, north is the same as "positive" and south is the same as "negative". 
    /// Latitude is a geographical term and should not be confused with geological Latitude. 
    /// Along with Longitude these values are collortively known as a geographic coordinate.
    /// </summary>
    public struct Latitude
    {
        /// <summary>
        /// The constructors and setters store values as given, including values outside this range.
        /// </summary>
        public const int MinDegrees = -90;
        public const int MaxDegrees = 90;
        private static readonly int MinMilliarcSeconds = Angle.DegreesToMilliarcSeconds(MinDegrees);
        private static readonly int MaxMilliarcSeconds = Angle.DegreesToMilliarcSeconds(MaxDegrees);

        /// <summary>
        /// This is stored in milliarcseconds, so 90 degrees is 324,000,000.
        /// </summary>
        private int iMilliarcSeconds;

        public Latitude(int aMilliarcSeconds)
        {
            iMilliarcSeconds = aMilliarcSeconds;
        }

        public Latitude(ExtendedBinaryReader aReader)
        {
            // A single Int32 is read, which must match Write.
            iMilliarcSeconds = aReader.ReadInt32();
        }

        public void Write(ExtendedBinaryWriter aWriter)
        {
            aWriter.Write(iMilliarcSeconds);
        }

        public static Latitude FromDegrees(double aDegrees)
        {            
            return new Latitude(Angle.DegreesToMilliarcSeconds(aDegrees));
        }

        /// <summary>
        /// Radians are converted to degrees and then truncated toward zero to whole
        /// milliarcseconds.
        /// </summary>
        public static Latitude FromRadians(double aRadians)
        {
            double degrees = Angle.RadiansToDegrees(aRadians);
            return new Latitude(Angle.DegreesToMilliarcSeconds(degrees));
        }

        public int MilliarcSeconds
        {
            get { return iMilliarcSeconds; } 
            set { iMilliarcSeconds = value; }
        }

        public double Degrees
        {
            get { return Angle.MilliarcSecondsToDegrees(iMilliarcSeconds); } 
            // Setting in degrees truncates, so a round trip can lose up to 1 milliarcsecond.
            set { iMilliarcSeconds = Angle.DegreesToMilliarcSeconds(value); }
        }

        public double Radians
        {
            get { return Angle.DegreesToRadians(Degrees); }
        }

        public override string ToString()
        {
            return ToString(AngleFormat.Degrees);
        }

        public string ToString(AngleFormat aAngleFormat)
        {            
            AngleSplitter splitter = new AngleSplitter(iMilliarcSeconds);
            return splitter.ToString(aAngleFormat);
        }
    }
}
