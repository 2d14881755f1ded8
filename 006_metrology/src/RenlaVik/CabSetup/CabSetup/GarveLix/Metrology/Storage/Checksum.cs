/*
 * Computes the reflected CRC-32 with polynomial 0xEDB88320 from a 256-entry table that is built on
 * first use. Crc32 applies the usual initial and final inversion. To checksum data in pieces,
 * start from 0xffffffff, call UpdateCrc32 for each piece and XOR the final value with 0xffffffff.
 */
using System;

namespace Zaltelio.Metrology.Storage
{
    /// <summary>
    /// Crc calculations.
    /// </summary>
    class Checksum
    {
        public static UInt32 UpdateCrc32(UInt32 aCrc, Byte[] aBuffer, Int32 aLength)
        {
            if (!iCrcTableComputed)
            {
                MakeCrcTable();
            }

            UInt32 crc = aCrc;

            // Only the first aLength bytes are processed, and a length larger than the buffer
            // throws.
            for (int i = 0; i < aLength; i++)
                crc = iCrcTable[(crc ^ aBuffer[i]) & 0xff] ^ (crc >> 8);

            return crc;
        }

        public static UInt32 Crc32(Byte[] aBuffer, Int32 aLength)
        {
            // An aLength of 0 returns 0xffffffff ^ 0xffffffff = 0.
            return UpdateCrc32(0xffffffff, aBuffer, aLength) ^ 0xffffffff;
        }

        static void MakeCrcTable()
        {
            for (UInt32 n = 0; n < 256; n++)
            {
                UInt32 c = n;
                // Each entry is its index shifted right eight times, XORed with the polynomial
                // whenever the bit shifted out is set.
                for (UInt32 k = 0; k < 8; k++)
                {
                    if ((c & 1) != 0)
                    {
                        c = 0xedb88320 ^ (c >> 1);
                    }
                    else
                    {
                        c = c >> 1;
                    }
                }
                iCrcTable[n] = c;
            }
            // The flag is set only after every entry is filled.
            iCrcTableComputed = true;
        }

        /// <summary>
        /// Holds the table need to speed up the crc calculation.
        /// </summary>
        private static UInt32[] iCrcTable = new UInt32[256];

        /// <summary>
        /// Indicates whether the crc table has been computed.
        /// </summary>
        private static Boolean iCrcTableComputed = false;
    }
}
