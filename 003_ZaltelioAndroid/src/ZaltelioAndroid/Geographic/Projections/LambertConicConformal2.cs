/*
 * Turns latitude and longitude into grid eastings and northings with a Lambert conic conformal
 * projection, and back again. The constructor works out n, a·F and rhoF once from the ellipsoid,
 * the two standard parallels and the origin latitude, using the helpers M and T. ToGridReference
 * applies the closed-form forward formulas. ToLatLong inverts them, and latitude has no closed
 * form, so it is found by iteration. Write puts out the type name and then the same fields in the
 * order the reader constructor reads them.
 */
using System;
using Zaltelio.Core.IO;

namespace Zaltelio.Geographic.Projections
{
    /// <summary>
    /// Lambert conic conformal projection with two standard parallels (EPSG method 9802).
    /// The origin is the latitude of the false origin and the central meridian; the false origin
    /// gives its eastings and northings.
    /// </summary>
    public class LambertConicConformal2 : Projection
    {
        internal const string TypeName = "LambertConicConformal2";

        /// <summary>
        /// Upper bound on the inverse latitude loop; if the tolerance is never met, the last value
        /// is used.
        /// </summary>
        private const int MaxIterations = 10;
        /// <summary>
        /// In radians; 1e-12 rad is a few micrometres on the Earth's surface.
        /// </summary>
        private const double LatitudeTolerance = 1e-12;

        private readonly GeodeticCoordinate iOrigin;
        private readonly Latitude iStandardParallel1;
        private readonly Latitude iStandardParallel2;
        private readonly GridReference iFalseOrigin;
        private readonly Ellipsoid iEllipsoid;

        // Constants of the projection
        private readonly double iN;
        /// <summary>
        /// a times F: the ellipsoid's semi-major axis times the cone constant F.
        /// </summary>
        private readonly double iAF;
        /// <summary>
        /// The cone radius at the latitude of the false origin; northings are measured from it.
        /// </summary>
        private readonly double iRhoF;

        public LambertConicConformal2(GeodeticCoordinate aOrigin, Latitude aStandardParallel1,
                                      Latitude aStandardParallel2, GridReference aFalseOrigin)
            : this(aOrigin, aStandardParallel1, aStandardParallel2, aFalseOrigin, Ellipsoid.WGS84)
        {
        }

        public LambertConicConformal2(GeodeticCoordinate aOrigin, Latitude aStandardParallel1,
                                      Latitude aStandardParallel2, GridReference aFalseOrigin, Ellipsoid aEllipsoid)
        {
            iOrigin = aOrigin;
            iStandardParallel1 = aStandardParallel1;
            iStandardParallel2 = aStandardParallel2;
            iFalseOrigin = aFalseOrigin;
            iEllipsoid = aEllipsoid;

            double m1 = M(iStandardParallel1.Radians);
            double m2 = M(iStandardParallel2.Radians);
            double t1 = T(iStandardParallel1.Radians);
            double t2 = T(iStandardParallel2.Radians);
            double tF = T(iOrigin.Latitude.Radians);

            // n = (ln m1 − ln m2) / (ln t1 − ln t2); if the two parallels are equal, both
            // differences are 0 and n is NaN.
            iN = (Math.Log(m1) - Math.Log(m2)) / (Math.Log(t1) - Math.Log(t2));
            // F = m1 / (n · t1^n), scaled here by a.
            iAF = iEllipsoid.a * m1 / (iN * Math.Pow(t1, iN));
            iRhoF = iAF * Math.Pow(tF, iN);
        }

        /// <summary>
        /// The type name has already been read by ProjectionFactory; this reads the fields in the
        /// order Write puts them after it.
        /// </summary>
        internal LambertConicConformal2(ExtendedBinaryReader aReader)
            : this(new GeodeticCoordinate(aReader), new Latitude(aReader), new Latitude(aReader),
                   new GridReference(aReader), new Ellipsoid(aReader))
        {
        }

