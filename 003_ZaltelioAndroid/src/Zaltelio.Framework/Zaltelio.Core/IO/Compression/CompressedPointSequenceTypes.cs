/*
 * Packs the point sequence type and a code for extra X bits into one nibble, stores it together
 * with the point count, and unpacks both again when reading.
 */
using System;
using Zaltelio.Core.Bits;

namespace Zaltelio.Core.IO.Compression
{
   internal struct CompressedPointSequenceHeader
   {
      const byte SequenceTypeMask = 12;
      const byte ExtraBitsMask = 3;

      public enum ExtraBitsForX : byte
      {
         Plus1 = 0,
         Plus2 = 1,
         Minus1 = 2,
         Minus2 = 3
      }

      NibbleAndUnsignedInt iHeader;

      public readonly PointSequenceType Type;
      public readonly int BitsForX;
      public readonly int BitsForY;
      public readonly int CoordinateSizeInBytes;

      public readonly int SequenceLength;

      public CompressedPointSequenceHeader(PointSequenceType aType, int aSequenceLength)
      {
         Type                   = aType;
         BitsForX               = 0;
         BitsForY               = 0;
         // On the writing side the coordinate width is simply the numeric value of the type.
         CoordinateSizeInBytes  = (byte)Type;

         SequenceLength = aSequenceLength;

         BitField8 lBash = new BitField8();
         // The type goes into the two bits named LO_HI, so it must fit in two bits, values 0 to 3.
         // The extra-bits code goes into LO_LO and is always written as 0.
         lBash.SetValue(TwoBits.LO_HI, (byte)aType);
         lBash.SetValue(TwoBits.LO_LO, 0);
         int lNibble = lBash.GetValue(Nibble.Low);

         iHeader = new NibbleAndUnsignedInt(lNibble, aSequenceLength);

      }

      public void Write(ExtendedBinaryWriter aWriter)
      {
         iHeader.Write(aWriter);
      }

      public CompressedPointSequenceHeader(ExtendedBinaryReader aReader)
      {
         iHeader = new NibbleAndUnsignedInt(aReader);

         SequenceLength = (int)iHeader.UnsignedIntValue;

         BitField8 lBash = new BitField8((byte)iHeader.NibbleValue);

         Type = (PointSequenceType)lBash.GetValue(TwoBits.LO_HI);
         ExtraBitsForX lExtraBits = (ExtraBitsForX)lBash.GetValue(TwoBits.LO_LO);

         BitsForX = 0;
         BitsForY = 0;
         CoordinateSizeInBytes = 0;

         // The separate layout has no fixed coordinate width, so the width and both bit counts
         // stay 0.
         if ((byte)Type != (byte)PointSequenceType.Seperate_ForceNumbersTo3Bytes)
         {
            CoordinateSizeInBytes = (byte)Type;

            // For the combined layouts the 24 bits of a step are split between X and Y around 12
            // each. The code written as 0 means Plus1, which gives 13 bits for X and 11 for Y.
            int lTotalBits = 24;
            BitsForX = 12;
            switch (lExtraBits)
            {
               case ExtraBitsForX.Plus1:
                  BitsForX++;
                  break;
               case ExtraBitsForX.Minus1:
                  BitsForX--;
                  break;
               case ExtraBitsForX.Plus2:
                  BitsForX += 2;
                  break;
               case ExtraBitsForX.Minus2:
                  BitsForX -= 2;
                  break;
            }

            BitsForY = lTotalBits - BitsForX;
         }
      }

      public override string ToString()
      {
         return String.Format("{0} Count={1}", Type, SequenceLength);
      }
   }
}
