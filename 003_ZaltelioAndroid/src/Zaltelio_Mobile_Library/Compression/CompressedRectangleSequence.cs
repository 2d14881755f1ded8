/*
 * Serialises a list of rectangles as two point sequences through CompressedPointSequence. All the
 * locations come first, then all the sizes, each size stored as a (Width, Height) point. The
 * byte-array overload runs the same encoding into a UTF-8 BufferBinaryWriter and returns its
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zaltelio.Core.IO;
using System.Drawing;
using Zaltelio.Core.Bits;

namespace Zaltelio.Core.IO.Compression
{
    public class CompressedRectangleSequence
    {
        // Public Static Methods

        public static byte[] Compress(List<Rectangle> aRectangleList)
        {
            BufferBinaryWriter lBufferWriter = new BufferBinaryWriter(Encoding.UTF8);
            Compress(aRectangleList, lBufferWriter);
            return lBufferWriter.ToByteArray();
        }

        public static void Compress(List<Rectangle> aRectangleList, ExtendedBinaryWriter aWriter)
        {
            CompressedRectangleSequenceHeader lHeader = new CompressedRectangleSequenceHeader(aRectangleList.Count);

            // Write down the raw co-orindates of the rectangle
            List<Point> lLocationCoordinates = new List<Point>(aRectangleList.Count);
            List<Point> lSizeCoordinates = new List<Point>(aRectangleList.Count);

            foreach (Rectangle lRectangle in aRectangleList)
            {
                lLocationCoordinates.Add(lRectangle.Location);
                Point lSizeCoordinate = new Point(lRectangle.Size.Width, lRectangle.Size.Height);
                lSizeCoordinates.Add(lSizeCoordinate);
            }

            // Locations are written before sizes, so a reader must decode the two sequences in
            // that order and pair them by position.
            CompressedPointSequence.Compress(lLocationCoordinates, aWriter);
            CompressedPointSequence.Compress(lSizeCoordinates, aWriter);
        }
    }
}
