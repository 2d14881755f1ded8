/*
 * Loads the stored bytes through StorageBase and builds a TxStatsDataSource from them, or an empty
 * source when no data is returned; Save stores the source's own serialized bytes and returns the
 * result of the base write.
 */
using Zaltelio.Taxi.Data.Diagnostics;

namespace Zaltelio.Taxi.Data.Database
{
    public class TxStatsStorage : StorageBase
    {
        public TxStatsStorage()
            : base(StorageDatabase.TxStatsFilename)
        {
        }

        public TxStatsDataSource Load()
        {
            byte[] data = LoadDataFromFile();
            if (data != null)
            {
                return new TxStatsDataSource(data);
            }

            return new TxStatsDataSource();
        }

        public bool Save(TxStatsDataSource aTxStats)
        {
            byte[] data = aTxStats.Write();
            return WriteDataToFile(data);
        }
    }
}
