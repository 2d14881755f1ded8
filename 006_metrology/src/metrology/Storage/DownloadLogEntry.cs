/*
 * Represents one download log entry and reads or writes it in a tagged binary form. Each entry
 * stores the tag byte and the minute count, then only the fields its tag uses, then a fixed check
 * byte that the reading constructor verifies. Write and the BinaryReader constructor must keep the
 * same per-tag layout.
 */
using System;
using System.IO;

namespace Zaltelio.Metrology.Storage
{
    public class DownloadLogEntry
    {
        public enum Tag: byte
        {
            SoftwareUpdate,
            Calibration,
            Timetable,
            Tariff,
            /// <summary>
            /// These aliases share values with existing tags, so a DllVersion entry is written and
            /// read exactly as a SoftwareUpdate entry.
            /// </summary>
            DllVersion = SoftwareUpdate,
            Class = Timetable
        }

        public DownloadLogEntry(Tag aTag, DateTime aDate, string aInfo, UInt32 aCrc, Byte aId)
        {
            iTag = aTag;
            iMinutes = TimeConverter.ToMinutes(aDate);
            iInfo = aInfo;
            iCrc = aCrc;
            iId = aId;
        }

        public DownloadLogEntry(BinaryReader reader)
        {
            iTag = (Tag)reader.ReadByte();
            iMinutes = reader.ReadUInt32();
            // A tag outside the four cases reads no payload, so the next byte read is taken as the
            // check byte.
            switch (iTag)
            {
                case Tag.SoftwareUpdate:
                    iInfo = reader.ReadString();
                    iCrc = reader.ReadUInt32();
                    break;
                case Tag.Calibration:
                    iInfo = reader.ReadString();
                    break;
                case Tag.Timetable:
                    iCrc = reader.ReadUInt32();
                    iId = reader.ReadByte();
                    break;
                case Tag.Tariff:
                    iInfo = reader.ReadString();
                    iCrc = reader.ReadUInt32();
                    iId = reader.ReadByte();
                    break;
            }
            byte check = reader.ReadByte();
            if (KCheckByte != check)
            {
                // Thrown when the byte after the payload is not 165, which also catches a reader
                // that has drifted out of step with the writer.
                throw new Exception("Corrupt download log");
            }
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write((byte)iTag);
            writer.Write(iMinutes);
            // Fields the tag does not use are not stored; for example a Timetable entry drops its
            // info string, which is null after reading back.
            switch (iTag)
            {
                case Tag.SoftwareUpdate:
                    writer.Write(iInfo);
                    writer.Write(iCrc);
                    break;
                case Tag.Calibration:
                    writer.Write(iInfo);
                    break;
                case Tag.Timetable:
                    writer.Write(iCrc);
                    writer.Write(iId);
                    break;
                case Tag.Tariff:
                    writer.Write(iInfo);
                    writer.Write(iCrc);
                    writer.Write(iId);
                    break;
            }
            writer.Write(KCheckByte);
        }

        public bool Match(DownloadLogEntry aEntry)
        {
            // Entries with the same tag always match, except Tariff entries, which also need equal
            // IDs.
            return 
                iTag == aEntry.iTag &&
                (iTag != Tag.Tariff || iId == aEntry.iId);
        }

        public Tag EntryTag
        {
            get {return iTag;}
        }

        public DateTime Date
        {
            get
            {
                return TimeConverter.FromMinutes(iMinutes);
            }
        }

        public string Info
        {
            get { return iInfo; }
        }

        public UInt32 Crc
        {
            get { return iCrc; }
        }

        public Byte Id
        {
            get { return iId; }
        }
        const byte KCheckByte = 165;
        private Tag iTag;
        private UInt32 iMinutes;
        private string iInfo;
        private UInt32 iCrc;
        private Byte iId;
    }
}
