using System;
using System.IO;
using Zaltelio.Core.IO;
using Zaltelio.Geographic.Projections;

namespace Zaltelio.Geographic
{
    /// <summary>
    /// Provides a description of a map.
    /// </summary>
    public class MapInfo
    {
       
        public readonly Projection Projection;
        
        // Geodetic extents
        public readonly Latitude MinLatitude;
        public readonly Latitude MaxLatitude;
        public readonly Longitude MinLongitude;
        public readonly Longitude MaxLongitude;
        
        // Eastings/Northings extents
        public readonly GridReference OriginOfProjection;
        public readonly GridReference TopLeft;
        public readonly GridReference TopRight;
        public readonly GridReference BottomLeft;
        public readonly GridReference BottomRight;

        private string iCvsVersionInFile = string.Empty;
        private const string CvsVersion = "$Name: Rev_1_02 $";
        
        /// <summary>
        /// Builds the map description from bounds in milliarcseconds. The projection is built
        /// twice: first with a zero false origin to find how far negative the corners fall, then
        /// with a false origin shifted past them.
        /// </summary>
        public MapInfo(int aMinLatInMas, int aMaxLatInMas, int aMinLonInMas, int aMaxLonInMas)
        {            
            // Calculate center coordinate of map, use it as the origin for the projection.
            int centerLat = (aMaxLatInMas + aMinLatInMas) / 2;
            // The sums stay within int range, since 180 degrees is 648,000,000 milliarcseconds.
            // Integer division truncates toward zero, so (3 + 4) / 2 gives 3.
            int centerLon = (aMaxLonInMas + aMinLonInMas) / 2;
            GeodeticCoordinate mapCenter = new GeodeticCoordinate(centerLat, centerLon);

            MinLatitude = new Latitude(aMinLatInMas);
            MaxLatitude = new Latitude(aMaxLatInMas);
            MinLongitude = new Longitude(aMinLonInMas);
            MaxLongitude = new Longitude(aMaxLonInMas);

            // Top is the maximum latitude and left is the minimum longitude.
            var tl = new GeodeticCoordinate(MaxLatitude, MinLongitude);
            var tr = new GeodeticCoordinate(MaxLatitude, MaxLongitude);
            var bl = new GeodeticCoordinate(MinLatitude, MinLongitude);
            var br = new GeodeticCoordinate(MinLatitude, MaxLongitude);

            // Calculate standard parallels
            const double degreesN = 3;
            // The parallels sit 3 degrees either side of the map centre. A centre at 52 degrees
            // gives parallels at 49 and 55 degrees.
            Latitude firstStandardParallel = Latitude.FromDegrees(mapCenter.Latitude.Degrees - degreesN);
            Latitude secondStandardParallel = Latitude.FromDegrees(mapCenter.Latitude.Degrees + degreesN);
           
            // Create a projection
            GridReference falseOrigin = GridReference.ZeroZero;
            // This projection is only used to measure the corner grid references; it is replaced
            // below.
            Projection = new LambertConicConformal2(mapCenter, firstStandardParallel, secondStandardParallel, falseOrigin);

            // Create a temporary array to hold each project corner coordinate
            var arr = new GridReference[4];
            arr[0] = Projection.ToGridReference(tl);
            arr[1] = Projection.ToGridReference(tr);
            arr[2] = Projection.ToGridReference(bl);
            arr[3] = Projection.ToGridReference(br);

            // Calculate minX and also minY.
            // Both these values will be negative, so if we were to change the 
            // false origin to[-minX,-minY] we would move things around so that we get
            // no more negative X or Y values.
            int minX = int.MaxValue;
            int minY = int.MaxValue;
            int maxX = int.MinValue;
            int maxY = int.MinValue;
            foreach (var item in arr)
            {
                minX = Math.Min(minX, item.X);
                minY = Math.Min(minY, item.Y);
                maxX = Math.Max(maxX, item.X);
                maxY = Math.Max(maxY, item.Y);
            }

            // We need to make good the minX. Let's make sure we move the false origin so that
            // we get no more negative values.
            int newFalseEasting = minX < 0 ? -minX : minX;
            // A minimum that is already non-negative is kept as it is rather than negated.
            int newFalseNorthing = minY < 0 ? -minY : minY;

            // We could round these to next kilometer so we get nicer values for start of coordinates
            newFalseEasting = newFalseEasting + (1000 - (newFalseEasting%1000));
            // Both values are always raised to the next whole kilometre, even when they are
            // already a multiple of 1000. So 12,345 becomes 13,000, and 12,000 also becomes
            // 13,000.
            newFalseNorthing = newFalseNorthing + (1000 - (newFalseNorthing%1000));

            // We could move it a bit further. Look at how many kilometers we have between minimum and 0,0 and decide if we
            // want to move it...
            newFalseEasting += 20*1000;
            // This adds a 20 km margin. A minimum X of -12,345 ends as a false easting of 33,000.
            newFalseNorthing += 20*1000;

            // Update our false origin            
            falseOrigin = new GridReference(newFalseEasting, newFalseNorthing);

            // Now recreate the projection and update all four coordinates
            Projection = new LambertConicConformal2(mapCenter, firstStandardParallel, secondStandardParallel, falseOrigin);
            // The origin and all four corners come from the rebuilt projection, so they share the
            // shifted false origin.
            OriginOfProjection = Projection.ToGridReference(mapCenter);           
            TopLeft = Projection.ToGridReference(tl);
            TopRight = Projection.ToGridReference(tr);
            BottomLeft = Projection.ToGridReference(bl);
            BottomRight = Projection.ToGridReference(br);
        }

