/*
 * Persists a DriverMessageDataSource as a count-prefixed list of rows. Save writes a 16-bit item
 * count and then each row through DriverMessageDataRow.Write; Load reads the count and rebuilds
 * each row with DriverMessageDataRow.Read. aUpdate is forwarded to the file helpers and also
 * changes how a missing or bad file is reported: with aUpdate set the result is null, otherwise it
 * is an empty data source.
 */
using System.IO;

using Zaltelio.Data;
using Zaltelio.Storage;
using Zaltelio.Taxi.Data.DriverMessages;

namespace Zaltelio.Taxi.Data.Database
{
    public class DriverMessagesStorage : StorageBase
    {
        public DriverMessagesStorage()
            : base("GGG")
        {
        }

        public DriverMessageDataSource Load(bool aUpdate)
        {
            byte[] buffer = LoadDataFromFile(aUpdate);

            if (buffer != null)
            {
                DriverMessageDataSource list = Parse(buffer);
                if (list != null)
                {
                    return list;
                }
            }

            // Under aUpdate, returning null lets the caller tell "nothing usable stored" apart
            // from a real but empty stored list.
            if (aUpdate)
            {
                return null;
            }

            return new DriverMessageDataSource();
        }

        public bool Save(DriverMessageDataSource aDriverMessages, bool aUpdate)
        {
            byte[] data = ToBytes(aDriverMessages);

            return WriteDataToFile(data, aUpdate);
        }

        private DriverMessageDataSource Parse(byte[] aData)
        {
            try
            {
                DriverMessageDataSource items = new DriverMessageDataSource();

                using (MemoryStream ms = new MemoryStream(aData))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        // Any exception, for example from finding fewer rows than the count
                        // promises, discards the whole list instead of returning the rows read so
                        // far.
                        short itemCount = br.ReadInt16();
                        for (int itemCounter = 0; itemCounter < itemCount; itemCounter++)
                        {
                            DriverMessageDataRow row = DriverMessageDataRow.Read(br);
                            items.Add(row);
                        }
                    }
                }

                return items;
            }
            catch
            {
            }

            return null;
        }

        private byte[] ToBytes(DriverMessageDataSource aDriverMessages)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    int itemCount = aDriverMessages.Count;

                    // The count is stored in 16 bits to match ReadInt16 in Parse.
                    bw.Write((short)itemCount);

                    for (int itemCounter = 0; itemCounter < itemCount; itemCounter++)
                    {
                        DriverMessageDataRow row = aDriverMessages.At(itemCounter);
                        row.Write(bw);
                    }

                    return ms.ToArray();
                }
            }
        }
    }
}
