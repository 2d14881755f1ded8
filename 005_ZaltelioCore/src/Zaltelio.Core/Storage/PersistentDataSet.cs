/*
 * Keeps a growing log of byte records in one file, each stored as a four-byte length in
 * BitConverter's byte order followed by its bytes. Writers call OpenWrite, then Append any number
 * of times, then Close; each Append opens, writes and closes the file itself. Readers call
 * OpenRead, which loads the newest records into memory, and then Read by index. OpenRead also
 * reports its limit to PersistentStorage, whose Tidy later calls Truncate to cut the file down to
 * that many records.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Zaltelio.Storage
{
    /// <summary>
    /// A set of variable-length records in one file of the storage folder, oldest first.
    /// Records are appended; OpenRead takes the newest ones.
    /// </summary>
    public class PersistentDataSet
    {
        /// <summary>
        /// Static, so the file reads, appends and truncations of every set in this class run one at
        /// a time.
        /// </summary>
        private static object iFileLock = new object();

        private string iName;
        private string iPath;
        private List<byte[]> iRecords = new List<byte[]>();
        private bool iOpenForWrite;

        public PersistentDataSet(string aName)
        {
            iName = aName;
            iPath = PersistentStorage.GetPath(aName, false);
        }

        public int RecordCount
        {
            get { return iRecords.Count; }
        }

        /// <summary>
        /// Reads the newest aMaxRecords records of the set (oldest of them first).
        /// </summary>
        public bool OpenRead(int aMaxRecords)
        {
            // The limit is recorded even when the file is missing or unreadable. Clearing first
            // leaves the set empty whenever false is returned.
            PersistentStorage.SetDataSetLimit(iName, aMaxRecords);
            iRecords.Clear();

            lock (iFileLock)
            {
                if (!File.Exists(iPath))
                {
                    return false;
                }

                try
                {
                    using (FileStream stream = File.OpenRead(iPath))
                    {
                        iRecords = ReadRecords(stream);
                    }
                }
                catch (IOException)
                {
                    return false;
                }
            }

            // With ten records in the file and aMaxRecords 3, the records at file positions 7, 8
            // and 9 remain, read as indexes 0 to 2.
            if (iRecords.Count > aMaxRecords)
            {
                iRecords.RemoveRange(0, iRecords.Count - aMaxRecords);
            }
            return true;
        }

        public byte[] Read(int aIndex)
        {
            return iRecords[aIndex];
        }

        public bool OpenWrite()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(iPath));
                iOpenForWrite = true;
            }
            catch (IOException)
            {
                iOpenForWrite = false;
            }
            return iOpenForWrite;
        }

        public bool Append(byte[] aData, int aLength)
        {
            if (!iOpenForWrite)
            {
                return false;
            }

            lock (iFileLock)
            {
                try
                {
                    using (FileStream stream = new FileStream(iPath, FileMode.Append, FileAccess.Write))
                    {
                        // The length prefix goes before the data, and only the first aLength bytes
                        // of aData are stored.
                        stream.Write(BitConverter.GetBytes(aLength), 0, sizeof(int));
                        stream.Write(aData, 0, aLength);
                    }
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
            }
        }

        public void Close()
        {
            // Only clears the flag, since no file is held open between appends.
            iOpenForWrite = false;
        }

        /// <summary>
        /// Keeps only the newest aMaxRecords records in the file.
        /// </summary>
        internal void Truncate(int aMaxRecords)
        {
            lock (iFileLock)
            {
                try
                {
                    if (File.Exists(iPath))
                    {
                        using (FileStream stream = new FileStream(iPath, FileMode.Open, FileAccess.ReadWrite))
                        {
                            List<byte[]> records = ReadRecords(stream);
                            if (records.Count > aMaxRecords)
                            {
                                // The file is rewritten in place only when it holds more than
                                // aMaxRecords, and only after all its records are in memory.
                                stream.SetLength(0);
                                for (int i = records.Count - aMaxRecords; i < records.Count; i++)
                                {
                                    stream.Write(BitConverter.GetBytes(records[i].Length), 0, sizeof(int));
                                    stream.Write(records[i], 0, records[i].Length);
                                }
                            }
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static List<byte[]> ReadRecords(Stream aStream)
        {
            List<byte[]> records = new List<byte[]>();
            // The reader is not disposed, so the caller's stream stays open for Truncate to
            // rewrite.
            BinaryReader reader = new BinaryReader(aStream);

            // A record cut short (power lost while appending) ends the set
            while (aStream.Length - aStream.Position >= sizeof(int))
            {
                int length = reader.ReadInt32();
                // A negative length, a length longer than the remaining bytes, or a tail shorter
                // than four bytes stops reading. The records before that point are still returned.
                if (length < 0 || length > aStream.Length - aStream.Position)
                {
                    break;
                }
                records.Add(reader.ReadBytes(length));
            }
            return records;
        }
    }
}
