/*
 * Stores a small value and an unsigned integer in a single byte when the integer is below 15, with
 * the small value in the high nibble and the integer in the low nibble. Larger integers put 0xF in
 * the low nibble as an escape and follow it with a 7-bit variable-length integer. The reader
 * constructor consumes exactly what Write produced.
 */
using System;
using Zaltelio.Core.Bits;

namespace Zaltelio.Core.IO
{
    public struct NibbleAndUnsignedInt
    {
        readonly byte iNibbleValue;
        readonly uint iUnsignedIntValue;

        public NibbleAndUnsignedInt(int aNibbleValue, int aUnsignedIntValue)
            :this(aNibbleValue, (uint)aUnsignedIntValue)
        {
        }

        public NibbleAndUnsignedInt(int aNibbleValue, uint aUnsignedIntValue)
        {
            // Only four bits of this value fit in the high nibble when the struct is written.
            iNibbleValue = (byte)aNibbleValue;
            iUnsignedIntValue = aUnsignedIntValue;
        }

        public NibbleAndUnsignedInt(ExtendedBinaryReader aReader)
        {
            BitField8 lBitField8 = aReader.ReadBitField8();
            iNibbleValue = lBitField8.GetValue(Nibble.High);
            iUnsignedIntValue = lBitField8.GetValue(Nibble.Low);

            // 0xF is the escape, so 15 itself always uses the extended form. For example, (2, 40)
            // is written as a byte with nibbles 2 and 0xF, followed by the varint 40.
            if (iUnsignedIntValue == 0xF)
            {
                iUnsignedIntValue = (uint)aReader.ReadVariableLengthInt();
            }
        }

        public void Write(ExtendedBinaryWriter aWriter)
        {
            // Local Variables
            BitField8 lBitField8 = new BitField8();

            // Store the node facts
            lBitField8.SetValue(Nibble.High, iNibbleValue);
            
            if (iUnsignedIntValue < 0xF)
            {
                lBitField8.SetValue(Nibble.Low, (int)iUnsignedIntValue);
                aWriter.Write(lBitField8);
            }
            else
            {
                lBitField8.SetValue(Nibble.Low, 0xF);
                aWriter.Write(lBitField8);
                aWriter.WriteVariableLengthInt((int)iUnsignedIntValue);
            }
        }

        public int NibbleValue
        {
            get { return iNibbleValue; }
        }

        public uint UnsignedIntValue
        {
            get { return iUnsignedIntValue; }
        }

        public override string ToString()
        {
            return String.Format("{0}, {1}", iNibbleValue, iUnsignedIntValue);
        }
    }
}
