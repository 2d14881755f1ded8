/*
 * Encodes a list of points by trying two encodings and keeping whichever comes out smaller. The
 * result is marked by a header that also carries the point count. One encoding compresses all X
 * values and all Y values as two separate number sequences. The other writes the first point in
 * full and then each step to the next point as a 24-bit pair. Decompress reads the header type to
 * choose the matching layout.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using Zaltelio.Core.Bits;

namespace Zaltelio.Core.IO.Compression
{
   public class CompressedPointSequence
   {
      public static byte[] Compress(List<Point> aPointList)
      {
         BufferBinaryWriter lWriter = new BufferBinaryWriter(System.Text.Encoding.UTF8);
         Compress(aPointList, lWriter);
         return lWriter.ToByteArray();
      }


      public static void Compress(List<Point> aPointList, ExtendedBinaryWriter aWriter)
      {
         // An empty list still writes a header with count 0, which Decompress turns into an empty
         // list without reading anything further.
         if (aPointList.Count == 0)
         {
            CompressedPointSequenceHeader lHeader = new CompressedPointSequenceHeader(PointSequenceType.CombinedXY_FirstNumber1Byte, 0);
            lHeader.Write(aWriter);
            return;
         }

         //
         // Version 1 : Seperate X and Y Sequences
         byte[] lX;
         byte[] lY;
         int lSeperateXY_OutputBits = CompressAsSeparateXYSequences(aPointList, out lX, out lY);

         //
         // Version 2 : Combined X and Y Sequence
         byte[] lCombinedXY;
         int lCombinedXY_FirstNumberLength;
         int lCombinedXY_OutputBytes = CompressAsCombinedSequnce(aPointList, out lCombinedXY, out lCombinedXY_FirstNumberLength);

         // A tie, or a rejection of the combined encoding, leads to the separate encoding.
         if (lCombinedXY_OutputBytes < lSeperateXY_OutputBits)
         {
            PointSequenceType lType = PointSequenceType.CombinedXY_FirstNumber1Byte;
            // The header type records the width of the first point's coordinates, and the decoder
            // derives that width from the type. Widths other than 2 and 3 are written under the
            // 1-byte type.
            if (lCombinedXY_FirstNumberLength == 2)
            {
               lType = PointSequenceType.CombinedXY_FirstNumber2Bytes;
            }
            else if (lCombinedXY_FirstNumberLength == 3)
            {
               lType = PointSequenceType.CombinedXY_FirstNumber3Bytes;
            }

            CompressedPointSequenceHeader lHeader = new CompressedPointSequenceHeader(lType, aPointList.Count);
            lHeader.Write(aWriter);

            aWriter.Write(lCombinedXY);
         }
         else
         {
            // The count lives in this header, which is why the X and Y sequences are written
            // without their own lengths.
            CompressedPointSequenceHeader lHeader = new CompressedPointSequenceHeader(PointSequenceType.Seperate_ForceNumbersTo3Bytes, aPointList.Count);
            lHeader.Write(aWriter);

            aWriter.Write(lX);
            aWriter.Write(lY);
         }
      }


      /// <summary>
      /// Returns int.MaxValue to reject point lists whose steps are too large; otherwise returns
      /// the encoded size that is compared against the separate encoding.
      /// </summary>
      static int CompressAsCombinedSequnce(List<Point> aPointList, out byte[] aCompressedData, out int aBytesRequiredForFirstNumber)
      {
         Point lStart = aPointList[0];
         // The first coordinates are written as unsigned values, so they must not be negative.
         Trace.Assert(lStart.X >= 0);
         Trace.Assert(lStart.Y >= 0);

         int lMax = 0;

         List<Point> lDiffs = new List<Point>(aPointList.Count - 1);

         for (int lI = 1; lI < aPointList.Count; lI++)
         {
            Point lPrevious = aPointList[lI - 1];
            Point lNext     = aPointList[lI];

            int lDx = lNext.X - lPrevious.X;
            int lDy = lNext.Y - lPrevious.Y;

            Point lDiff = new Point(lDx, lDy);
            lMax        = Math.Max(lMax, Math.Abs(lDiff.X));
            lMax        = Math.Max(lMax, Math.Abs(lDiff.Y));

            // uint.MaxValue shifted right by 21 is 2047, so any step whose X or Y magnitude
            // exceeds 2047 rejects this encoding.
            if (lMax > uint.MaxValue >> 21) // 11 bits
            {
               aCompressedData = new byte[0];
               aBytesRequiredForFirstNumber = 0;

               return int.MaxValue;
            }

            lDiffs.Add(lDiff);
         }

         // Both first coordinates share one width, taken from whichever of the two is larger.
         uint lFirstNumber = (uint)Math.Max(lStart.X, lStart.Y);

         aBytesRequiredForFirstNumber = ExtendedBinaryIO.GetNumberOfBytesRequiredFor(lFirstNumber);

         BufferBinaryWriter lWriter = new BufferBinaryWriter(System.Text.Encoding.UTF8);
         lWriter.WriteUInt((uint)lStart.X, aBytesRequiredForFirstNumber);
         lWriter.WriteUInt((uint)lStart.Y, aBytesRequiredForFirstNumber);

         foreach (Point lDiff in lDiffs)
         {
            lWriter.WritePoint24Bit(lDiff);
         }

         aCompressedData = lWriter.ToByteArray();

         return aCompressedData.Length + aBytesRequiredForFirstNumber;
      }


      static int CompressAsSeparateXYSequences(List<Point> aPointList, out byte[] aCompressedX, out byte[] aCompressedY)
      {
         List<uint> lX = new List<uint>(aPointList.Count);
         List<uint> lY = new List<uint>(aPointList.Count);

         foreach (Point lPoint in aPointList)
         {
            lX.Add((uint)lPoint.X);
            lY.Add((uint)lPoint.Y);
         }

         aCompressedX = CompressedNumberSequence.CompressWithoutLength(lX);
         aCompressedY = CompressedNumberSequence.CompressWithoutLength(lY);

         return aCompressedX.Length + aCompressedY.Length;
      }


      public static List<Point> Decompress(byte[] aCompressedData)
      {
         ExtendedBinaryReader lReader = new ExtendedBinaryReader(aCompressedData);
         return Decompress(lReader);
      }

      public static List<Point> Decompress(ExtendedBinaryReader aReader)
      {
         CompressedPointSequenceHeader lHeader = new CompressedPointSequenceHeader(aReader);

         List<Point> lPointList = new List<Point>(lHeader.SequenceLength);

         if (lHeader.Type == PointSequenceType.Seperate_ForceNumbersTo3Bytes)
         {
            // Both sequences are read with the count from the point header, X first and then Y,
            // matching the order in which they were written.
            List<uint> lX = CompressedNumberSequence.Decompress(lHeader.SequenceLength, aReader);
            List<uint> lY = CompressedNumberSequence.Decompress(lHeader.SequenceLength, aReader);

            for (int lI = 0; lI < lHeader.SequenceLength; lI++)
            {
               Point lPoint = new Point((int)lX[lI], (int)lY[lI]);
               lPointList.Add(lPoint);
            }
         }
         else
         {
            if (lHeader.SequenceLength > 0)
            {
               int lX = (int)aReader.ReadUInt(lHeader.CoordinateSizeInBytes);
               int lY = (int)aReader.ReadUInt(lHeader.CoordinateSizeInBytes);
               
               lPointList.Add(new Point(lX, lY));

               for (int lI = 1; lI < lHeader.SequenceLength; lI++)
               {
                  Point lDiff = aReader.ReadPoint24Bit();
                  // Each step is added to the previous point: start (100, 50) and step (3, -2)
                  // give (103, 48).
                  lDiff.X += lPointList[lI - 1].X;
                  lDiff.Y += lPointList[lI - 1].Y;

                  lPointList.Add(lDiff);
               }
            }
         }

         return lPointList;
      }
   }
}
