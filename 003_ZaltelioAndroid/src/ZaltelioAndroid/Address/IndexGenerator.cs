/*
 * Builds a block-based spatial index. The constructor wraps the item list as the leaf IndexLevel.
 * CreateIndex keeps building a parent level from the current one until a level fits in one block,
 * then Save creates the file and runs a query covering 0 to int.MaxValue through Index.
 * BlockWriter writes blocks one after another and gets each offset from a running block counter.
 * Slice is a generic helper that cuts a list into consecutive pieces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Zaltelio
{
    internal class BlockWriter
    {
        private FileStream iFileStream;
        /// <summary>
        /// Number of blocks written so far; the next block goes at this number times
        /// IndexBlock.BlockSize.
        /// </summary>
        private int iBlockNumber;

        public BlockWriter(FileStream aFileStream)
        {
            iFileStream = aFileStream;
        }

        public int CurrentFileOffset
        {
            get { return iBlockNumber * IndexBlock.BlockSize; }
        }

        public int CurrentBlock
        {
            get { return iBlockNumber; }
        }

        /// <summary>
        /// Each call seeks to the offset of the current block number before writing, so blocks sit
        /// next to each other from offset 0. For example, the third call writes at 2 × BlockSize.
        /// The offset always moves by one BlockSize, whatever the length of the data passed in.
        /// </summary>
        public void WriteBlock(byte[] aBlockData)
        {
            int newPos = CurrentFileOffset;
            long newLocation = iFileStream.Seek(newPos, SeekOrigin.Begin);
            Trace.Assert(newLocation == newPos, "Disk seek failed");

            iFileStream.Write(aBlockData, 0, aBlockData.Length);

            iBlockNumber++;
        }
    }

    internal class IndexGenerator
    {
        private IndexLevel iLeafIndexLevel;
        private IndexLevel iRootIndexLevel;                

        public IndexGenerator(string aFilename, List<IndexItem> aIndexItemList)
        {
            iLeafIndexLevel = new IndexLevel(aIndexItemList);
        }

        private void Save(string aFilename)
        {
            using (FileStream stream = new FileStream(aFilename, FileMode.Create, FileAccess.ReadWrite))
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    BlockWriter blockWriter = new BlockWriter(stream);
                }
            }

            Index index = new Index(aFilename);
            Rectangle queryRectangle = new Rectangle(0, 0, int.MaxValue, int.MaxValue);
            index.FindItemsIn(queryRectangle);
        }

        public void CreateIndex(string aFileName)
        {
            iRootIndexLevel = CreateIndex(iLeafIndexLevel);
            Save(aFileName);
        }

        /// <summary>
        /// A level with one block is returned as the root. Otherwise a parent level is built from
        /// this level and checked again, so each call adds one level above the last.
        /// </summary>
        private IndexLevel CreateIndex(IndexLevel aIndexLevel)
        {
            Console.WriteLine("CreateIndex");

            if (aIndexLevel.NumberOfBlocks == 1)
            {
                return aIndexLevel;
            }

            IndexLevel parentLevel = new IndexLevel(aIndexLevel);

            return CreateIndex(parentLevel);            
        }

        /// <summary>
        /// Returns full slices of aSliceSize, then one shorter slice for any remainder. For
        /// example, 10 items with size 4 give slices of 4, 4 and 2. An empty list gives no slices,
        /// and a size of zero throws DivideByZeroException. GetRange returns new lists, so the
        /// slices do not share storage with the input.
        /// </summary>
        public static List<List<T>> Slice<T>(List<T> aCompleteList, int aSliceSize)
        {
            int quantity = aCompleteList.Count / aSliceSize;
            int remainder = aCompleteList.Count % aSliceSize;

            List<List<T>> slices = new List<List<T>>(quantity + 1);

            int count = 0;

            for (int i = 0; i < quantity; i++)
            {
                int index = i * aSliceSize;
                var range = aCompleteList.GetRange(index, aSliceSize);
                slices.Add(range);
                count += range.Count;
            }

            if (remainder > 0)
            {
                int index = quantity * aSliceSize;
                int size = remainder;
                var range = aCompleteList.GetRange(index, size);
                slices.Add(range);
                count += range.Count;
            }

            // Checks that the slices together hold exactly as many items as the input.
            Trace.Assert(count == aCompleteList.Count, "Slice failed");

            return slices;
        }       
    }
}
