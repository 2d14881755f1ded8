/*
 * A byte that can be read or changed one bit at a time or by sections, each a run of bits given by
 * a BitFieldSection. The section methods shift by the section's start bit and mask with its
 * largest value.
 */
using System;

namespace Zaltelio.Core.Bits
{
    /// <summary>
    /// Eight bits held in one byte. Bit 0 is the least significant bit.
    /// </summary>
    public struct BitField8
    {
        byte iValue;

        public BitField8(byte aValue)
        {
            iValue = aValue;
        }

        public bool this[int aBit]
        {
            // A bit outside 0–7 falls outside the byte, so it reads as false.
            get { return (iValue & (1 << aBit)) != 0; }
            set
            {
                if (value)
                    iValue |= (byte)(1 << aBit);
                else
                    iValue &= (byte)~(1 << aBit);
            }
        }

        public byte GetValue(BitFieldSection aSection)
        {
            // For example, 0xA6 with the high nibble (start 4, max 15): 0xA6 >> 4 = 0xA, masked to
            // 10.
            return (byte)((iValue >> aSection.StartBit) & aSection.MaxValue);
        }

        public void SetValue(BitFieldSection aSection, int aValue)
        {
            int lMask = aSection.MaxValue << aSection.StartBit;
            // Clears the section, then ORs in the shifted value, masked; a value too wide loses
            // its high bits, so 5 in two bits stores 1.
            iValue = (byte)((iValue & ~lMask) | ((aValue << aSection.StartBit) & lMask));
        }

        public static explicit operator byte(BitField8 aBitField)
        {
            return aBitField.iValue;
        }
    }
}
