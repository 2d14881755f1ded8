using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Zaltelio.Core.IO;
using Zaltelio.Core.IO.Compression;

namespace Zaltelio.Data.Spatial
{
    /// <summary>
    /// Generates an R-Tree in a file.
    /// The rectangles in the file must be sorted according to their coordinate positions.
    /// </summary>
    public class RTreeGenerator
    {
        private List<Rectangle> iCompleteRectangleList;

        /// <summary>
        /// Reads every rectangle in the file, sorts them, and groups them in X order, starting a
        /// new group once the compressed group exceeds the block limit.
        /// </summary>
        public RTreeGenerator(string aFilename)
        {
            // Create a list of all the rectangles in the file
            try
            {
                using (FileStream stream = new FileStream(aFilename, FileMode.Open, FileAccess.Read))
                {
                    iCompleteRectangleList = new List<Rectangle>(4000000);

                    ExtendedBinaryReader reader = new ExtendedBinaryReader(stream);

                    // The loop ends only when ReadRectangle throws EndOfStreamException, which is
                    // caught outside the using block.
                    while (true)
                    {
                        Rectangle readRectangle = reader.ReadRectangle();
                        iCompleteRectangleList.Add(readRectangle);
                    }
                }
            }
            catch (EndOfStreamException)
            {
                // End of file
            }

            // All rectangles must be sorted on a one-dimensional plane. First we choose X.
            iCompleteRectangleList.Sort(CompareX);

            // This is the maximum size, in bytes, of a group's compressed data.
            const int maxBlockSize = 4000; 

            List<Rectangle> nonCompressedRectangleList = new List<Rectangle>();
            // This holds the bounding box (union) of the rectangles in the current group.
            Rectangle keyRectangle = Rectangle.Empty;

            Rectangle rectangle = Rectangle.Empty;

            for (int rectIndex = 0; rectIndex < iCompleteRectangleList.Count; rectIndex++)
            {
                // Add the next rectangle to the current list of (non-compressed) rectangles           
                nonCompressedRectangleList.Add(iCompleteRectangleList[rectIndex]);
                // The first rectangle of a group starts the union.
                if (nonCompressedRectangleList.Count == 1)
                {
                    // This is the first rectangle
                    keyRectangle = iCompleteRectangleList[rectIndex];
                }
                else
                {
                    // Update the bounding Rectangle that combines all the rectangles
                    keyRectangle = Rectangle.Union(keyRectangle, iCompleteRectangleList[rectIndex]);
                }

                // Have too many rectangles been added....?
                // Compress the current rectangles and see if the memory requirements are still less
                // than the maximum block size.

                // Can we reduce the storage space by applying a delta (relative positions)?
                // Relative positions minimise the storage requirements (as opposed to absolute
                // positions).
                List<Rectangle> nonCompressedReletiveRectangleList = new List<Rectangle>(nonCompressedRectangleList.Count);
                for (int i = 0; i < nonCompressedRectangleList.Count; i++)
                {
                    rectangle = nonCompressedRectangleList[i];
                    // Positions are made relative to the top-left of the group's bounding box, so
                    // they are never negative. A key at (1000,2000) and a rectangle at (1050,2100)
                    // give (50,100).
                    rectangle.Offset(-keyRectangle.X, -keyRectangle.Y);
                    nonCompressedReletiveRectangleList.Add(rectangle);
                }

                // Sort relative rectangles on Y axis
                nonCompressedReletiveRectangleList.Sort(CompareY);

                // Compress rectangles
                byte[] compressedData = CompressedRectangleSequence.Compress(nonCompressedReletiveRectangleList);
            
                // The compressed data must be LESS than the maximum rectangle size
                if (compressedData.Length > maxBlockSize)                
                {
                    var msg = string.Format("*# {0,5} ==> {1,6} bytes", nonCompressedRectangleList.Count, compressedData.Length);

                    // Clear out the (non-compressed) list
                    nonCompressedRectangleList.Clear();
                    // The rectangle that made the group too large starts the next group on its
                    // own.
                    nonCompressedRectangleList.Add(iCompleteRectangleList[rectIndex]);
                    
                    keyRectangle = iCompleteRectangleList[rectIndex];
                }
            }
        }

        /// <summary>
        /// Orders by centre X, then by centre Y. Rectangles with equal centres compare as equal.
        /// </summary>
        private int CompareX(Rectangle aRectOne, Rectangle aRectTwo)
        {
            Point centreRectOne = CentreOfRectangle(aRectOne);
            Point centreRectTwo = CentreOfRectangle(aRectTwo);

            int result = centreRectOne.X.CompareTo(centreRectTwo.X);
            if (result == 0)
            {
                result = centreRectOne.Y.CompareTo(centreRectTwo.Y);
            }

            return result;
        }

        private int CompareY(Rectangle aRectOne, Rectangle aRectTwo)
        {
            Point centreRectOne = CentreOfRectangle(aRectOne);
            Point centreRectTwo = CentreOfRectangle(aRectTwo);

            int result = centreRectOne.Y.CompareTo(centreRectTwo.Y);
            if (result == 0)
            {
                result = centreRectOne.X.CompareTo(centreRectTwo.X);
            }

            return result;
        }

        /// <summary>
        /// Half the size is truncated, so a width of 5 at X 10 gives a centre X of 12.
        /// </summary>
        private Point CentreOfRectangle(Rectangle aRectangle)
        {
            int x = aRectangle.X + (aRectangle.Width / 2);
            int y = aRectangle.Y + (aRectangle.Height / 2);
            return new Point(x, y);
        }
        
        private void SortTileRecursive(List<Rectangle> aRectangleList, bool aSortByX)
        {
            if (aSortByX)
            {
                aRectangleList.Sort(CompareX);
            }
            else
            {
                aRectangleList.Sort(CompareY);
            }

            List<Rectangle> thisTile = new List<Rectangle>(iItemsPerIndexBlock);

            foreach (Rectangle rectangle in aRectangleList)
            {
                if (thisTile.Count < iItemsPerIndexBlock)
                {
                    thisTile.Add(rectangle);
                }
                else
                {
                    thisTile.Clear();
                }
            }            

        }

        private int iItemsPerIndexBlock = 400;
    }
}
