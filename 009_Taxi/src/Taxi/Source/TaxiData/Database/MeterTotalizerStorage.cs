/*
 * Stores a MeterTotalizer as the bytes from its own ToBytes and rebuilds it with
 * MeterTotalizer.FromBytes. Load returns null when no data is stored, and Delete removes the
 * stored file.
 */
using Zaltelio.Core.Protocol;
using Zaltelio.Data;
using Zaltelio.Storage;
using Zaltelio.Taxi.Data.Meter;

namespace Zaltelio.Taxi.Data.Database
{
	internal class MeterTotalizerStorage : StorageBase
    {
        public MeterTotalizerStorage()
            : base("JJJ")
        {
        }

        public MeterTotalizer Load()
        {
            byte[] data = LoadDataFromFile();
            if (data != null)
            {
                // Exceptions from FromBytes are not caught here.
                return MeterTotalizer.FromBytes(data);
            }
            
            return null;
        }

        public bool Save(MeterTotalizer aMeterTotalizer)
        {
            byte[] data = aMeterTotalizer.ToBytes();
            
            return WriteDataToFile(data);
        }
        
        public void Delete()
        {
            DeleteFile();
        }
    }
}
