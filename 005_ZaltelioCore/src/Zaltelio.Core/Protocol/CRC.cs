/*
 * Computes the 16-bit CRC one byte at a time. The list and array overloads fold their bytes
 * through the single-byte step, so a CRC can be carried across several calls by passing the
 * previous result as aCrc.
 */
using System.Collections.Generic;

namespace Zaltelio.Core.Protocol
{
    /// <summary>
    /// The CRC-16 of the radio/base protocol, the programming link and the stored files:
    /// CRC-16/XMODEM (polynomial 0x1021, MSB first, starting from 0).
    /// </summary>
    public static class CRC
    {
        private const ushort KPolynomial = 0x1021;

        public static ushort CalculateCrc16(ushort aCrc, byte aData)
        {
            // The byte enters the top eight bits, then each of eight shifts XORs in the polynomial
            // when the top bit was set. Starting from 0, the byte 0x01 gives 0x1021.
            aCrc ^= (ushort)(aData << 8);

            for (int i = 0; i < 8; i++)
            {
                aCrc = ((aCrc & 0x8000) != 0) ? (ushort)((aCrc << 1) ^ KPolynomial) : (ushort)(aCrc << 1);
            }

            return aCrc;
        }

        public static ushort CalculateCrc16(ushort aCrc, IList<byte> aData)
        {
            foreach (byte lByte in aData)
            {
                aCrc = CalculateCrc16(aCrc, lByte);
            }

            return aCrc;
        }

        public static ushort CalculateCrc16(IList<byte> aData)
        {
            return CalculateCrc16(0, aData);
        }

        public static ushort CalculateCrc16(byte[] aData, int aLength)
        {
            ushort lCrc = 0;

            for (int i = 0; i < aLength; i++)
            {
                lCrc = CalculateCrc16(lCrc, aData[i]);
            }

            return lCrc;
        }
    }
}
