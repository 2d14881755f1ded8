/*
 * Persists a CurrentJobActionDataSource as one blob. Load fills the caller's instance through
 * ReadSettings, while Save serialises through Write, so those two methods must keep matching
 * layouts. With no stored data, Load leaves the instance untouched.
 */
using System.IO;

using Zaltelio.Data;
using Zaltelio.Storage;
using Zaltelio.Taxi.Data.CurrentJobActions;

namespace Zaltelio.Taxi.Data.Database
{
    public class CurrentJobActionStorage : StorageBase
    {
        public CurrentJobActionStorage()
            : base("EEE")
        {
        }

        public void Load(CurrentJobActionDataSource aJobActions)
        {
            byte[] data = LoadDataFromFile();
            if (data != null)
            {
                Parse(aJobActions, data);
            }
        }

        public bool Save(CurrentJobActionDataSource aJobActions)
        {
            byte[] data = ToBytes(aJobActions);
            return WriteDataToFile(data);
        }

        /// <summary>
        /// The bool result reports whether ReadSettings finished without throwing. Load ignores it,
        /// so a corrupt file is silent.
        /// </summary>
        private bool Parse(CurrentJobActionDataSource aJobActions, byte[] aData)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(aData))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        aJobActions.ReadSettings(br);
                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        private byte[] ToBytes(CurrentJobActionDataSource aCommands)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter br = new BinaryWriter(ms))
                {
                    aCommands.Write(br);
                    return ms.ToArray();
                }
            }
        }
    }
}
