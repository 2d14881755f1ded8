/*
 * Handles CustomDestinationDataSource in the same way. Load reads the stored blob into the
 * caller's instance through Read, and Save writes it out through Write. When nothing is stored the
 * instance is left untouched, and no exception from a bad blob escapes Load.
 */
using System.IO;

using Zaltelio.Data;
using Zaltelio.Storage;
using Zaltelio.Taxi.Data.CustomDestinations;

namespace Zaltelio.Taxi.Data.Database
{
    public class CustomDestinationStorage : StorageBase
    {
        public CustomDestinationStorage()
            : base("FFF")
        {
        }

        public void Load(CustomDestinationDataSource aCustomDestinations)
        {
            byte[] data = LoadDataFromFile();
            if (data != null)
            {
                Parse(aCustomDestinations, data);
            }
        }

        public bool Save(CustomDestinationDataSource aCustomDestinations)
        {
            byte[] data = ToBytes(aCustomDestinations);

            return WriteDataToFile(data);
        }

        /// <summary>
        /// Returns true only when Read completes; any exception gives false, and Load discards the
        /// result.
        /// </summary>
        private bool Parse(CustomDestinationDataSource aCustomDestinations, byte[] aData)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(aData))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        aCustomDestinations.Read(br);
                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Serialises into an in-memory stream and returns its contents, so the file is written in
        /// one call with the complete buffer.
        /// </summary>
        private byte[] ToBytes(CustomDestinationDataSource aCustomDestinations)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter br = new BinaryWriter(ms))
                {
                    aCustomDestinations.Write(br);
                    return ms.ToArray();
                }
            }
        }
    }
}
