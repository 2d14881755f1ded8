/*
 * Keeps gzip-compressed strings in a fixed-size byte block along with their count. Setting Data or
 * BlockSize pads or truncates the bytes, Write emits the count then the bytes, and Decompress
 * reads the strings back.
 */
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;

namespace Zaltelio.Core.IO.Compression
{
   public class CompressedStringBlock
   {
      byte[] iData;
      int iStringCount;
      int iBlockSize;



      public byte[] Data   
      { 
         get => iData;
         set => iData = iBlockSize > 0 ? PadByteArray(value, iBlockSize) : value;
      }
      public int StringCount  
      { 
         get => iStringCount; 
         set => iStringCount = value;
      }

      public int BlockSize    
      { 
         get => iBlockSize; 
         // Stores the new size first, then reshapes the existing bytes, so shrinking cuts data and
         // null data becomes all zeros.
         set => iData = PadByteArray(iData, iBlockSize = value);
      }

      public CompressedStringBlock()
      {
         iData         = null;
         iStringCount  = 0;
         iBlockSize    = 0;
      }

      public CompressedStringBlock(byte[] aData, int aStringCount, int aBlockSize)
      {
         iStringCount = aStringCount;
         iBlockSize = aBlockSize;

         // A block size of zero yields an empty array here, unlike the Data setter.
         iData = PadByteArray(aData, aBlockSize);
      }

      public void Write(ExtendedBinaryWriter aWriter)
      {
         aWriter.WriteInt(iStringCount, 4);
         // No length precedes the bytes, so a reader must already know the block size.
         aWriter.Write(iData);
      }

      public static void Decompress(byte[] aData, ref List<string> aResults, int stringCount)
      {
         using (var memoryStream = new MemoryStream(aData))
         using (var zipStream = new GZipInputStream(memoryStream))
         using (var lReader = new ExtendedBinaryReader(zipStream))
         {
            // Appends to aResults without clearing it.
            for (int l = 0; l < stringCount; l++)
            {
               string s = lReader.ReadString();
               aResults.Add(s);
            }
         }
      }

      /// <summary>
      /// Zero-fills past the input's end, so three bytes into a block of five gives those bytes
      /// plus two zeros.
      /// </summary>
      public static byte[] PadByteArray(byte[] aData, int aBlockSize)
      {
         byte[] lPadded = new byte[aBlockSize];

         for (int i = 0; i < aBlockSize; i++)
         {
            if (aData == null || i >= aData.Length)
            {
               lPadded[i] = 0;
            }
            else
            {
               lPadded[i] = aData[i];
            }
         }

         return lPadded;
      }
   }
}
