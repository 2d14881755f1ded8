/*
 * Holds a latitude and longitude pair as a mutable value type. It can be built from integer
 * milliarc-seconds, from ready Latitude and Longitude values, from degrees or radians, or from a
 * binary stream. Each conversion is handed to the Latitude and Longitude types, and Write emits
 * latitude then longitude, the order the stream constructor reads them back.
 */
using Zaltelio.Core.IO;

namespace Zaltelio.Geographic
{
    /// <summary>
    /// Geodetic coordinates consist of a <see cref="Latitude"/> and a <see cref="Longitude"/>.
    /// <see cref="Geodetic"/> coordinates are a two-coordinate specification of position on the reference
    /// ellipsoid used to model the surface of the earth.
    /// </summary>
    public struct GeodeticCoordinate
    {
        /// <summary>
        /// Built with the parameterless struct constructor, so both fields hold their default
        /// values.
        /// </summary>
        public static readonly GeodeticCoordinate ZeroZero = new GeodeticCoordinate();

        public Latitude Latitude;
        public Longitude Longitude;

        public GeodeticCoordinate(int aLatitudeInMilliarcSeconds, int aLongitudeInMilliarcSeconds)
        {
            Latitude = new Latitude(aLatitudeInMilliarcSeconds);
            Longitude = new Longitude(aLongitudeInMilliarcSeconds);
        }

        public GeodeticCoordinate(Latitude aLatitude, Longitude aLongitude)
        {
            Latitude = aLatitude;
            Longitude = aLongitude;
        }

        public GeodeticCoordinate(ExtendedBinaryReader aReader)
        {
            Latitude = new Latitude(aReader);
            Longitude = new Longitude(aReader);
        }

        public void Write(ExtendedBinaryWriter aWriter)
        {
            Latitude.Write(aWriter);
            Longitude.Write(aWriter);
        }

        /// <summary>
        /// Latitude.FromDegrees truncates to whole milliarc-seconds through an int cast, so a
        /// difference below 1/3600000 of a degree is lost.
        /// </summary>
        public static GeodeticCoordinate FromDegrees(double aLatitude, double aLongitude)
        {
            return new GeodeticCoordinate(Latitude.FromDegrees(aLatitude), Longitude.FromDegrees(aLongitude));
        }

        public static GeodeticCoordinate FromRadians(double aLatitudeInRadians, double aLongitudeInRadians)
        {
            return new GeodeticCoordinate(Latitude.FromRadians(aLatitudeInRadians),
                                          Longitude.FromRadians(aLongitudeInRadians));
        }

        public override string ToString()
        {
            // Both parts print with five decimal places and a comma between them, latitude first;
            // the decimal mark follows the current culture.
            return string.Format("{0:0.00000},{1:0.00000}", Latitude.Degrees, Longitude.Degrees);
        }
    }
}
