/*
 * Keeps one encrypted pulses-per-metre value for each device id in a single file. Save encrypts
 * the value with PulseEncryption, loads every stored row, replaces or appends the row for that id
 * and rewrites the whole file. Load reads all rows and decrypts the one whose id matches exactly.
 * The file holds a 16-bit row count, then for each row an 8-byte id, a 16-bit data length and that
 * many bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Zaltelio.Data;
using Zaltelio.Storage;
using Zaltelio.Taxi.Data.PulseCalibration;

namespace Zaltelio.Taxi.Data.Database
{
    public class PulseCalibrationStorage : StorageBase
    {
        /// <summary>
        /// Pairs a device id with its encrypted calibration bytes. Both fields are public and are
        /// set only by the constructor.
        /// </summary>
        public class PCRow
        {
            public ulong iId;
            public byte[] iData;

            public PCRow(ulong aId, byte[] aData)
            {
                iId = aId;
                iData = aData;
            }
        }

        public class PCRows
        {
            private List<PCRow> iRows = new List<PCRow>();

            public PCRows()
            {
            }

            /// <summary>
            /// Keeps ids unique: a row whose id is already present replaces the old row in place
            /// and keeps its position, otherwise the row is appended. Parse also adds through this
            /// method, so duplicate ids in a file collapse to the last one.
            /// </summary>
            public void Add(PCRow aRow)
            {
                for (int i = 0; i < iRows.Count; i++)
                {
                    if (iRows[i].iId == aRow.iId)
                    {
                        iRows[i] = aRow;
                        return;
                    }
                }

                iRows.Add(aRow);
            }

            public short Count
            {
                // Because Count is a short, bw.Write(aRows.Count) in ToBytes emits exactly two
                // bytes, which matches ReadInt16 in Parse.
                get { return (short)iRows.Count; }
            }

            public PCRow At(int aIndex)
            {
                return iRows[aIndex];
            }
        }

		public PulseCalibrationStorage()
            : base("LLL")
		{
        }

        /// <summary>
        /// Load the pulses per meter for a given device.
        /// </summary>
        public double Load(ulong aUniqueId)
        {
            PCRows rows = LoadAll();
            if (rows != null)
            {
                for (short index = 0; index < rows.Count; index++)
                {
                    // Do we have an exact device match?
                    if (rows.At(index).iId == aUniqueId)
                    {
                        return PulseEncryption.Decrypt(rows.At(index).iData);
                    }
                }
            }
            // Returns -1 when there is no row for this id or no readable file.
            return -1;
        }

        public bool Save(double aPulsesPerMetre, ulong aUniqueId)
        {
            // Convert the pulses into an encrypted byte array.
            byte[] data = PulseEncryption.Encrypt(aUniqueId, aPulsesPerMetre);

            // Load existing data device template, add new data to it replacing if necessary.
            PCRows rows = LoadAll();
            // When the file is missing or corrupt a new set is started, so the rewritten file then
            // holds only this device's row.
            if (rows == null)
            {
                rows = new PCRows();
            }
            rows.Add(new PCRow(aUniqueId, data));

            // Convert and save.
            byte[] allData = ToBytes(rows);
            return WriteDataToFile(allData);
        }

        private PCRows LoadAll()
        {
            byte[] allData = LoadDataFromFile();
            if (allData != null)
            {
                return Parse(allData);
            }

            return null;
        }

        private PCRows Parse(byte[] aData)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(aData))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        short nItems = br.ReadInt16();
                        PCRows rows = new PCRows();
                        for (short i = 0; i < nItems; i++)
                        {
                            ulong uniqueId = br.ReadUInt64();
                            short nData = br.ReadInt16();
                            // BinaryReader.ReadBytes returns fewer bytes at the end of the stream
                            // instead of throwing, so a truncated last row keeps short data. Only
                            // the reads of the id and the counts throw.
                            byte[] data = br.ReadBytes(nData);
                            rows.Add(new PCRow(uniqueId, data));
                        }

                        return rows;
                    }
                }
            }
            catch
            {
            }

            // Returns null for any read failure; Load treats that as no data and Save as an empty
            // set.
            return null;
        }

        private byte[] ToBytes(PCRows aRows)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    // The row count is written before the rows, matching the order Parse reads.
                    bw.Write(aRows.Count);

                    for (int i = 0; i < aRows.Count; i++)
                    {
                        bw.Write(aRows.At(i).iId);
                        bw.Write((short)aRows.At(i).iData.Length);
                        bw.Write(aRows.At(i).iData);
                    }

                    return ms.ToArray();
                }
            }
        }
    }
}
