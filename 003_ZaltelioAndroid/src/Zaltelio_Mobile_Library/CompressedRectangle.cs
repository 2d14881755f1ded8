/*
 * CompressedRectangleSequenceHeader stores a rectangle count as a NibbleAndUnsignedInt with a zero
 * nibble; it is either built from a count or read back from a reader.
 * CompressedNumberSequenceStats records the step between each neighbouring pair in a list of
 * unsigned values. From these steps it derives whether the sequence rises, falls, does both or
 * neither, its largest step up and down, and whether every step is equal.
 */
using System;
using System.Collections.Generic;
using Zaltelio.Core.IO;
using Zaltelio.Core.Bits;

namespace Zaltelio.Core.IO.Compression {
    class CompressedRectangleSequenceHeader {
        public CompressedRectangleSequenceHeader(int aNumberOfRectangles)
        {
            iHeader = new NibbleAndUnsignedInt(0, aNumberOfRectangles);
        }

        public CompressedRectangleSequenceHeader(ExtendedBinaryReader aReader)
        {
            iHeader = new NibbleAndUnsignedInt(aReader);
        }

        public void Write(ExtendedBinaryWriter aWriter)
        {
            iHeader.Write(aWriter);      
        }

        /// <summary>
        /// Returns the count held in the header's unsigned part; the nibble plays no role here.
        /// </summary>
        public int NumberOfRectangles
        {
            get { return (int)iHeader.UnsignedIntValue; }
        }

        NibbleAndUnsignedInt iHeader;
    }

    class CompressedNumberSequenceStats
    {
        public readonly bool IsAscending, IsDescending;

        public readonly int MaxPositiveChange, MaxNegativeChange, ConstantChangeValue;

        public readonly bool IsChangeValueConstant;

        /// <summary>
        /// True only when the sequence contains at least one rise and at least one fall.
        /// </summary>
        public bool IsFluctuating
        {
            get { return (IsAscending == true && IsDescending == true); }
        }

        /// <summary>
        /// Also true for lists of fewer than two values, where no change is recorded at all.
        /// </summary>
        public bool IsConstant
        {
            get
            {
                if (IsAscending == true)
                    return false;

                if (IsDescending == true)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Stays an empty list unless the constructor sees at least two values.
        /// </summary>
        public readonly List<int> Changes = new List<int>();

        public CompressedNumberSequenceStats(List<uint> aNumberSequence)
        {
            if (aNumberSequence.Count >= 2)
            {
                Changes = new List<int>(aNumberSequence.Count - 1);

                for (int i = 1; i < aNumberSequence.Count; i++)
                {
                    // Unsigned subtraction wraps and the cast recovers the signed step: for 10
                    // followed by 7, 7u - 10u is 0xFFFFFFFD, which casts to -3.
                    int lChange = (int)(aNumberSequence[i] - aNumberSequence[i - 1]);
                    if (lChange > 0)
                        IsAscending = true;

                    if (lChange < 0)
                        IsDescending = true;

                    // Both extremes start at zero, so MaxPositiveChange is never negative and
                    // MaxNegativeChange is never positive.
                    MaxPositiveChange = Math.Max(MaxPositiveChange, lChange);
                    MaxNegativeChange = Math.Min(MaxNegativeChange, lChange);

                    Changes.Add(lChange);
                }

                // This runs only after at least one change has been recorded, so Changes[0]
                // exists. Example: 4, 6, 8 gives changes 2, 2 and a constant change value of 2.
                IsChangeValueConstant = CheckIfChangeValueIsConstant(out ConstantChangeValue);
            }
        }

        private bool CheckIfChangeValueIsConstant(out int aValue)
        {
            aValue = 0;

            if (Changes.Count > 1)
            {
                for (int i = 1; i < Changes.Count; i++)
                {
                    if (Changes[i] != Changes[i - 1])
                        return false;
                }
            }

            aValue = Changes[0];

            return true;
        }


    }
}
