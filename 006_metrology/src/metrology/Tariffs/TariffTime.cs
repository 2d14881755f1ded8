/*
 * Reads a three-byte record: a little-endian UInt16 time followed by the id of the tariff that
 * applies.
 */
using System;
using System.IO;

namespace Zaltelio.Metrology.Tariffs
{
    class TariffTime
    {
        private UInt16 iTime;
        private byte iTariffId;

        public UInt16 Time { get { return this.iTime; } }
        public byte TariffId { get { return this.iTariffId; } }

        public TariffTime(BinaryReader aReader)
        {
            this.iTime = aReader.ReadUInt16();
            this.iTariffId = aReader.ReadByte();
        }
    }
}
