/*
 * Splits a list of sentences into consecutive runs that each encode to at most a fixed block size,
 * writes each run as one zero-padded block, and later reads chosen sentences back by block and by
 * position within the block. CompressToFile builds a global word dictionary from all lines. A
 * CompressedFile instance then uses that dictionary with CompressedSentenceList to size and encode
 * every block, and records the index of the first sentence of each block. Every block takes
 * exactly the block size on disk, so Decompress can seek straight to block number times block
 * size. Reading needs the same encoding and global dictionary that were used when writing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Zaltelio.Core.Text;

namespace Zaltelio.Core.IO.Compression
{
   public class CompressedFile
   {
      internal const byte NOT_IN_DICTIONARY = 255;
      const int MaxItemsInLocalDictionary   = 255;
      const int MaxItemsInGlobalDictionary  = 255;

      /// <summary>
      /// Longest sentence, in characters, across all blocks written by Compress; it stays 0 until
      /// Compress runs.
      /// </summary>
      int iMaxSentenceLength;
      CompresssionDictionary iGlobalDictionary;
      Encoding iEncoding;

      public CompressedFile(CompresssionDictionary aGlobalDictionary, Encoding aEncoding)
      {
         iGlobalDictionary = aGlobalDictionary;
         iEncoding         = aEncoding;
      }

      public int MaxSentenceLength
      { 
         get
         {
            return iMaxSentenceLength;
         }
      }

      /// <summary>
      /// Measures a candidate run by encoding it, local dictionary included, into a throwaway
      /// memory stream. Each run builds its own local dictionary, so the sizes of separate runs
      /// cannot simply be added and every candidate is measured whole.
      /// </summary>
      int GetCompressedSize(List<string> aSentenceList)
      {
         MemoryStream lStream = new MemoryStream();
         ExtendedBinaryWriter lWriter = new ExtendedBinaryWriter(lStream, iEncoding);

         CompressedSentenceList lCompressedSentenceList = new CompressedSentenceList(iGlobalDictionary);
         lCompressedSentenceList.Compress(lWriter, aSentenceList);

         return (int)lStream.Length;
      }

      public int Compress(ExtendedBinaryWriter aWriter, List<string> aCompressionData, int aCompressBlockSize, ref CompressedFileIndexes compressIndexes)
      {
         int lData = 0;

         List<List<string>> lSentenceListList = new List<List<string>>();

         int lStart = 100; // Initial guess for incremental increasing insertion algorithm

         int l = 0;

         while (l < aCompressionData.Count)
         {
            string progress = string.Format("Compressed {0,6} of {1,6} ({2,4:0.0} %)", l, aCompressionData.Count, ((100.0 * l) / aCompressionData.Count)); 
            Console.WriteLine(progress);

            List<string> lStringSubSet = new List<string>();

            int lMin = 1;
            int lTryMax = lStart;
            int lCompressedSize = 0;
            // Galloping phase: doubles the trial count until the encoded run reaches the block
            // size or the data runs out. lMin holds a count known to fit, or the starting value 1.
            // Example with lStart 100: if 100 fits and 200 does not, the binary search below runs
            // between 100 and 200.
            while (true)
            {
               int lRemainder = aCompressionData.Count - l;
               lTryMax = Math.Min(lTryMax, lRemainder);

               lStringSubSet = aCompressionData.GetRange(l, lTryMax);
               lCompressedSize = GetCompressedSize(lStringSubSet);
               if (lCompressedSize >= aCompressBlockSize)
               {
                  break;
               }
               // Are we at end of array
               if (lTryMax == lRemainder) // We've reached the end of the string array
               {
                  // All remaining sentences fit, so lMin equals lTryMax and the binary search
                  // below is skipped.
                  lMin = lTryMax;
                  break;
               }
               lMin = lTryMax;
               lTryMax *= 2; // Incremental gallop algorithm
            }

            // Optimisation
            //
            // We may be very lucky and during algorithm above indentify the exactly
            // fitting sublist so may not need to perform binary search
            if (lCompressedSize == aCompressBlockSize)
            {
               lMin = lTryMax;
            }

            // Binary search for the largest count whose encoded size does not exceed the block
            // size. An exact match sets both bounds to the same value and ends the loop.
            while (lTryMax - lMin > 1)
            {
               int lMid = (lMin + lTryMax) / 2;
               lStringSubSet = aCompressionData.GetRange(l, lMid);

               lCompressedSize = GetCompressedSize(lStringSubSet);
               if (lCompressedSize > aCompressBlockSize)
               {
                  lTryMax = lMid;
               }
               else if (lCompressedSize < aCompressBlockSize)
               {
                  lMin = lMid;
               }
               else
               {
                  lMin = lTryMax = lMid;
               }
            }

            // If even a single sentence encodes larger than the block, lMin stays 1 and that one
            // sentence becomes the run.
            lStringSubSet = aCompressionData.GetRange(l, lMin);

            lSentenceListList.Add(lStringSubSet);
            
            // Records the index of the first sentence in this block, so the k-th recorded value is
            // where block k starts.
            compressIndexes.Add(l);

            l += lStringSubSet.Count;

            int lCountData = lStringSubSet.Count;
            // The next gallop uses this run's length as its first guess.
            lStart         = lCountData;
         }

         int StringsProcessed = 0;

         // Second pass: re-encodes each chosen run padded to exactly aCompressBlockSize bytes, so
         // block k lies at offset k times the block size in the output.
         foreach (List<string> lSentenceList in lSentenceListList)
         {
            StringsProcessed += lSentenceList.Count;

            CompressedSentenceList lCompressedSentenceList = new CompressedSentenceList(iGlobalDictionary);
            byte[] lCompressedData = lCompressedSentenceList.Compress(lSentenceList, aCompressBlockSize, iEncoding);

            aWriter.Write(lCompressedData);

            iMaxSentenceLength = Math.Max(iMaxSentenceLength, lCompressedSentenceList.MaxSentenceLength);
         }

         return lData;
      }


      /// <summary>
      /// Reads only the blocks that list at least one offset, decodes each such block whole, then
      /// picks sentences by their position within it. Results come in the order of aIndexes and of
      /// each block's Offsets.
      /// </summary>
      public static List<string> Decompress(string aFilename, CompressedZipFileLocations aIndexes,
                           int aCompressBlockSize, CompresssionDictionary aGlobalDictionary, Encoding aEncoding)
      {
         List<string> lStringList = new List<string>();

         using (FileStream lFileStream = new FileStream(aFilename, FileMode.Open, FileAccess.Read))
         {
            using (ExtendedBinaryReader lReader = new ExtendedBinaryReader(lFileStream))
            {
               foreach (CompressedZipFileBlockLocation lBlockLocation in aIndexes)
               {
                  if (lBlockLocation.Offsets.Count > 0)
                  {
                     // Blocks have a fixed size, so block 3 with a block size of 4096 starts at
                     // byte 12288.
                     int lReadPosition = lBlockLocation.Block * aCompressBlockSize;
                     lReader.BaseStream.Seek(lReadPosition, SeekOrigin.Begin);

                     byte[] lCompressedBlock = lReader.ReadBytes(aCompressBlockSize);
                     List<string> lData = CompressedSentenceList.Decompress(lCompressedBlock, aGlobalDictionary, aEncoding);

                     foreach (int lOffset in lBlockLocation.Offsets)
                     {
                        string lResult = lData[lOffset];
                        lStringList.Add(lResult);
                     }
                  }
               }
            }
         }

         return lStringList;
      }

      bool NotInGlobalDictionary(string aWord)
      {
         return !iGlobalDictionary.Contains(aWord);
      }


      public static int CompressToFile(string aOutputDir, List<string> aLines, Encoding aEncoding, int aBlockCompressSize)
      {
         string lGlobalDictionaryFilename = Path.Combine(aOutputDir, "Global.dat");
         string lCompressedTextFilename = Path.Combine(aOutputDir, "Data.dat");
         String lCompressedTextIndexFilename = Path.Combine(aOutputDir, "Index.dat");
         String lCompressedTextMetaDataFilename = Path.Combine(aOutputDir, "MetaData.dat");

         // The global dictionary holds at most 255 entries, is built from every line and is
         // written to Global.dat. The same dictionary must be passed to Decompress to read
         // Data.dat.
         CompresssionDictionary lGlobalDictionary = CompresssionDictionary.CreateBestDictionary(aLines, MaxItemsInGlobalDictionary);

         using (FileStream lFileStream = new FileStream(lGlobalDictionaryFilename, FileMode.Create, FileAccess.Write))
         {
            using (ExtendedBinaryWriter lWriter = new ExtendedBinaryWriter(lFileStream, aEncoding))
            {
               lGlobalDictionary.Write(lWriter);
            }
         }

         CompressedFileIndexes lIndexes = new CompressedFileIndexes();
         {
            CompressedFileMetaData lMetaData = new CompressedFileMetaData();
            lMetaData.Version = 1;
            lMetaData.CodePageId = GetCodePageId(aEncoding);
            // The ushort casts here and for MaxSentenceLength keep only the low 16 bits, so values
            // above 65535 are not stored as given.
            lMetaData.DiskBlockSize = (ushort)aBlockCompressSize;

            int lLength = 0;
            using (FileStream lFileStream = new FileStream(lCompressedTextFilename, FileMode.Create))
            {
               using (ExtendedBinaryWriter lWriter = new ExtendedBinaryWriter(lFileStream, aEncoding))
               {
                  CompressedFile lCompressedFile = new CompressedFile(lGlobalDictionary, aEncoding);

                  lLength = lCompressedFile.Compress(lWriter, aLines, aBlockCompressSize, ref lIndexes);

                  lMetaData.MaxSentenceLength = (ushort)lCompressedFile.MaxSentenceLength;
               }
            }

            Console.WriteLine("Compressed data file length = {0} (TotalBytesWritten={1})", (new FileInfo(lCompressedTextFilename)).Length, lLength);

            // The return value is the size of Data.dat, which equals the number of blocks times
            // the block size.
            int lTotalBytesWritten = (int)(new FileInfo(lCompressedTextFilename)).Length;

            lIndexes.Write(lCompressedTextIndexFilename);
            lMetaData.Save(lCompressedTextMetaDataFilename);

            return lTotalBytesWritten;
         }
      }

      /// <summary>
      /// Maps the encoding's code page to the one-byte id stored in the metadata: 1251 gives 1 and
      /// 1252 gives 2. Any other code page throws ArgumentOutOfRangeException, which stops
      /// CompressToFile after Global.dat is written but before Data.dat is created.
      /// </summary>
      private static byte GetCodePageId(Encoding aEncoding)
      {
         switch (aEncoding.CodePage)
         {
            case 1251:
               return 1;
            case 1252:
               return 2;
            default:
               throw new ArgumentOutOfRangeException("Encoding not supported: " + aEncoding.WebName);
         }
      }

   }
}
