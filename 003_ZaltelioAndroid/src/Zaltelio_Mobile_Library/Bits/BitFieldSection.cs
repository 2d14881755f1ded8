using System;

namespace Zaltelio.Core.Bits
{
    /// <summary>
    /// A run of bits within a bit field: its first (lowest) bit and its number of bits.
    /// </summary>
    public class BitFieldSection
    {
        internal readonly int StartBit;
        readonly int iNumberOfBits;

        public BitFieldSection(int aStartBit, int aNumberOfBits)
        {
            StartBit = aStartBit;
            iNumberOfBits = aNumberOfBits;
        }

        public int MaxValue
        {
            get { return (1 << iNumberOfBits) - 1; }
        }
    }

    /// <summary>
    /// The two halves of a byte.
    /// </summary>
    public static class Nibble
    {
        public static readonly BitFieldSection Low = new BitFieldSection(0, 4);
        public static readonly BitFieldSection High = new BitFieldSection(4, 4);
    }

    /// <summary>
    /// The pairs of bits of the low nibble of a byte.
    /// </summary>
    public static class TwoBits
    {
        public static readonly BitFieldSection LO_LO = new BitFieldSection(0, 2);
        public static readonly BitFieldSection LO_HI = new BitFieldSection(2, 2);
    }
}
