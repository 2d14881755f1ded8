using System.Collections.Generic;
using System.IO;
using Zaltelio.Core.Data;
using Zaltelio.Core.Gps;


namespace Zaltelio.Taxi.Data.ZoneLocating
{
    /// <summary>Stores charging area information</summary>
    public class ChargingArea
    {
        /// <summary>Save the area</summary>
        public ChargingArea(long aAreaId, List<MapPoint> aPoints)
        {
            // The list is kept by reference, not copied. Centre and radius stay zero, so an empty
            // list matches no location.
            AreaId = aAreaId;
            Points = aPoints;
        }
        /// <summary>Save the area</summary>
        public ChargingArea(long aAreaId, MapPoint aCentre, ulong aRadius)
        {
            // With no points, ContainsPoint uses the circle test around this centre.
            AreaId = aAreaId;
            Points = new List<MapPoint>();
            CentreLatitude = aCentre.LatitudeDegrees;
            CentreLongitude = aCentre.LongitudeDegrees;
            Radius = aRadius;
        }

        /// <summary>Populate the area from a stream</summary>
        public ChargingArea(BinaryReader aReader)
        {
            // Field order must match WriteTo: compressed ID, 16-bit point count, each point as two
            // 32-bit milli-arc-second values, centre latitude and longitude, then compressed
            // radius.
            AreaId = StreamUtils.ReadCompressedInt64(aReader);
            Points = new List<MapPoint>();
            short pointCount = aReader.ReadInt16();
            for (int i = 0; i < pointCount; i++)
            {
                int latitude = aReader.ReadInt32();
                int longitude = aReader.ReadInt32();
                Points.Add(new MapPoint(latitude, longitude));
            }
            // The centre is stored in milli-arc-seconds and converted to degrees here, while
            // points stay as MapPoint integers.
            CentreLatitude = GlobalPositioning.MilliArcSecondsToDegrees(aReader.ReadInt32());
            CentreLongitude = GlobalPositioning.MilliArcSecondsToDegrees(aReader.ReadInt32());
            Radius = (ulong)StreamUtils.ReadCompressedInt64(aReader);
        }

        /// <summary>Save the area</summary>
        public ChargingArea(long aAreaId, double lat, double lon, ulong aRadius, List<MapPoint> points)
        {
            AreaId = aAreaId;
            Points = points;
            CentreLatitude = lat;
            CentreLongitude = lon;
            Radius = aRadius;
        }

        /// <summary>Save the area to a stream</summary>
        public void WriteTo(BinaryWriter aWriter)
        {
            StreamUtils.WriteCompressedInt64(aWriter, AreaId);
            // The count is stored in 16 bits to match the reader.
            short pointCount = (short)Points.Count;
            aWriter.Write(pointCount);
            foreach (MapPoint point in Points)
            {
                aWriter.Write(point.LatitudeMilliArcSeconds);
                aWriter.Write(point.LongitudeMilliArcSeconds);
            }
            // Truncated to whole milli-arc-seconds, so a centre that is saved and reloaded may
            // differ slightly from the one held before.
            aWriter.Write((int)GlobalPositioning.DegreesToMilliArcSeconds(CentreLatitude));
            aWriter.Write((int)GlobalPositioning.DegreesToMilliArcSeconds(CentreLongitude));
            StreamUtils.WriteCompressedInt64(aWriter, (long)Radius);
        }

        /// <summary>Does the area contain a point</summary>
        /// <remarks>Determined by casting a ray and counting intersections</remarks>
        public bool ContainsPoint(MapPoint aLocation)
        {
            int pointCount = this.Points.Count;
            // An area without polygon points is a circle. A location matches when its great-circle
            // distance from the centre is strictly less than Radius.
            if (pointCount == 0)
            {
                double dist = GlobalPositioning.GreatCircleDistance(CentreLatitude, CentreLongitude, aLocation.LatitudeDegrees, aLocation.LongitudeDegrees);
                return dist < Radius;
            }

            // Compile a count of edge intersections with a ray cast along the test latitude
            int intersections = 0;
            // Integer milli-arc-seconds keep the vertex comparisons exact.
            int latitude = aLocation.LatitudeMilliArcSeconds;
            int longitude = aLocation.LongitudeMilliArcSeconds;
            for (int pointIndex = 0; pointIndex < pointCount; pointIndex++)
            {
                // Take two points at a time, keeping track of beginning and end
                MapPoint begin = this.Points[pointIndex];
                // The modulo closes the polygon by joining the last point back to the first.
                MapPoint end = this.Points[(pointIndex + 1) % pointCount];

                // If the test latitude is between the two points, the ray will intersect the edge
                if ((begin.LatitudeMilliArcSeconds <= latitude && end.LatitudeMilliArcSeconds > latitude)
                 || (begin.LatitudeMilliArcSeconds > latitude && end.LatitudeMilliArcSeconds <= latitude))
                {
                    // Compute the lingitude of the intersection using linear interpolation relative to the test latitude
                    double ratio = (double)(latitude - begin.LatitudeMilliArcSeconds) / (double)(end.LatitudeMilliArcSeconds - begin.LatitudeMilliArcSeconds);
                    // The half-open latitude test counts a vertex lying exactly on the ray once.
                    // It also never divides by zero, because the two latitudes must differ. Only
                    // crossings at a larger longitude than the location are counted.
                    if (longitude < begin.LongitudeMilliArcSeconds + ratio * (end.LongitudeMilliArcSeconds - begin.LongitudeMilliArcSeconds))
                    {
                        intersections++;
                    }
                }
            }

            // The number of intersections is odd if it is in the area
            return ((intersections & 1) != 0);
        }

        /// <summary>Unique identity for the area</summary>
        public long AreaId
        { get; private set; }

        /// <summary>List of locations defining the area</summary>
        public List<MapPoint> Points
        { get; private set; }
        /// <summary>
        /// ContainsPoint uses the centre and Radius only when Points is empty.
        /// </summary>
        public double CentreLatitude
        { get; private set; }
        public double CentreLongitude
        { get; private set; }
        public ulong Radius
        { get; private set; }
    }
}
