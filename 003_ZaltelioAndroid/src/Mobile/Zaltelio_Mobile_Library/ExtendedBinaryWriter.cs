/*
 * Extends BinaryWriter with the encoders that ExtendedBinaryReader decodes. These are fixed-width
 * big-endian integers checked against ExtendedBinaryIO's byte limits, sign-magnitude signed
 * integers, 24-bit packed points, bit fields and rectangles. BufferBinaryWriter writes into its
 * own MemoryStream and hands back the bytes, so a caller can build a section in memory and copy it
 * into another writer afterwards.
 */
using System;
using System.Text;
using System.IO;
using System.Drawing;
using Zaltelio.Core.Bits;

namespace Zaltelio.Core.IO
{
	public class ExtendedBinaryWriter : System.IO.BinaryWriter
	{
        // Constructors

		public ExtendedBinaryWriter(Stream aStream)
			: base(aStream)
		{
		}

        public ExtendedBinaryWriter(Stream aStream, Encoding aEncoding)
            : base(aStream, aEncoding)
        {
            // Only this constructor records the encoding; the one-argument constructor leaves
            // Encoding reporting the UTF-8 default.
            this.iEncoding = aEncoding;
        }

		public void WriteVariableLengthInt(int aValue)
		{
			base.Write7BitEncodedInt(aValue);
		}

        public Encoding Encoding
        {
            get { return iEncoding; }
        }

        /// <summary>
        /// BitConverter returns bytes in host order. On a little-endian host the loop starts at the
        /// most significant wanted byte, so 258 in 2 bytes is written as 0x01 0x02, which is what
        /// ReadUInt expects.
        /// </summary>
        public void WriteUInt(uint aValue, int aNumberOfBytes)
        {
            ExtendedBinaryIO.CheckUnsignedIntegerLength(aNumberOfBytes, aValue);

            byte[] lBytes = BitConverter.GetBytes(aValue);
            
            for (int i = aNumberOfBytes - 1; i >= 0; i--)
            {
                base.Write(lBytes[i]);
            }
        }

        public void WriteInt(int aValue, int aNumberOfBytes)
        {
            ExtendedBinaryIO.CheckSignedIntegerLength(aNumberOfBytes, aValue);
 
            byte[] lBytes = null;

            // Negative values are stored as their magnitude with the sign bit ORed into the first
            // byte written: -5 in 2 bytes becomes 0x80 0x05.
            if (aValue < 0)
            {
                UInt32 lUIntValue = (UInt32)Math.Abs(aValue);
                lBytes = BitConverter.GetBytes(lUIntValue);

                // Ensure the correct byte is the sign bit
                lBytes[aNumberOfBytes - 1] |= ExtendedBinaryIO.SignBit;
            }
            else
            {
                lBytes = BitConverter.GetBytes(aValue);
            }

            for (int i = aNumberOfBytes - 1; i >= 0; i--)
            {
                base.Write(lBytes[i]);
            }
        }

        // A representation of the name value baked into 3 bytes
        // Smaller numbers will give better compression - missing the number
        // and shifting by 12 can compress 2 full sized number into the 
        // 3 byte representation at the expense of high order bits in the 
        // number
        public void WritePoint24Bit(Point aPoint)
        {
            int lAbsPointX = aPoint.X;
            int lAbsPointY = aPoint.Y;

            // Each coordinate becomes a 12-bit sign-magnitude value with 0x0800 as the sign, so
            // only magnitudes up to 2047 decode back unchanged.
            if (lAbsPointX < 0)
            {
               lAbsPointX = -lAbsPointX;
               lAbsPointX |= 0x0800;
            }

            if (lAbsPointY < 0)
            {
                lAbsPointY = -lAbsPointY;
                lAbsPointY |= 0x0800;
            }

            /*
               byte 1   byte 2   byte 3
    12 11 10 9  8  7  6  5  4  3  2  1
               | |     |            | |
            */ 
            
            byte lByte1 = (byte)((lAbsPointX >> 4) & 255);
            // Mask 3840 is 0xF00, which puts bits 8 to 11 of Y into the low nibble of the middle
            // byte. Example (-5, 300): X becomes 0x805 and Y 0x12C, giving bytes 0x80, 0x51, 0x2C.
            byte lByte2 = (byte)(((lAbsPointX & 15) << 4) | ((lAbsPointY & 3840) >> 8));
            byte lByte3 = (byte)(lAbsPointY & 255);

            base.Write(lByte1);
            base.Write(lByte2);
            base.Write(lByte3);
        }

        public void Write(BitField8 aBitField)
        {
            base.Write((byte)aBitField);
        }

        /// <summary>
        /// Writes X, Y, Width and Height as little-endian Int32 values, the same order
        /// ReadRectangle reads them back.
        /// </summary>
        public void Write(Rectangle aRectangle)
        {
            base.Write(aRectangle.X);
            base.Write(aRectangle.Y);
            base.Write(aRectangle.Width);
            base.Write(aRectangle.Height);
        }

        // Data

        Encoding iEncoding = Encoding.UTF8;
	}

    /// <summary>
    /// The MemoryStream lives as long as the writer, so ToByteArray can be called at any point and
    /// returns everything written so far.
    /// </summary>
    public class BufferBinaryWriter : ExtendedBinaryWriter
    {
        // Constructors

        public BufferBinaryWriter(Encoding aEncoding)
            : base(new MemoryStream(), aEncoding)
        {
            iMemoryStream = this.BaseStream as MemoryStream;
        }

        public byte[] ToByteArray()
        {
            // Flushing first pushes any bytes the writer still buffers into the stream before
            // ToArray copies its whole contents.
            Flush();
            iMemoryStream.Flush();

            return iMemoryStream.ToArray();
        }

        // Data

        MemoryStream iMemoryStream;
    }
}
