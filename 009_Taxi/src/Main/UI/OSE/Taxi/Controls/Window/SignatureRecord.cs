/*
 * Serialises one signature with its id and job number for storage and upload. An unsent record
 * writes format 1, the 2-byte id, the 8-byte job number, a 4-byte length and the signature bytes.
 * Once MarkAsSent sets format 0, the same record serialises as just the 11-byte header. The
 * reading constructor expects a length and data only when the format byte is not 0.
 */
using System.IO;

namespace Zaltelio.Taxi.Data.Fare
{
    public class SignatureRecord
    {
        private const byte KFormatSent = 0;
        private const byte KFormatDefault = 1;
        
        private byte iFormat;
        private ushort iMdtId;
        private long iJobNumber;
        private byte[] iSignatureData;
        
        public long JobNumber
        {
            get
            {
                return iJobNumber;
            }
        }

        public bool Sent
        {
            get
            {
                return iFormat == KFormatSent;
            }
        }
        
        public SignatureRecord(ushort aMdtId, long aJobNumber, byte[] aSignatureData)
        {
            iFormat = KFormatDefault;
            iMdtId = aMdtId;
            iJobNumber = aJobNumber;
            iSignatureData = aSignatureData;
        }
        
        /// <summary>
        /// Any format other than 0 is read as unsent and must be followed by a length and that many
        /// bytes.
        /// </summary>
        public SignatureRecord(BinaryReader aReader)
        {
            iFormat = aReader.ReadByte();
            iMdtId = aReader.ReadUInt16();
            iJobNumber = aReader.ReadInt64();
            
            if (Sent == false)
            {
                int dataLength = aReader.ReadInt32();
                iSignatureData = aReader.ReadBytes(dataLength);
            }
        }
        
        /// <summary>
        /// Returns null, rather than throwing, when the bytes are too short or otherwise
        /// unreadable.
        /// </summary>
        public static SignatureRecord Parse(byte[] aData)
        {
            try
            {
                using (MemoryStream memoryStream = new MemoryStream(aData))
                {
                    using (BinaryReader reader = new BinaryReader(memoryStream))
                    {
                        return new SignatureRecord(reader);
                    }
                }
            }
            catch
            {
            }
            
            return null;
        }
        
        /// <summary>
        /// BinaryWriter writes little-endian values. For example, an unsent record with 100
        /// signature bytes serialises to 1+2+8+4+100 = 115 bytes, and a sent one to 11.
        /// </summary>
        public byte[] ToBytes()
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(memoryStream))
                {
                    writer.Write(iFormat);
                    writer.Write(iMdtId);
                    writer.Write(iJobNumber);

                    if (Sent == false)
                    {
                        writer.Write(iSignatureData.Length);
                        writer.Write(iSignatureData);
                    }
                }
                
                return memoryStream.ToArray();
            }
        }
        
        public void MarkAsSent()
        {
            iFormat = KFormatSent;
        }
        
        /// <summary>
        /// Identity ignores format and data, so a sent and an unsent copy of the same job match,
        /// which lets the queue replace one with the other.
        /// </summary>
        public bool Match(SignatureRecord aRecord)
        {
            return (iMdtId == aRecord.iMdtId && iJobNumber == aRecord.iJobNumber);
        }
    }
}
