/*
 * Answers rectangle queries against a block-structured index file. It reads block 0 through a
 * BlockReader and wraps it as an IndexBlock. That block's FindItemsIn gets the query, the same
 * reader, a depth of zero and a shared list, and it fills the list with matching item numbers. The
 * list is sorted before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Zaltelio
{
    internal class Index
    {
        private string iFilename;

        public Index(string aFilename)
        {
            iFilename = aFilename;
        }

        /// <summary>
        /// Returns a sorted list of indices of items that intersect the query rectangle.
        /// </summary>
        public List<int> FindItemsIn(Rectangle aQueryRectangle)
        {
            List<int> itemNumberList = new List<int>();

            // A missing index file is not an error: the query returns an empty list.
            if (File.Exists(iFilename))
            {
                // The stream must stay open until FindItemsIn returns, because the reader passed
                // down reads further blocks from it.
                using (FileStream stream = new FileStream(iFilename, FileMode.Open, FileAccess.Read))
                {
                    BlockReader reader = new BlockReader(stream);
                    byte[] firstBlockData = reader.ReadBlock(0);
                    IndexBlock firstBlock = new IndexBlock(firstBlockData);

                    const int depth = 0;
                    firstBlock.FindItemsIn(aQueryRectangle, reader, depth, itemNumberList);
                }

                // The returned list must be sorted
                itemNumberList.Sort();
            }
            
            return itemNumberList;
        }
    }
}
