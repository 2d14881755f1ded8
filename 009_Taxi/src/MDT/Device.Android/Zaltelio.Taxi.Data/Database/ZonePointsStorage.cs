using System.IO;
using Zaltelio.Taxi.Data.ZoneLocating;

namespace Zaltelio.Taxi.Data.Database
{
    public class ZonePointsStorage : StorageBase
    {
        public ZonePointsStorage()
            : base(StorageDatabase.ZonePointsFilename)
        {
        }

        /// <summary>
        /// When the data is missing or unreadable, returns null if aUpdate is set, otherwise empty
        /// polygons. Callers passing true must handle null.
        /// </summary>
        public ZonePolygons Load(bool aUpdate)
        {
            byte[] data = LoadDataFromFile(aUpdate);
            if (data != null)
            {
                ZonePolygons polygons = Parse(data);

                if (polygons != null)
                {
                    return polygons;
                }
            }

            if (aUpdate)
            {
                return null;
            }

            return new ZonePolygons();
        }

        public bool Save(ZonePolygons aZonePolygons, bool aUpdate)
        {
            byte[] data = ToBytes(aZonePolygons);
            return WriteDataToFile(data, aUpdate);
        }

        /// <summary>
        /// Any exception during Read is turned into null, so a partial read is never returned.
        /// </summary>
        private ZonePolygons Parse(byte[] aData)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(aData))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    ZonePolygons zonePoints = new ZonePolygons();
                    zonePoints.Read(reader);

                    return zonePoints;
                }
            }
            catch
            {
                // Any exceptions are an unclean end of data
                // Which is just as we'd expect when the data is for an older version of the application
                // So just swallow them and let the caller know we couldn't read the data
            }

            return null;
        }

        private byte[] ToBytes(ZonePolygons aZonePolygons)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                aZonePolygons.Write(writer);

                return stream.ToArray();
            }
        }
    }
}
