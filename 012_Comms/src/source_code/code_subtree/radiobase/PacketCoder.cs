/*
 * Frames packets for the radio link. Encode writes STX, then each byte after CommsSecurity coding,
 * with a DLE before it when it equals a framing byte, then ETX and a CRC-16, high byte first.
 * Decode reverses this and returns the payload, or null on a missing STX, a truncated frame or a
 * CRC mismatch.
 */
using System;
using System.Collections.Generic;

using Zaltelio.Parameters;
using Zaltelio.Core.Protocol;

namespace Comms
{
  public class PacketCoder
  {
    private const byte STX = 0x02;
    private const byte ETX = 0x03;
    private const byte EOT = 0x04;
    private const byte DLE = 239;

    public static byte[] Encode(byte[] aPacket, CommsSecurity aSecurity)
    {
      List<byte> codedPacket = new List<byte>(aPacket.Length * 2);

      codedPacket.Add(STX);
      // Security state is reset per packet so encoder and decoder start from the same point.
      aSecurity.Reset();

      for (int index = 0; index < aPacket.Length; index++)
      {
        byte data = aSecurity.Encode(aPacket[index]);

        switch (data)
        {
          case STX:
          case ETX:
          case EOT:
          case DLE:
            codedPacket.Add(DLE);
            break;
        }

        codedPacket.Add(data);
      }

      codedPacket.Add(ETX);

      // The CRC covers STX, the escapes, the coded bytes and ETX, but not the CRC bytes
      // themselves.
      UInt16 crc = CRC.CalculateCrc16(codedPacket);

      codedPacket.Add((byte)(crc >> 8));
      codedPacket.Add((byte)(crc & 0xff)); 

      return codedPacket.ToArray();
    }

    public static byte[] Decode(byte[] aPacket, CommsSecurity aSecurity)
    {
      if (aPacket[0] == STX)
      {
        List<byte> validPacket = new List<byte>(aPacket.Length);

        UInt16 actual_crc = 0;
        // Seeded with STX and fed every later byte, DLEs and ETX included, so it covers what
        // Encode covered.
        UInt16 expected_crc = CRC.CalculateCrc16(0, STX);

        aSecurity.Reset();

        for (int i = 1; i < aPacket.Length; i++)
        {
          byte data = aPacket[i];

          expected_crc = CRC.CalculateCrc16(expected_crc, data);

          if (data == ETX)
          {
            if (i + 2 >= aPacket.Length) return null;
            // The CRC arrives high byte first, as Encode writes it; anything after it is ignored.
            byte MSB = aPacket[++i]; 
            byte LSB = aPacket[++i];

            // Calculate CRC16
            actual_crc = BitConverter.ToUInt16(
              new byte[] { LSB, MSB }, 0);

            break;
          }
          else if (data == DLE)
          {
            if (i + 1 >= aPacket.Length) return null;
            // The escaped byte is taken literally even if it equals ETX or DLE.
            data = aPacket[++i];
            expected_crc = CRC.CalculateCrc16(expected_crc, data);
          }

          validPacket.Add(aSecurity.Decode(data));
        }

        // If no ETX was seen, actual_crc stays 0, so the frame is accepted only when expected_crc
        // also happens to be 0.
        if (actual_crc == expected_crc)
        {
          return validPacket.ToArray();
        }
      }
      return null;
    }
  }
}