        public override void Write(ExtendedBinaryWriter aWriter)
        {
            // Goes first so ProjectionFactory can pick the class before any field is read.
            aWriter.Write(TypeName);
            iOrigin.Write(aWriter);
            iStandardParallel1.Write(aWriter);
            iStandardParallel2.Write(aWriter);
            iFalseOrigin.Write(aWriter);
            iEllipsoid.Write(aWriter);
        }

        /// <summary>
        /// Inputs are milliarcseconds as doubles; they are turned into radians first.
        /// </summary>
        public override GridReference ToGridReference(double aLatitudeInMilliarcSeconds, double aLongitudeInMilliarcSeconds)
        {
            double latitude = Angle.DegreesToRadians(Angle.MilliarcSecondsToDegrees(aLatitudeInMilliarcSeconds));
            double longitude = Angle.DegreesToRadians(Angle.MilliarcSecondsToDegrees(aLongitudeInMilliarcSeconds));

            // The radius at this latitude; at the pole T is 0, so rho is 0.
            double rho = iAF * Math.Pow(T(latitude), iN);
            // The angle from the central meridian, scaled by n.
            double theta = iN * (longitude - iOrigin.Longitude.Radians);

            double easting = iFalseOrigin.X + rho * Math.Sin(theta);
            double northing = iFalseOrigin.Y + iRhoF - rho * Math.Cos(theta);

            // Rounded to the nearest metre, since GridReference holds ints.
            return new GridReference((int)Math.Round(easting), (int)Math.Round(northing));
        }

        public override GeodeticCoordinate ToLatLong(GridReference aGridReference)
        {
            double dx = aGridReference.X - iFalseOrigin.X;
            // dy = rhoF − (N − NF), the distance from the cone's apex along the central meridian.
            double dy = iRhoF - (aGridReference.Y - iFalseOrigin.Y);

            // rho takes the sign of n, so when n < 0 both rho and iAF are negative and rho/iAF
            // stays positive for the power.
            double rho = Math.Sign(iN) * Math.Sqrt(dx * dx + dy * dy);
            double t = Math.Pow(rho / iAF, 1 / iN);
            // For n < 0 both arguments are negated so that Atan2 returns theta in the right
            // quadrant.
            double theta = (iN > 0) ? Math.Atan2(dx, dy) : Math.Atan2(-dx, -dy);

            // The latitude by iteration
            double e = iEllipsoid.Eccentricity;
            // Starting guess: the spherical answer φ = π/2 − 2·atan t, which the loop then
            // corrects for eccentricity.
            double latitude = Math.PI / 2 - 2 * Math.Atan(t);

            for (int i = 0; i < MaxIterations; i++)
            {
                double eSinLat = e * Math.Sin(latitude);
                double next = Math.PI / 2 - 2 * Math.Atan(t * Math.Pow((1 - eSinLat) / (1 + eSinLat), e / 2));
                // Stops once a step moves the latitude by less than the tolerance; the new value
                // is kept either way.
                bool done = Math.Abs(next - latitude) < LatitudeTolerance;
                latitude = next;

                if (done)
                    break;
            }

            // Inverse of theta = n·(λ − λF).
            double longitude = theta / iN + iOrigin.Longitude.Radians;

            return GeodeticCoordinate.FromRadians(latitude, longitude);
        }

        /// <summary>
        /// m = cos φ / sqrt(1 − e²·sin²φ).
        /// </summary>
        private double M(double aLatitude)
        {
            double eSinLat = iEllipsoid.Eccentricity * Math.Sin(aLatitude);
            return Math.Cos(aLatitude) / Math.Sqrt(1 - eSinLat * eSinLat);
        }

        /// <summary>
        /// t = tan(π/4 − φ/2) / ((1 − e·sinφ)/(1 + e·sinφ))^(e/2).
        /// </summary>
        private double T(double aLatitude)
        {
            double e = iEllipsoid.Eccentricity;
            double eSinLat = e * Math.Sin(aLatitude);
            return Math.Tan(Math.PI / 4 - aLatitude / 2) / Math.Pow((1 - eSinLat) / (1 + eSinLat), e / 2);
        }
    }
}
