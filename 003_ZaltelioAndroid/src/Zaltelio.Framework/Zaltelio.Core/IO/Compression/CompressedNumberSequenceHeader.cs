/*
 * Packs and unpacks the header that starts a compressed number sequence. A header is built either
 * from values or by reading one from an ExtendedBinaryReader, and the same private Write lays it
 * out. Write puts the length in the stream, but WriteWithoutLength leaves it out. A header written
 * without its length must be read with the constructor that takes the length, or the reader would
 * take the first-number bytes as the length.
 */
using System;
using Zaltelio.Core.Bits;

namespace Zaltelio.Core.IO.Compression
{
    /// <summary>
    /// Header of a compressed number sequence: one byte (type in the high nibble, bytes of the
    /// first number and of a single change less one in the low nibble's two pairs of bits),
    /// the length as a variable length int (unless the caller keeps it), then the first number.
    /// </summary>
    public struct CompressedNumberSequenceHeader
    {
        public readonly SequenceType Type;
        public readonly int SequenceLength;
        public readonly uint FirstNumber;
        public readonly int NumberOfBytesForSingleChange;
        readonly int iFirstNumberBytes;

        /// <summary>
        /// For sequence types that store no change size; it is left at 0.
        /// </summary>
        public CompressedNumberSequenceHeader(SequenceType aType, int aFirstNumberBytes, int aSequenceLength, uint aFirstNumber)
            : this(aType, aFirstNumberBytes, aSequenceLength, aFirstNumber, 0)
        {
        }

        public CompressedNumberSequenceHeader(SequenceType aType, int aFirstNumberBytes, int aSequenceLength, uint aFirstNumber, int aNumberOfBytesForSingleChange)
        {
            Type = aType;
            iFirstNumberBytes = aFirstNumberBytes;
            SequenceLength = aSequenceLength;
            FirstNumber = aFirstNumber;
            NumberOfBytesForSingleChange = aNumberOfBytesForSingleChange;
        }

        public CompressedNumberSequenceHeader(int aSequenceLength, ExtendedBinaryReader aReader)
            : this(aReader, aSequenceLength)
        {
        }

        public CompressedNumberSequenceHeader(ExtendedBinaryReader aReader)
            : this(aReader, -1)
        {
        }

        /// <summary>
        /// A negative length, as the public reader constructor passes (-1), means the length is
        /// read from the stream.
        /// </summary>
        CompressedNumberSequenceHeader(ExtendedBinaryReader aReader, int aSequenceLength)
        {
            BitField8 lBits = aReader.ReadBitField8();
            Type = (SequenceType)lBits.GetValue(Nibble.High);
            // Stored as the count less one, so 1 to 4 bytes fit in two bits; 3 bytes is stored as
            // 2 and read back as 3.
            iFirstNumberBytes = lBits.GetValue(TwoBits.LO_HI) + 1;
            // Only AscendingByConstantValue and the types after it use the change-size bits; for
            // the others they are ignored and the size is 0.
            NumberOfBytesForSingleChange = HasChanges(Type) ? lBits.GetValue(TwoBits.LO_LO) + 1 : 0;

            SequenceLength = (aSequenceLength < 0) ? aReader.ReadVariableLengthInt() : aSequenceLength;
            // An Empty sequence has no first number in the stream, so none is read and 0 is used.
            FirstNumber = (Type == SequenceType.Empty) ? 0 : aReader.ReadUInt(iFirstNumberBytes);
        }

        public void Write(ExtendedBinaryWriter aWriter)
        {
            Write(aWriter, true);
        }

        public void WriteWithoutLength(ExtendedBinaryWriter aWriter)
        {
            Write(aWriter, false);
        }

        void Write(ExtendedBinaryWriter aWriter, bool aIncludeLength)
        {
            BitField8 lBits = new BitField8();
            lBits.SetValue(Nibble.High, (int)Type);
            // Math.Max keeps a zero count from being written as -1; only 1 to 4 bytes round-trip,
            // as SetValue masks each value to two bits.
            lBits.SetValue(TwoBits.LO_HI, Math.Max(iFirstNumberBytes - 1, 0));
            // The four-argument constructor leaves this at 0, so it goes out as 0.
            lBits.SetValue(TwoBits.LO_LO, Math.Max(NumberOfBytesForSingleChange - 1, 0));
            aWriter.Write(lBits);

            if (aIncludeLength)
                aWriter.WriteVariableLengthInt(SequenceLength);

            // Mirrors the read: an Empty sequence writes no first number.
            if (Type != SequenceType.Empty)
                aWriter.WriteUInt(FirstNumber, iFirstNumberBytes);
        }

        static bool HasChanges(SequenceType aType)
        {
            return aType >= SequenceType.AscendingByConstantValue;
        }
    }
}
