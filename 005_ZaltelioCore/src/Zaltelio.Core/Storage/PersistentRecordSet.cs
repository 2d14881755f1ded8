/*
 * Stores fixed-size records back to back in one file: record n starts at byte n times iRecordSize,
 * and the stored count is the file length divided by it, ignoring a short tail. Open(true) keeps
 * existing records. AppendRecord then writes through the held stream and trims the file once it
 * holds more than iMaxRecords.
 */
using System;
using System.IO;

namespace Zaltelio.Storage
{
    /// <summary>
    /// A set of fixed-size records in one file of the storage folder, oldest first, holding at most
    /// aMaxRecords records: appending to a full set drops its oldest record.
    /// </summary>
    public class PersistentRecordSet
    {
        private string iPath;
        private int iRecordSize;
        private int iMaxRecords;
        private FileStream iStream;

        public PersistentRecordSet(string aName, int aRecordSize, int aMaxRecords)
        {
            iPath = PersistentStorage.GetPath(aName, false);
            iRecordSize = aRecordSize;
            iMaxRecords = aMaxRecords;
        }

        public bool Open(bool aWrite)
        {
            try
            {
                if (aWrite)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(iPath));
                    iStream = new FileStream(iPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                }
                else if (File.Exists(iPath))
                {
                    iStream = File.OpenRead(iPath);
                }
            }
            catch (IOException)
            {
                iStream = null;
            }
            return iStream != null;
        }

        /// <summary>
        /// The number of records that can be read: the newest aMaxRecords of the file.
        /// </summary>
        public int RecordCount()
        {
            return (int)Math.Min(StoredCount(), iMaxRecords);
        }

        public bool ReadRecord(int aIndex, out byte[] aRecord)
        {
            aRecord = null;
            if (iStream == null || aIndex < 0 || aIndex >= RecordCount())
            {
                return false;
            }

            aRecord = new byte[iRecordSize];
            // Index 0 is the oldest readable record. With size 8, max 5 and a 56-byte file, 7
            // records are stored, 5 are readable, and index 0 starts at (7 - 5 + 0) * 8 = 16.
            iStream.Position = (StoredCount() - RecordCount() + aIndex) * iRecordSize;
            return iStream.Read(aRecord, 0, iRecordSize) == iRecordSize;
        }

        public void AppendRecord(byte[] aRecord)
        {
            byte[] record = new byte[iRecordSize];
            // A shorter record is padded with zeros, and a longer one is cut to iRecordSize.
            Array.Copy(aRecord, record, Math.Min(aRecord.Length, iRecordSize));

            long count = StoredCount();
            // Writing at count * iRecordSize overwrites any short tail after the last whole
            // record.
            iStream.Position = count * iRecordSize;
            iStream.Write(record, 0, iRecordSize);
            count++;

            if (count > iMaxRecords)
            {
                // Drop the oldest records
                byte[] kept = new byte[iMaxRecords * iRecordSize];
                // With max 5 and size 8, the sixth append gives count 6, so the last 40 bytes are
                // read from position 8 and written back as the whole file.
                iStream.Position = (count - iMaxRecords) * iRecordSize;
                iStream.ReadExactly(kept, 0, kept.Length);
                iStream.SetLength(0);
                iStream.Write(kept, 0, kept.Length);
            }
            iStream.Flush();
        }

        public void Close()
        {
            if (iStream != null)
            {
                iStream.Close();
                iStream = null;
            }
        }

        private long StoredCount()
        {
            return iStream == null ? 0 : iStream.Length / iRecordSize;
        }
    }
}
