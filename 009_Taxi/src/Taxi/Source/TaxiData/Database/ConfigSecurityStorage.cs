/*
 * Passes raw bytes straight through to storage. Save and Load hand the caller's bytes and the
 * aUpdate flag directly to the StorageBase file helpers without parsing, so any format or
 * validation belongs to the caller.
 */
using Zaltelio.Core.Data;
using Zaltelio.Core.Protocol;
using Zaltelio.Data;
using Zaltelio.OperatingSystems;
using Zaltelio.Storage;
using Zaltelio.Taxi.Data.Parameters;

namespace Zaltelio.Taxi.Data.Database
{
    public class ConfigSecurityStorage : StorageBase
    {
        public ConfigSecurityStorage()
            : base("DDD")
        {
        }

        public bool Save(byte[] aData, bool aUpdate)
        {
            return WriteDataToFile(aData, aUpdate);
        }

        public byte[] Load(bool aUpdate)
        {
            return LoadDataFromFile(aUpdate);
        }
    }
}
