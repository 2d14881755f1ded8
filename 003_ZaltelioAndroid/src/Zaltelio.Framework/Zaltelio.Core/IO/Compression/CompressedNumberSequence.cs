/*
 * Encodes a list of unsigned integers by classifying its shape and writing only what that shape
 * needs to rebuild it. A statistics object reports properties such as constancy, direction and the
 * changes between neighbours. CreateHeader turns those properties into a header holding the type,
 * first number, count and byte widths, and Compress appends a change payload for the types that
 * use one. Decompress reads the header and regenerates the numbers from the first number and the
 * changes. The variants without a stored length leave the count to the caller, who must pass that
 * same count to Decompress(int, reader).
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zaltelio.Core.IO.Compression
{
   public class CompressedNumberSequence
   {
      /// <summary>
      /// Returns a standalone byte array that Decompress(byte[]) can read, because the sequence
      /// length is stored in the header.
      /// </summary>
      public static byte[] Compress(List<uint> aNumberSequence)
      {
         BufferBinaryWriter lWriter = new BufferBinaryWriter(System.Text.Encoding.UTF8);
         Compress(aNumberSequence, lWriter);
         return lWriter.ToByteArray();
      }


      /// <summary>
      /// Leaves the length out of the header, so these bytes can only be read with Decompress(int,
      /// reader) and the original count. CompressedPointSequence uses this form because its own
      /// header already stores the count.
      /// </summary>
      public static byte[] CompressWithoutLength(List<uint> aNumberSequence)
      {
         BufferBinaryWriter lWriter = new BufferBinaryWriter(System.Text.Encoding.UTF8);
         Compress(false, aNumberSequence, lWriter);
         return lWriter.ToByteArray();
      }

      public static void CompressWithoutLength(List<uint> aNumberSequence, ExtendedBinaryWriter aWriter)
      {
         bool lIncludeLength = false;
         Compress(lIncludeLength, aNumberSequence, aWriter);
      }

      public static void Compress(List<uint> aNumberSequence, ExtendedBinaryWriter aWriter)
      {
         bool lIncludeLength = true;
         Compress(lIncludeLength, aNumberSequence, aWriter);
      }

      /// <summary>
      /// Writes the header first, then a payload only when the header's change width is above zero.
      /// The decoder reads no payload for Empty, Constant or the by-1 and by-2 types.
      /// </summary>
      static void Compress(bool aStoreLength, List<uint> aNumberSequence, ExtendedBinaryWriter aWriter)
      {
         
         CompressedNumberSequenceStats lStats = new CompressedNumberSequenceStats(aNumberSequence);

         CompressedNumberSequenceHeader lHeader = CreateHeader(aNumberSequence, lStats);

         if (aStoreLength == true)
         {
            lHeader.Write(aWriter);
         }
         else
         {
            lHeader.WriteWithoutLength(aWriter);
         }

         if (lHeader.NumberOfBytesForSingleChange > 0)
         {
            // A constant step is written once: as is for ascending sequences, and as its absolute
            // value for descending ones, where the decoder subtracts it.
            if (lHeader.Type == SequenceType.AscendingByConstantValue)
            {
               uint lConstant = (uint)lStats.ConstantChangeValue;
               aWriter.WriteUInt(lConstant, lHeader.NumberOfBytesForSingleChange);
            }
            else if (lHeader.Type == SequenceType.DescendingByConstantValue)
            {
               uint lConstant = (uint)Math.Abs(lStats.ConstantChangeValue);
               aWriter.WriteUInt(lConstant, lHeader.NumberOfBytesForSingleChange);
            }
            else if (lHeader.Type == SequenceType.Fluctuating)
            {
               // The decoder reads one signed change for each number after the first, so Changes
               // must hold exactly that many entries.
               foreach (int lChange in lStats.Changes)
               {
                  aWriter.WriteInt(lChange, lHeader.NumberOfBytesForSingleChange);
               }
            }
            else
            {
               // Ascending and Descending store only the size of each change. The direction comes
               // from the type, and the decoder adds or subtracts accordingly.
               foreach (int lChange in lStats.Changes)
               {
                  uint lValue = (uint)Math.Abs(lChange);
                  aWriter.WriteUInt(lValue, lHeader.NumberOfBytesForSingleChange);
               }
            }
         }
      }

      public static List<uint> Decompress(byte[] aCompressedNumberSequence)
      {
         ExtendedBinaryReader lReader = new ExtendedBinaryReader(aCompressedNumberSequence);

         return CompressedNumberSequence.Decompress(lReader);
      }

      /// <summary>
      /// For data written without a length, the caller supplies the count that
      /// CompressWithoutLength left out.
      /// </summary>
      public static List<uint> Decompress(int aSequenceLength, ExtendedBinaryReader aReader)
      {
         CompressedNumberSequenceHeader lHeader = new CompressedNumberSequenceHeader(aSequenceLength, aReader);

         return Decompress(lHeader, aReader);
      }

      public static List<uint> Decompress(ExtendedBinaryReader aReader)
      {
         CompressedNumberSequenceHeader lHeader = new CompressedNumberSequenceHeader(aReader);

         return Decompress(lHeader, aReader);
      }

      /// <summary>
      /// Rebuilds the list from an already-read header. The reader must be positioned right after
      /// the header, where Compress placed the payload.
      /// </summary>
      static List<uint> Decompress(CompressedNumberSequenceHeader aHeader, ExtendedBinaryReader aReader)
      {
         List<uint> lNumbers = new List<uint>(aHeader.SequenceLength);

         uint lValue = 0;
         uint lSingleChange = 0;

         switch (aHeader.Type)
         {
            case SequenceType.Empty:
            {
               return lNumbers;
            }
            case SequenceType.Constant:
            {
               for (int lI = 0; lI < aHeader.SequenceLength; lI++)
               {
                  lNumbers.Add(aHeader.FirstNumber);
               }
               return lNumbers;
            }
            // Steps are implied by the type and nothing more is read: first number 5 and length 3
            // give 5, 6, 7.
            case SequenceType.AscendingBy1:
            {
               lValue = aHeader.FirstNumber;

               for (int lI = 0; lI < aHeader.SequenceLength; lI++)
               {
                  lNumbers.Add(lValue);
                  lValue = lValue + 1;
               }
               return lNumbers;
            }
            case SequenceType.DescendingBy1:
            {
               lValue = aHeader.FirstNumber;

               for (int lI = 0; lI < aHeader.SequenceLength; lI++)
               {
                  lNumbers.Add(lValue);
                  lValue = lValue - 1;
               }
               return lNumbers;
            }
            case SequenceType.AscendingBy2:
            {
               lValue = aHeader.FirstNumber;

               for (int lI = 0; lI < aHeader.SequenceLength; lI++)
               {
                  lNumbers.Add(lValue);
                  lValue = lValue + 2;
               }
               return lNumbers;
            }
            case SequenceType.DescendingBy2:
            {
               lValue = aHeader.FirstNumber;

               for (int lI = 0; lI < aHeader.SequenceLength; lI++)
               {
                  lNumbers.Add(lValue);
                  lValue = lValue - 2;
               }
               return lNumbers;
            }
            // The step is read once and added repeatedly: first number 10, step 4 and length 3
            // give 10, 14, 18.
            case SequenceType.AscendingByConstantValue:
            {
               lSingleChange = aReader.ReadUInt(aHeader.NumberOfBytesForSingleChange);
               lValue = aHeader.FirstNumber;

               lNumbers.Add(lValue);
               for (int lI = 1; lI < aHeader.SequenceLength; lI++)
               {
                  lValue = lValue + lSingleChange;
                  lNumbers.Add(lValue);
               }
               return lNumbers;
            }
            case SequenceType.DescendingByConstantValue:
            {
               lSingleChange = aReader.ReadUInt(aHeader.NumberOfBytesForSingleChange);
               lValue = aHeader.FirstNumber;

               lNumbers.Add(lValue);
               for (int lI = 1; lI < aHeader.SequenceLength; lI++)
               {
                  lValue = lValue - lSingleChange;
                  lNumbers.Add(lValue);
               }
               return lNumbers;
            }
            // Each number after the first reads its own change in NumberOfBytesForSingleChange
            // bytes: first number 10 with changes 3 and 5 gives 10, 13, 18.
            case SequenceType.Ascending:
            {
               lValue = aHeader.FirstNumber;

               lNumbers.Add(lValue);
               for (int lI = 1; lI < aHeader.SequenceLength; lI++)
               {
                  lValue += aReader.ReadUInt(aHeader.NumberOfBytesForSingleChange);
                  lNumbers.Add(lValue);
               }

               return lNumbers;
            }
            case SequenceType.Descending:
            {
               lValue = aHeader.FirstNumber;

               lNumbers.Add(lValue);
               for (int lI = 1; lI < aHeader.SequenceLength; lI++)
               {
                  lValue -= aReader.ReadUInt(aHeader.NumberOfBytesForSingleChange);
                  lNumbers.Add(lValue);
               }

               return lNumbers;
            }
            case SequenceType.Fluctuating:
            {
               lValue = aHeader.FirstNumber;

               lNumbers.Add(lValue);
               for (int lI = 1; lI < aHeader.SequenceLength; lI++)
               {
                  // The signed change is cast to uint and added; with unsigned wrap-around this
                  // subtracts when the change is negative, so 10 plus the cast of -3 gives 7.
                  int lChange = aReader.ReadInt(aHeader.NumberOfBytesForSingleChange);
                  lValue += (uint)lChange;

                  lNumbers.Add(lValue);
               }
               return lNumbers;
            }
            default:
               // Any type value not handled above, such as one read from damaged input, ends
               // decoding with NotSupportedException.
               throw new NotSupportedException("Compression type ?");
         }
      }

      /// <summary>
      /// Chooses the sequence type by testing, in order, constant, fluctuating, constant step,
      /// ascending and descending, so a sequence that matches several takes the first match. An
      /// empty list gets the parameterless header.
      /// </summary>
      static CompressedNumberSequenceHeader CreateHeader(List<uint> aNumberSequence, CompressedNumberSequenceStats stats)
      {
         if (aNumberSequence.Count < 1)
         {
            return new CompressedNumberSequenceHeader();
         }

         uint lFirstNumber = aNumberSequence[0];
         int lFirstBytesRequired = 0;

         int lCount = aNumberSequence.Count;

         lFirstBytesRequired = ExtendedBinaryIO.GetNumberOfBytesRequiredFor(lFirstNumber);

         if (stats.IsConstant == true)
         {
            return new CompressedNumberSequenceHeader(SequenceType.Constant, lFirstBytesRequired, lCount, lFirstNumber);
         }

         if (stats.IsFluctuating == true)
         {
            // The width must hold both the most negative and the most positive change so that
            // every signed change fits.
            int lBytesForChange = ExtendedBinaryIO.GetNumberOfBytesRequiredFor(stats.MaxNegativeChange, stats.MaxPositiveChange);
            return new CompressedNumberSequenceHeader(SequenceType.Fluctuating, lFirstBytesRequired, lCount, lFirstNumber, lBytesForChange);
         }

         int lConstant = 0;

         // A sequence with one repeated step stores that step once instead of one change per
         // number.
         if (stats.IsChangeValueConstant == true)
         {
            int lNumberOfBytesForSingleChange = 0;
            SequenceType lSequenceType = SequenceType.Empty;

            switch (lConstant)
            {
               case 1:
                  lSequenceType = SequenceType.AscendingBy1;
                  break;
               case 2:
                  lSequenceType = SequenceType.AscendingBy2;
                  break;
               case -1:
                  lSequenceType = SequenceType.DescendingBy1;
                  break;
               case -2:
                  lSequenceType = SequenceType.DescendingBy2;
                  break;
               default:
                  {
                     // A step of zero or more gives the ascending type and a negative step the
                     // descending type; the writer stores the absolute value in both cases.
                     if (stats.ConstantChangeValue >= 0)
                     {
                        lSequenceType = SequenceType.AscendingByConstantValue;
                        lNumberOfBytesForSingleChange = ExtendedBinaryIO.GetNumberOfBytesRequiredFor(stats.ConstantChangeValue);
                     }
                     else
                     {
                        lSequenceType = SequenceType.DescendingByConstantValue;
                        lNumberOfBytesForSingleChange = ExtendedBinaryIO.GetNumberOfBytesRequiredFor(stats.ConstantChangeValue);
                     }
                     break;
                  }
            }

            return new CompressedNumberSequenceHeader(lSequenceType, lFirstBytesRequired, lCount, lFirstNumber, lNumberOfBytesForSingleChange);
         }

         if (stats.IsAscending == true)
         {
            // The largest rise alone decides the width, because every change in an ascending
            // sequence is at most that large.
            uint lMaxPositiveChange = (uint)Math.Abs(stats.MaxPositiveChange);
            int lNumberOfBytesForSingleChange = ExtendedBinaryIO.GetNumberOfBytesRequiredFor(lMaxPositiveChange);
            return new CompressedNumberSequenceHeader(SequenceType.Ascending, lFirstBytesRequired, lCount, lFirstNumber, lNumberOfBytesForSingleChange);
         }

         if (stats.IsDescending == true)
         {
            uint lMaxNegativeChange = (uint)Math.Abs(stats.MaxNegativeChange);
            int lNumberOfBytesForSingleChange = ExtendedBinaryIO.GetNumberOfBytesRequiredFor(lMaxNegativeChange);
            return new CompressedNumberSequenceHeader(SequenceType.Descending, lFirstBytesRequired, lCount, lFirstNumber, lNumberOfBytesForSingleChange);
         }

         // Reached only when the statistics match none of the shapes tested above.
         throw new InvalidOperationException("Number sequence not processed");
      }
   }
}
