/*
 * Stores a MapConfigDataSource as one blob. Load always returns an instance, which is empty when
 * nothing is stored. Load has no try/catch, so an exception from mapConfig.Read reaches the
 * caller.
 */
using System.IO;

using Zaltelio.Storage;
using Zaltelio.Taxi.Data.MapConfig;

namespace Zaltelio.Taxi.Data.Database
{
    public class MapConfigStorage : StorageBase
    {
        public MapConfigStorage()
            : base("XXX")
        {
        }

        public MapConfigDataSource Load()
        {
            MapConfigDataSource mapConfig = new MapConfigDataSource();
            byte[] data = LoadDataFromFile();
            if (data != null)
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        mapConfig.Read(br);
                    }
                }
            }

            return mapConfig;
        }

        public bool Save(MapConfigDataSource aMapConfig)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    aMapConfig.Write(bw);
                }
                // ToArray is taken after the writer's using block has disposed the writer, which
                // flushes it first. MemoryStream.ToArray still works on a closed stream.
                return WriteDataToFile(ms.ToArray());
            }
        }
    }
}
