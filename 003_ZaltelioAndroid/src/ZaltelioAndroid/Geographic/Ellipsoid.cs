/*
 * Describes a reference ellipsoid by its semi-major and semi-minor axes. The constructor derives
 * flattening, inverse flattening and eccentricity from them. Only the name and the two axes are
 * written to a stream; the stream constructor reads those three back and recomputes the rest.
 */
using System;
using Zaltelio.Core.IO;

namespace Zaltelio.Geographic
{
    /// <summary>
    /// Based on http://en.wikipedia.org/wiki/Reference_ellipsoid
    /// </summary>
    public class Ellipsoid
    {
        public readonly string Name;
        
        public readonly double SemiMajorAxis;
        public readonly double SemiMinorAxis;
        
        /// <summary>
        /// Flattening. 1 - (b / a).
        /// </summary>
        public readonly double Flattening;

        /// <summary>
        /// Inverse flattening. 1 / f.
        /// </summary>
        public readonly double InverseFlattening;
        
        /// <summary>
        /// Eccentricity squared. 1 - (b / a)^2.
        /// </summary>
        public readonly double EccentricitySquared;

        /// <summary>
        /// Eccentricity. Squared root of 1 - (b / a)^2.
        /// </summary>
        public readonly double Eccentricity;


        public static readonly Ellipsoid WGS84 = new Ellipsoid("WGS-84", 6378137, 6356752.3142);
        public static readonly Ellipsoid Clark1866 = new Ellipsoid("Clark-1866", 6378206.4, 6356583.8);

        public Ellipsoid(string aName, double aSemiMajorAxis, double aSemiMinorAxis)
        {
            Name = aName;
            SemiMajorAxis = aSemiMajorAxis;
            SemiMinorAxis = aSemiMinorAxis;

            // For WGS84, (6378137 - 6356752.3142) / 6378137 ≈ 0.0033528, whose inverse is ≈
            // 298.257. Equal axes give a flattening of 0 and an infinite inverse, since the
            // division is done on doubles.
            Flattening = (SemiMajorAxis - SemiMinorAxis) / SemiMajorAxis;
            InverseFlattening = 1 / Flattening;
            // For WGS84, b/a ≈ 0.9966472, so the result is 1 - 0.9933056 ≈ 0.0066944.
            EccentricitySquared = 1 - Math.Pow(SemiMinorAxis / SemiMajorAxis, 2);
            Eccentricity = Math.Sqrt(EccentricitySquared);
        }

        public Ellipsoid(ExtendedBinaryReader aReader) 
            : this(aReader.ReadString(), aReader.ReadDouble(), aReader.ReadDouble()) { }
        
        public void Write(ExtendedBinaryWriter aWriter)
        {
            aWriter.Write(Name);
            aWriter.Write(SemiMajorAxis);
            aWriter.Write(SemiMinorAxis);
        }

        /// <summary>
        /// Short aliases for the two axes, used by ToString.
        /// </summary>
        public double a { get { return SemiMajorAxis; } }
        public double b { get { return SemiMinorAxis; } }

        public override string ToString()
        {
            return string.Format("a={0}, b={1} ({2})", a, b, EccentricitySquared);
        }
    }
}
