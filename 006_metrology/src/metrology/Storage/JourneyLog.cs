/*
 * Stores journey records and binary timetable and tariff files under a "Meter" subfolder. Writes
 * are skipped when disabled, but loads are not. One JourneyLog.dat stream is either created fresh
 * for writing or opened for reading; ReadEntry returns records until null, and WriteEntry appends
 * while writing is on. Data files keep the previous copy as .bak, and loading falls back to it.
 * JourneyLogEntry defines the big-endian record: a tag byte, a 32-bit time, a payload that depends
 * on the tag, and a one-byte additive checksum. JourneyLog swallows exceptions everywhere except
 * ReadEntry.
 */
using System;
using System.IO;

using Zaltelio.Metrology.Tariffs;

namespace Zaltelio.Metrology.Storage
{
    public class JourneyLog : IDisposable
    {
        private const string KDirname = "Meter";
        private const string KTimetable = "Timetable";
        private const string KTariff = "Tariff";
        private const string KFilename = "JourneyLog";
        private const string KDataExtension = ".dat";
        private const string KBackupExtension = ".bak";

        private string iDirectory;
        private FileStream iStream;
        private bool iEnable;
        private bool iWriting;

        /// <summary>
        /// Lets the caller switch WriteEntry on or off without reopening the stream.
        /// </summary>
        public bool Writing { set { iWriting = value; } }

        public JourneyLog(string aRootFolder, bool aEnable)
        {
            iDirectory = Path.Combine(aRootFolder, KDirname);
            iEnable = aEnable;
        }


        public void SaveTimetable(byte aMeterClass, byte[] aRawData)
        {
            if (iEnable)
                SaveDataFile(KTimetable + aMeterClass.ToString(), aRawData);
        }


        public void SaveTariff(byte aTariffId, byte[] aRawData)
        {
            if (iEnable)
                SaveDataFile(KTariff + aTariffId.ToString(), aRawData);
        }


        /// <summary>
        /// Not gated by iEnable, so previously saved data loads even when the log is disabled.
        /// </summary>
        public byte[] LoadTimetable(byte aMeterClass)
        {
            return LoadDataFile(KTimetable + aMeterClass.ToString());
        }


        public byte[] LoadTariff(byte aTariffId)
        {
            return LoadDataFile(KTariff + aTariffId.ToString());
        }


        /// <summary>
        /// Open the journey log, creating a new file when writing.
        /// </summary>
        public bool Open(bool aWriting)
        {
            if (iEnable)
            {
                iWriting = aWriting;

                try
                {
                    // Create truncates any existing log; Open fails on a missing file, which is
                    // caught and gives false.
                    FileMode mode = aWriting ? FileMode.Create : FileMode.Open;
                    Directory.CreateDirectory(iDirectory);
                    iStream = File.Open(Path.Combine(iDirectory, KFilename + KDataExtension), mode);
                    return true;
                }
                catch (Exception e)
                {
                    HandleException(e);
                }
            }

            return false;
        }


        public void Close(bool aDelete)
        {
            if (iStream != null)
            {
                // The path is captured before closing, because the stream reference is discarded.
                string path = iStream.Name;

                iStream.Close();
                iStream = null;

                if (aDelete)
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch (Exception e)
                    {
                        HandleException(e);
                    }
                }
            }
        }


        /// <summary>
        /// Read the next entry, or null at the end of the log.
        /// </summary>
        public JourneyLogEntry ReadEntry()
        {
            // Returns null at the end of the file; a truncated record throws EndOfStreamException
            // and a corrupt one the checksum exception, and neither is caught here.
            if (iStream.Position < iStream.Length)
                return new JourneyLogEntry(iStream);

            return null;
        }


        public void WriteEntry(JourneyLogEntry aEntry)
        {
            // Silently does nothing when the log is not open or writing is off.
            if (iStream != null && iWriting)
            {
                try
                {
                    aEntry.Write(iStream);
                    iStream.Flush();
                }
                catch (Exception e)
                {
                    HandleException(e);
                }
            }
        }


        public void Dispose()
        {
            Close(false);
        }


