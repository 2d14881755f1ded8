/*
 * Parses a driver query message whose flags byte says which parts follow: a question with optional
 * common responses, a photo request, and a signature request. Each part is a length-prefixed UTF-8
 * string, read in that fixed order.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zaltelio.Taxi.Data.Messages
{
    public class AutoApproveDriverQueryMessage
    {
        const byte kFlagQuestion = 0x01;
        const byte kFlagPhoto = 0x02;
        const byte kFlagSignature = 0x04;
        byte iFlags;

        public AutoApproveDriverQueryMessage(byte[] aData)
        {
            // Byte 0 is skipped and byte 1 holds the flags. With 1 byte or fewer, the flags stay 0
            // and every property stays null.
            if (aData.Length > 1)
            {
                int i = 1;
                this.iFlags = aData[i++];

                if (HasQuestion)
                {
                    Question = ReadString(aData, ref i);
                    // CommonResponses is created only when the question flag is set; otherwise it
                    // remains null.
                    CommonResponses = new List<string>();

                    if (aData.Length > i)
                    {
                        byte count = aData[i++];
                        for (byte j = 0; j < count; j++)
                        {
                            CommonResponses.Add(ReadString(aData, ref i));
                        }
                    }
                }

                if (HasPhoto)
                {
                    PhotoRequest = ReadString(aData, ref i);
                }

                if (HasSignature)
                {
                    SignatureRequest = ReadString(aData, ref i);
                }
            }
        }

        public byte Flags { get { return this.iFlags; } }
        public bool HasQuestion { get { return (this.iFlags & kFlagQuestion) != 0; } }
        public bool HasPhoto { get { return (this.iFlags & kFlagPhoto) != 0; } }
        public bool HasSignature { get { return (this.iFlags & kFlagSignature) != 0; } }

        public string Question { get; private set; }
        public List<string> CommonResponses { get; private set; }
        public string PhotoRequest { get; private set; }
        public string SignatureRequest { get; private set; }

        /// <summary>
        /// Reads a one-byte length followed by that many UTF-8 bytes. If the string would run past
        /// the end, it returns empty but still advances the offset by the length, so every later
        /// read also returns empty. Example: length byte 10 with 4 bytes left gives "", and the
        /// offset moves past the end.
        /// </summary>
        private string ReadString(byte[] aData, ref int aOffset)
        {
            string result = string.Empty;
            if (aData.Length > aOffset)
            {
                var length = aData[aOffset++];
                if (aData.Length >= aOffset + length)
                {
                    result = Encoding.UTF8.GetString(aData, aOffset, length);
                }
                aOffset += length;
            }

            return result;
        }
    }
}
