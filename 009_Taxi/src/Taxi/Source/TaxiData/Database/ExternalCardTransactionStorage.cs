/*
 * Stores external card transactions as records in a persistent record set and rebuilds them into a
 * data source. Load and Add each open their own set with the same name, record size and record
 * cap; the class keeps no state between calls.
 */
using Zaltelio.Core.Protocol;
using Zaltelio.Data;
using Zaltelio.Devices;
using Zaltelio.Storage;
using Zaltelio.Taxi.Data.CreditCard;

namespace Zaltelio.Taxi.Data.Database
{
    public class ExternalCardTransactionStorage
    {
        private const int KRecordSize = 64;
        private const int KMaxRecords = 100;

        public ExternalCardTransactionStorage()
        {
        }

        public ExternalCardTransactionDataSource Load()
        {
            ExternalCardTransactionDataSource items = new ExternalCardTransactionDataSource();
            PersistentRecordSet records = new PersistentRecordSet("TTT", KRecordSize, KMaxRecords);
            // If the set cannot be opened, an empty data source is returned.
            if (records.Open(false))
            {
                int recordCount = records.RecordCount();
                byte[] record;
                for (int currentRecord = 0; currentRecord < recordCount; currentRecord++)
                {
                    // A record that fails to read is skipped, and later records still load.
                    if (records.ReadRecord(currentRecord, out record))
                    {
                        ExternalCardTransaction transaction = null;
                        // If the constructor throws on a record's bytes, transaction stays null
                        // and that record is dropped.
                        try
                        {
                            transaction = new ExternalCardTransaction(record);
                        }
                        catch { }
                        if (transaction != null)
                        {
                            items.AddExisting(transaction);
                        }
                    }
                }
                records.Close();

            }   
            return items;
        }

        public bool Add(ExternalCardTransaction aTransaction)
        {
            PersistentRecordSet records = new PersistentRecordSet("TTT", KRecordSize, KMaxRecords);
            // Returns false only when the set cannot be opened.
            if (records.Open(true))
            {
                records.AppendRecord(aTransaction.ToBytes(true));
                records.Close();
                return true;
            }   
        
            return false;
        }
    }
}