        /// <summary>
        /// Save data file, keeping the previous file as a backup.
        /// </summary>
        private void SaveDataFile(string aBasename, byte[] aData)
        {
            try
            {
                string path = Path.Combine(iDirectory, aBasename + KDataExtension);
                string pathBackup = Path.Combine(iDirectory, aBasename + KBackupExtension);

                // The existing file becomes the backup and the older backup is discarded. If
                // writing the new file then fails, LoadDataFile still finds the previous data in
                // the backup.
                if (File.Exists(path))
                {
                    File.Delete(pathBackup);
                    File.Move(path, pathBackup);
                }
                else
                {
                    Directory.CreateDirectory(iDirectory);
                }

                using (FileStream stream = File.Create(path))
                {
                    JourneyLogEntry.WriteData(stream, aData);
                }
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }


        /// <summary>
        /// Load data file, falling back to the backup file.
        /// </summary>
        private byte[] LoadDataFile(string aBasename)
        {
            // Falls back when the main file is missing, throws while reading, or ReadData rejects
            // its length or checksum.
            byte[] data = TryLoadDataFile(aBasename, KDataExtension);
            if (data == null)
                data = TryLoadDataFile(aBasename, KBackupExtension);

            return data;
        }


        private byte[] TryLoadDataFile(string aBasename, string aExtension)
        {
            try
            {
                string path = Path.Combine(iDirectory, aBasename + aExtension);
                if (File.Exists(path))
                {
                    using (FileStream stream = File.OpenRead(path))
                    {
                        return JourneyLogEntry.ReadData(stream);
                    }
                }
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            return null;
        }


        private void HandleException(Exception aException)
        {
            // Errors are ignored
        }
    }


    /// <summary>
    /// One journey event: a tag, a time, and either a byte id or a 64-bit value, with ForcedTariff
    /// using both.
    /// </summary>
    public class JourneyLogEntry
    {
        public enum Tag : byte
        {
            None = 0,
            Class = 1,
            Tariff = 2,
            Distance = 3,
            Waiting = 4,
            Charging = 5,
            Extras = 6,
            ForcedTariff = 7,
            ResetTime = 8,
            Timestamp = 9,
            /// <summary>
            /// These aliases share the values of Class, ForcedTariff and Timestamp, so they
            /// serialize identically.
            /// </summary>
            Timetable = Class,
            Fixed = ForcedTariff,
            LocalTime = Timestamp,
        }

        private Tag iType;
        private int iTime;
        private byte iId;
        private UInt64 iValue;

        public Tag Type { get { return iType; } }
        public int Time { get { return iTime; } }
        public UInt64 Value { get { return iValue; } }
        public byte Id { get { return iId; } }
        /// <summary>
        /// Flag is stored as id 1 or 0 by the boolean constructor.
        /// </summary>
        public bool Flag { get { return iId != 0; } }
        /// <summary>
        /// Only the low 32 bits of the value hold the fixed price.
        /// </summary>
        public uint FixedPrice { get { return (UInt32)iValue; } }
        /// <summary>
        /// The value holds UTC ticks, as stored by the timestamp constructor.
        /// </summary>
        public DateTime Timestamp { get { return new DateTime((long)iValue, DateTimeKind.Utc); } }

        /// <summary>
        /// Constructor for logging simple change.
        /// </summary>
        public JourneyLogEntry(Tag aType, int aTime, bool aFlag)
        {
            iType = aType;
            iTime = aTime;
            iId = aFlag ? (byte)1 : (byte)0;
        }

        /// <summary>
        /// Constructor for logging byte value.
        /// </summary>
        public JourneyLogEntry(Tag aType, int aTime, byte aId)
        {
            iType = aType;
            iTime = aTime;
            iId = aId;
        }


        /// <summary>
        /// Constructor for logging long value.
        /// </summary>
        public JourneyLogEntry(Tag aType, int aTime, UInt64 aValue)
        {
            iType = aType;
            iTime = aTime;
            iValue = aValue;
        }


        /// <summary>
        /// Constructor for logging forced-tariff information.
        /// </summary>
        public JourneyLogEntry(int aTime, byte aTariff, UInt32 aFixedPrice)
        {
            iType = Tag.ForcedTariff;
            iTime = aTime;
            iId = aTariff;
            iValue = aFixedPrice;
        }
        
                       
        /// <summary>
        /// Constructor for logging timestamp information
        /// </summary>
        public JourneyLogEntry(int aTime, DateTime aUtcTime)
        {
            iType = Tag.Timestamp;
            iTime = aTime;
            iValue = (UInt64)aUtcTime.Ticks;
        }

        /// <summary>
        /// Reader.
        /// </summary>
        public JourneyLogEntry(Stream aStream)
        {
            // c accumulates the byte sum, modulo 256, of every byte read for this record.
            byte c = 0;

            iType = (Tag)ReadByte(aStream, ref c);
            iTime = (int)ReadUInt32(aStream, ref c);

            // One-byte payload for Class, Tariff, Waiting and Charging, eight bytes for Distance,
            // Extras and Timestamp, and five for ForcedTariff; other tags carry none. With the
            // tag, time and checksum, records are therefore 6, 7, 14 or 11 bytes long.
            switch (iType)
            {
                case Tag.Class:
                case Tag.Tariff:
                case Tag.Waiting:
                case Tag.Charging:
                    iId = ReadByte(aStream, ref c);
                    break;

                case Tag.Distance:
                case Tag.Extras:
                case Tag.Timestamp:
                    iValue = ReadUInt64(aStream, ref c);
                    break;

                case Tag.ForcedTariff:
                    iId = ReadByte(aStream, ref c);
                    iValue = ReadUInt32(aStream, ref c);
                    break;
            }

            byte check = 0;
            // The stored checksum goes into a separate accumulator, so it is not added to c before
            // the comparison.
            if (c != ReadByte(aStream, ref check))
                throw new Exception("JourneyLogEntry: Invalid checksum");
        }


        /// <summary>
        /// Write to the given stream.
        /// </summary>
        public void Write(Stream aStream)
        {
            byte c = 0;

            // Fields are written in exactly the order the stream constructor reads them.
            Write(aStream, (byte)iType, ref c);
            Write(aStream, (uint)iTime, ref c);
            
            switch (iType)
            {
                case Tag.Class:
                case Tag.Tariff:
                case Tag.Waiting:
                case Tag.Charging:
                    Write(aStream, iId, ref c);
                    break;

                case Tag.Distance:
                case Tag.Extras:
                case Tag.Timestamp:
                    Write(aStream, iValue, ref c);
                    break;

                case Tag.ForcedTariff:
                    Write(aStream, iId, ref c);
                    Write(aStream, FixedPrice, ref c);
                    break;
            }

            aStream.WriteByte(c);
        }
                

        /// <summary>
        /// Read binary data.
        /// </summary>
        public static byte[] ReadData(Stream aStream)
        {
            byte c = 0;
            // Layout: a two-byte big-endian length, the data bytes, then one checksum byte summing
            // the length bytes and the data. For example, data {1,2} is written as 00 02 01 02 05.
            Int32 length = ReadUInt16(aStream, ref c);
            if (length >= 0 && length <= UInt16.MaxValue)
            {
                byte[] buffer = new byte[length];
                // A single Read call that returns fewer bytes than the length makes the method
                // return null.
                if (aStream.Read(buffer, 0, length) == length)
                {
                    for (int c1 = 0; c1 < length; c1++)
                    {
                        c += buffer[c1];
                    }

                    // ReadByte returns -1 at the end of the stream, which never equals a byte
                    // checksum, so the result is null.
                    if (c == aStream.ReadByte())
                        return buffer;
                }
            }

            return null;
        }


        /// <summary>
        /// Write binary data.
        /// </summary>
        public static void WriteData(Stream aStream, byte[] aData)
        {
            byte checksum = 0;

            Int32 length = aData.Length;
            Write(aStream, (UInt16)length, ref checksum);
            aStream.Write((byte[])aData, 0, length);
            for (int i = 0; i < length; i++)
                checksum += aData[i];
            aStream.WriteByte(checksum);
        }


        /// <summary>
        /// Reading past the end throws instead of returning a value.
        /// </summary>
        private static byte ReadByte(Stream aStream, ref byte aChecksum)
        {
            int c = aStream.ReadByte();
            if (c < 0)
                throw new EndOfStreamException("JourneyLogEntry: EOF");

            aChecksum += (byte)c;

            return (byte)c;
        }


        /// <summary>
        /// Big-endian: bytes 0x01 then 0x02 give 0x0102, which is 258.
        /// </summary>
        private static UInt16 ReadUInt16(Stream aStream, ref byte aChecksum)
        {
            int c = ((int)ReadByte(aStream, ref aChecksum)) << 8;
            c += ((int)ReadByte(aStream, ref aChecksum));

            return (UInt16)c;
        }


        private static UInt32 ReadUInt32(Stream aStream, ref byte aChecksum)
        {
            int c = ((int)ReadUInt16(aStream, ref aChecksum)) << 16;
            c += ((int)ReadUInt16(aStream, ref aChecksum));

            return (UInt32)c;
        }


        private static UInt64 ReadUInt64(Stream aStream, ref byte aChecksum)
        {
            UInt64 c = ((UInt64)ReadUInt32(aStream, ref aChecksum)) << 32;
            c += (UInt64)ReadUInt32(aStream, ref aChecksum);

            return c;
        }


        /// <summary>
        /// The byte addition wraps modulo 256, matching the reader's checksum.
        /// </summary>
        private static void Write(Stream aStream, byte aByte, ref byte aChecksum)
        {
            aStream.WriteByte(aByte);
            aChecksum += aByte;
        }


        /// <summary>
        /// High byte first, mirroring ReadUInt16; the wider overloads split the same way.
        /// </summary>
        private static void Write(Stream aStream, UInt16 aValue, ref byte aChecksum)
        {
            Write(aStream, (byte)(aValue >> 8), ref aChecksum);
            Write(aStream, (byte)(aValue), ref aChecksum);
        }


        private static void Write(Stream aStream, UInt32 aValue, ref byte aChecksum)
        {
            Write(aStream, (UInt16)(aValue >> 16), ref aChecksum);
            Write(aStream, (UInt16)(aValue), ref aChecksum);
        }


        private static void Write(Stream aStream, UInt64 aValue, ref byte aChecksum)
        {
            Write(aStream, (UInt32)(aValue >> 32), ref aChecksum);
            Write(aStream, (UInt32)(aValue), ref aChecksum);
        }
    }
}
