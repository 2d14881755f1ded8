/*
 * Reads a five-byte tariff list record: an id, a three-byte name with NUL characters removed, and
 * a flag byte that marks the tariff manual only when it equals exactly 1.
 */
using System;
using System.IO;
using System.Text;

namespace Zaltelio.Metrology.Tariffs
{
    class TariffSummary
    {
        private byte iId;
        private string iName;
        private bool iIsManual;
        
        public byte Id { get { return iId; } }
        public string Name { get { return iName; } }
        public bool IsManual { get { return iIsManual; } }

        public TariffSummary(BinaryReader aReader, Encoding aEncoding)
        {
            iId = aReader.ReadByte();
            byte[] b = aReader.ReadBytes(3);
            byte d = aReader.ReadByte();

            iName = aEncoding.GetString(b, 0, b.Length);
            iName = iName.Replace("\0", "");

            iIsManual = d == 1;
        }
    }
}
