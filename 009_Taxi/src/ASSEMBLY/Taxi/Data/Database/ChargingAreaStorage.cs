/*
 * Persists charging-area data as a single binary blob through the StorageBase file helpers: Load
 * turns the stored bytes into a ChargingAreaDataSource, and Save serialises one back with WriteTo.
 */
using System.IO;
using Zaltelio.Taxi.Data.ZoneLocating;

namespace Zaltelio.Taxi.Data.Database
{
    internal class ChargingAreaStorage : StorageBase
    {
        public ChargingAreaStorage() 
            : base("CAD")
        {
        }

        public ChargingAreaDataSource Load()
        {
            byte[] data = LoadDataFromFile();

            // A null result from LoadDataFromFile counts as "nothing stored", so callers always
            // get a data source, never null.
            if (data != null)
            {
                using (var stream = new MemoryStream(data))
                using (var reader = new BinaryReader(stream))
                {
                    return new ChargingAreaDataSource(reader);
                }
            }

            return new ChargingAreaDataSource();
        }

        public bool Save(ChargingAreaDataSource aDataSource)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                aDataSource.WriteTo(writer);

                // The bytes are taken only after WriteTo has finished writing, and the return
                // value is whatever WriteDataToFile reports.
                return WriteDataToFile(stream.ToArray());
            }
        }
    }
}
