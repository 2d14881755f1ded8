using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.GZip;
using System.IO;
using System.Net;

namespace Zaltelio.Core.IO.Compression
{
    /// <summary>
    /// Strings are stored in blocks of aCompressBlockSize bytes, each holding a string count and
    /// gzip data, so a string is found by block number and offset.
    /// </summary>
    public class CompressedZipFile
    {
        const int BestCompressionLevel = 9;
        const int IntegerByteCount = 4;

        // Static Methods

        public static void Compress(ExtendedBinaryWriter aWriter, List<String> aCompressionData, int aCompressBlockSize, ref CompressedFileIndexes compressIndexes)
        {
            // Greedy packing: strings are added one at a time and the whole pending list is
            // recompressed each time, until the output reaches the block size less the 4 bytes
            // kept for the count.
            int lCompressionIndex = 0;
            byte[] lCompressedData = null;

            List<CompressedStringBlock> lBlockOfStringsToCompress = new List<CompressedStringBlock>();
            List<String> stringsToBeCompressed = new List<string>();
            // For example, a block size of 4096 leaves 4092 bytes for compressed data.
            int lMaxBlockSize = aCompressBlockSize - IntegerByteCount;

            for (int i = 0; i < aCompressionData.Count; i++)
            {
                String lStringToBeCompressed = aCompressionData[i];
                stringsToBeCompressed.Add(lStringToBeCompressed);
                byte[] lTempCompressedData = Compress(stringsToBeCompressed);

                // Once we have a number of strings which when compressed are able to 
                // fit into a block, copy them to the block and store this blocks start
                // number to the indexes for this block
                if (lTempCompressedData.Length >= lMaxBlockSize)
                {
                    //Check if the last added string exceeds the block size whilst all 
                    //other strings fit into a block
                    if (stringsToBeCompressed.Count > 1)
                    {
                        //If so remove this string
                        stringsToBeCompressed.RemoveAt(stringsToBeCompressed.Count - 1);

                        //Make sure that we retry
                        i--;
                    }
                    else//If not the single string is too big use the oversized compression data as the block data
                    {
                        lCompressedData = lTempCompressedData;
                    }

                    // When a string was just dropped and i stepped back, lCompressedData is still
                    // the previous pass's output without it. That string then starts the next
                    // block. A lone oversized string keeps its own data.
                    lBlockOfStringsToCompress.Add(new CompressedStringBlock
                        (lCompressedData, stringsToBeCompressed.Count, lMaxBlockSize));

                    //Add an index of the start of this block
                    compressIndexes.Add(lCompressionIndex);
                    // compressIndexes gets the index of the first string in each block. Block n
                    // holds the strings from its entry up to the next entry.
                    lCompressionIndex += stringsToBeCompressed.Count;

                    //Clear the string block ready for the next blocks string
                    stringsToBeCompressed.Clear();
                }
                else//Uncompressed string size does not exceed the block boundaries
                {
                    lCompressedData = lTempCompressedData;
                }
            }

            //Add the last block of strings
            if (stringsToBeCompressed.Count > 0)
            {
                // Leftover strings under the limit form the final block. Empty input writes no
                // block and adds no index.
                lBlockOfStringsToCompress.Add(new CompressedStringBlock
                    (lCompressedData, stringsToBeCompressed.Count, lMaxBlockSize));

                //Add an index of the start of this block
                compressIndexes.Add(lCompressionIndex);
            }

            //Write the strings to the compressed file
            foreach(CompressedStringBlock lCompressedBlock in lBlockOfStringsToCompress)
            {
                lCompressedBlock.Write(aWriter);
            }
        }

        /// <summary>
        /// This loads strings from the given file using the given indexs, any index which
        /// does not refer to a valid location in the file is ignored
        /// </summary>
        /// <param name="aFilename"></param>
        /// <param name="aIndexes"></param>
        /// <returns></returns>
        public static List<String> Decompress(string aFilename, CompressedZipFileLocations aIndexes, int aCompressBlockSize)
        {
            // Sorting makes the reads move forward through the file. It reorders the caller's
            // collection.
            aIndexes.Sort();

            // Local Variables
            List<String> lReturnValue = new List<String>();

            // Go through the indexes in sequence taking advantage of the cache built up
            // in the system for this file
            using (FileStream lInputStream = new FileStream(aFilename, FileMode.Open, FileAccess.Read))
            {
                using (ExtendedBinaryReader lReader = new ExtendedBinaryReader(lInputStream))
                {
                    foreach (CompressedZipFileBlockLocation lIndex in aIndexes)
                    {
                        // Seek to the start of the block's string count
                        int lBlockStartIndex = ((lIndex.Block * aCompressBlockSize) + IntegerByteCount);
                        // For example, block 2 with a block size of 4096 has its count at byte
                        // 8192 and its data from 8196 to 12287.
                        lReader.BaseStream.Seek((lBlockStartIndex - IntegerByteCount), SeekOrigin.Begin);

                        // Read the data into a buffer and then decompress
                        byte[] lBlockIntegerData = lReader.ReadBytes(IntegerByteCount);
                        // BitConverter reads in host order. The conversion below turns the stored
                        // big-endian count into its value, swapping on little-endian hosts.
                        int lNumberOfStringInBlock = BitConverter.ToInt32(lBlockIntegerData, 0);
                        
                        // Network conversion used as Compression is done in CompressedStringBlock
                        // for byte order
                        lNumberOfStringInBlock = IPAddress.HostToNetworkOrder(lNumberOfStringInBlock);

                        lReader.BaseStream.Seek(lBlockStartIndex, SeekOrigin.Begin);
                        // Near the end of the file ReadBytes returns fewer bytes rather than
                        // throwing.
                        byte[] lData = lReader.ReadBytes(aCompressBlockSize - IntegerByteCount);
                        List<String> lUncompressedBlockStrings = new List<string>();

                        CompressedStringBlock.Decompress(lData, ref lUncompressedBlockStrings, lNumberOfStringInBlock);

                        //Add all indexes of strings that occur within a block
                        foreach (int lBlockIndex in lIndex.Offsets)
                        {
                            // Offsets are positions within the block's decoded list; an offset
                            // past its end throws.
                            String lString = lUncompressedBlockStrings[lBlockIndex];
                            lReturnValue.Add(lString);
                        }
                    }
                }
            }
            return lReturnValue;
        }

        private static byte[] Compress(List<String> aCompressionData)
        {
            MemoryStream lOutputStream = new MemoryStream();

            // Level 9 is the highest. Disposing the gzip stream writes its trailer, so ToArray
            // must come after the using block; MemoryStream.ToArray still works once the stream is
            // closed.
            using (GZipOutputStream lOutputFile = new GZipOutputStream(lOutputStream))
            {
                lOutputFile.SetLevel(BestCompressionLevel);
                ExtendedBinaryWriter lWriter = new ExtendedBinaryWriter(lOutputFile);

                foreach (String lString in aCompressionData)
                {
                    lWriter.Write(lString);
                }
            }
            return lOutputStream.ToArray();
        }
    }
}
