using Zaltelio.Core.IO;

namespace Zaltelio.Geographic.Projections
{
    /// <summary>
    /// A map projection: turns geodetic coordinates into map grid references (metres) and back.
    /// </summary>
    public abstract class Projection
    {
        public GridReference ToGridReference(GeodeticCoordinate aCoordinate)
        {
            return ToGridReference((double)aCoordinate.Latitude.MilliarcSeconds, (double)aCoordinate.Longitude.MilliarcSeconds);
        }

        public abstract GridReference ToGridReference(double aLatitudeInMilliarcSeconds, double aLongitudeInMilliarcSeconds);

        public abstract GeodeticCoordinate ToLatLong(GridReference aGridReference);

        /// <summary>
        /// Writes the projection, its type name first (see <see cref="ProjectionFactory"/>).
        /// </summary>
        public abstract void Write(ExtendedBinaryWriter aWriter);
    }
}
