using System.IO;
using Zaltelio.Taxi.Data.Zones;

namespace Zaltelio.Taxi.Data.Database
{
    public class ZonesStorage : StorageBase
    {
        public ZonesStorage()
            : base(StorageDatabase.ZonesFilename)
        {
        }

        /// <summary>
        /// When the data is missing or unreadable, returns null if aUpdate is set, otherwise an
        /// empty ZoneDataSource. Callers passing true must handle null.
        /// </summary>
        public ZoneDataSource Load(bool aUpdate)
        {
            byte[] data = LoadDataFromFile(aUpdate);
            
            if (data != null)
            {
                ZoneDataSource zonesData = (Parse(data));

                if (zonesData != null)
                {
                    return zonesData;
                }
            }

            if (aUpdate)
            {
                return null;
            }

            return new ZoneDataSource();
        }

        public bool Save(ZoneDataSource aZones, bool aUpdate)
        {
            byte[] data = ToBytes(aZones);
            return WriteDataToFile(data, aUpdate);
        }

        /// <summary>
        /// Any exception during Read is turned into null, so a partial read is never returned.
        /// </summary>
        private ZoneDataSource Parse(byte[] aData)
        {
            try
            {
                ZoneDataSource instance = new ZoneDataSource();
                using (MemoryStream stream = new MemoryStream(aData))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    instance.Read(reader);
                }

                return instance;
            }
            catch
            {
                // Any exceptions are an unclean end of data
                // Which is just as we'd expect when the data is for an older version of the application
                // So just swallow them and let the caller know we couldn't read the data
            }

            return null;
        }

        /// <summary>
        /// The writer is disposed before ToArray, which flushes it. MemoryStream.ToArray still
        /// works after the stream is closed.
        /// </summary>
        private byte[] ToBytes(ZoneDataSource aZones)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    aZones.Write(writer);
                }

                return stream.ToArray();
            }
        }
    }
}
