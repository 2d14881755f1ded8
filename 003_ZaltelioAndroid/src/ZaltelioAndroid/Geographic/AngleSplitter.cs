/*
 * Splits an angle given in milliarc-seconds into degree, minute and second parts. It formats the
 * angle as decimal degrees, as degrees with decimal minutes, or as degrees, minutes and seconds.
 * The constructor computes every field once. Minutes and seconds are kept unsigned, and only the
 * degrees part carries the sign.
 */
using System;

namespace Zaltelio.Geographic
{
    /// <summary>
    /// Splits an <see cref="Angle"/> into its constituent parts (degrees, minutes, seconds).
    /// </summary>
    public struct AngleSplitter
    {
        private const int MinutesPerDegree = 60;
        private const int SecondsPerMinute = 60;

        public readonly double DegreesDecimal;
        public readonly int DegreesWhole;

        public readonly double MinutesDecimal;
        public readonly int MinutesWhole;
        public readonly double MinutesFractional;

        public readonly double SecondsDecimal;
        public readonly double SecondsFractional;

        public AngleSplitter(int aMilliarcSeconds)
        {
            DegreesDecimal = Angle.MilliarcSecondsToDegrees(aMilliarcSeconds);
            // Whole degrees are truncated toward zero, so the fraction keeps the sign. For
            // example, 5,432,400 milliarc-seconds is 1.509 degrees, which gives 1 degree, 30.54
            // minutes and 32.4 seconds. For -1.5 degrees the result is -1 degree with a fraction
            // of -0.5, which becomes 30 minutes.
            if (DegreesDecimal < 0)
            {
                DegreesWhole = (int)Math.Ceiling(DegreesDecimal);
            }
            else
            {
                DegreesWhole = (int) Math.Floor(DegreesDecimal);
            }            
            MinutesFractional = DegreesDecimal - DegreesWhole;

            // Math.Abs removes the sign that the fraction carries for negative angles.
            MinutesDecimal = Math.Abs(MinutesFractional * MinutesPerDegree);
            MinutesWhole = (int) Math.Floor(MinutesDecimal);
            SecondsFractional = MinutesDecimal - MinutesWhole;

            SecondsDecimal = SecondsFractional * SecondsPerMinute;
        }

        public override string ToString()
        {
            return ToString(AngleFormat.Degrees);
        }

        public string ToString(AngleFormat aAngleFormat)
        {
            switch (aAngleFormat)
            {
                case AngleFormat.DegreeMinutesSeconds:                    
                    return string.Format("{0}{1} {2}' {3:00.00000}''", DegreesText(), '\u00BA', MinutesWhole, SecondsDecimal);
                case AngleFormat.DegreeMinutes:
                    return string.Format("{0,4}{1} {2:0.00000}'", DegreesText(), '\u00BA', MinutesDecimal);
                case AngleFormat.Degrees:
                    return string.Format("{0:0.00000}", DegreesDecimal);
                default:
                    // Thrown for any format value other than the three handled.
                    throw new ArgumentOutOfRangeException();
            }            
        }

        private string DegreesText()
        {
            // An angle between -1 and 0 degrees has DegreesWhole 0, which would lose the sign, so
            // "-0" is printed instead. For example, -0.5 degrees shows as -0º 30'.
            return DegreesDecimal < 0 && DegreesWhole == 0 ? "-0" : DegreesWhole.ToString();
        }
     }
}