        /// <summary>
        /// The read order must match Write exactly: projection, version string, four bounds, four
        /// corners, then origin.
        /// </summary>
        public MapInfo(ExtendedBinaryReader aReader)
        {
            Projection = ProjectionFactory.Instance.CreateFromStream(aReader);
            iCvsVersionInFile = aReader.ReadString();
            MinLatitude = new Latitude(aReader);
            MaxLatitude = new Latitude(aReader);
            MinLongitude = new Longitude(aReader);
            MaxLongitude = new Longitude(aReader);
            TopLeft = new GridReference(aReader);
            TopRight = new GridReference(aReader);
            BottomLeft = new GridReference(aReader);
            BottomRight = new GridReference(aReader);
            OriginOfProjection = new GridReference(aReader);
        }

        /// <summary>
        /// Existing files depend on this order, so it must stay in step with the reading
        /// constructor.
        /// </summary>
        public void Write(ExtendedBinaryWriter aWriter)
        {
            Projection.Write(aWriter);
            aWriter.Write(iCvsVersionInFile);
            MinLatitude.Write(aWriter);
            MaxLatitude.Write(aWriter);
            MinLongitude.Write(aWriter);
            MaxLongitude.Write(aWriter);
            TopLeft.Write(aWriter);
            TopRight.Write(aWriter);
            BottomLeft.Write(aWriter);
            BottomRight.Write(aWriter);
            OriginOfProjection.Write(aWriter);
        }

        /// <summary>
        /// This is empty for instances built from bounds, because only the reading constructor sets
        /// it.
        /// </summary>
        public string CvsVersionInFile
        {
            get { return iCvsVersionInFile; }            
        }

        /// <summary>
        /// FileMode.Open throws if the file does not exist.
        /// </summary>
        public static MapInfo Load(string aFilename)
        {
            using (FileStream stream = new FileStream(aFilename, FileMode.Open, FileAccess.Read))
            {
                ExtendedBinaryReader reader = new ExtendedBinaryReader(stream);
                return new MapInfo(reader);
            }
        }

        /// <summary>
        /// FileMode.Create overwrites any existing file.
        /// </summary>
        public void Save(string aFilename)
        {
            using (FileStream stream = new FileStream(aFilename, FileMode.Create, FileAccess.Write))
            {
                ExtendedBinaryWriter writer = new ExtendedBinaryWriter(stream);
                Write(writer);
            }
        }

        public override string ToString()
        {
            return string.Format("TopLeft:{0} BottomRight:{1}", TopLeft, BottomRight);
        }
    }
}
