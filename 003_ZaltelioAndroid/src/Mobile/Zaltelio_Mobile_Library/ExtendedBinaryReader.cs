/*
 * Adds decoders to BinaryReader for the layouts ExtendedBinaryWriter produces: big-endian unsigned
 * and sign-magnitude signed integers of one to four bytes, two 12-bit coordinates packed into
 * three bytes, a one-byte bit field, and a rectangle of four Int32 values. Each method consumes
 * exactly the bytes it decodes, so fields must be read in the order they were written.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using Zaltelio.Core.Bits;

namespace Zaltelio.Core.IO
{
	public class ExtendedBinaryReader : BinaryReader
	{
		public ExtendedBinaryReader(Stream aStream)
			: base(aStream)
		{
		}

        public ExtendedBinaryReader(Stream aStream, Encoding aEncoding)
            : base(aStream, aEncoding)
        {
        }

        public ExtendedBinaryReader(byte[] aBuffer)
            : base(new MemoryStream(aBuffer))
		{
		}

		public int ReadVariableLengthInt()
		{
			return this.Read7BitEncodedInt();
		}

		/// <summary>
		/// The first byte read is the most significant: 0x01 0x02 with a width of 2 gives 0x0102 =
		/// 258. One byte is read even when aNumberOfBytes is below 1, because the loop only adds
		/// further bytes.
		/// </summary>
		public uint ReadUInt(int aNumberOfBytes)
		{
			UInt32 lValue = ReadByte();

			for (int i = 1; i < aNumberOfBytes; i++)
			{
				lValue <<= 8;
				lValue |= ReadByte();
			}

			return lValue;
		}

		/// <summary>
		/// The first byte's top bit is a sign flag rather than two's complement: bytes 0x80 0x05
		/// with a width of 2 give -5.
		/// </summary>
		public int ReadInt(int aNumberOfBytes)
		{
			int lValue = ReadByte();

			// If the sign bit isn't set...
			if ((lValue & 0x80) == 0)
			{
				for (int i = 1; i < aNumberOfBytes; i++)
				{
					lValue <<= 8;
					lValue |= ReadByte();
				}

				return lValue;
			}
			else
			{
				lValue &= 0x7F; // Remove the sign bit from the value
				
				// Continue reading the value
				for (int i = 1; i < aNumberOfBytes; i++)
				{
					lValue <<= 8;
					lValue |= ReadByte();
				}

				return -lValue;
			}
		}

        /// <summary>
        /// In the middle byte, the high nibble holds X's low four bits and the low nibble holds Y's
        /// top four bits. Bytes 0x80 0x51 0x2C give X 0x805, whose sign bit is set, so -5, and Y
        /// 0x12C = 300.
        /// </summary>
        public Point ReadPoint24Bit()
        {
            // Local Variables
            int lX = ReadByte();
            int lYandXLower = ReadByte();
            int lYLower = ReadByte();

            int lYUpper = ((lYandXLower & 0xF0) >> 4);
            int lXLower = ((lYandXLower & 0xF)) << 8;

            int lXAbs = (lX << 4) | lYUpper;
            int lYAbs = lXLower | lYLower;

            // Get the values for the X and Y sign bits
            if ((lXAbs & 0x0800) != 0)
            {
                lXAbs &= 0x07FF;
                lXAbs = -lXAbs;
            }

            if ((lYAbs & 0x0800) != 0)
            {
                lYAbs &= 0x07FF;
                lYAbs = -lYAbs;
            }

            // Return
            return new Point(lXAbs, lYAbs);
        }

        public BitField8 ReadBitField8()
        {
            return new BitField8(ReadByte());
        }
        
        public Rectangle ReadRectangle()
        {
            // Local Variables
            Int32 x = ReadInt32();
            Int32 y = ReadInt32();
            Int32 width = ReadInt32();
            Int32 height = ReadInt32();

            return new Rectangle(x, y, width, height);
        }
	}
}
