/*
 * Reassembles a message sent as several packets. Byte 1 of each packet is a message sequence and
 * byte 2 is its index, with the top bit marking the last packet; bytes from offset 3 are payload.
 * ProcessPacket stores each packet by index. Once the last index and every index before it are
 * present, it returns the joined payload and resets; otherwise it returns null.
 */
using System;
using System.Collections.Generic;

namespace Zaltelio.Taxi.Data.Zones
{
    /// <summary>Reassemble data split over multiple packets</summary>
    class ZoneDataReceiver
    {
        private List<byte[]> iPackets = new List<byte[]>();
        private int iLast = -1;
        private byte iSequence = 0;

        /// <summary>Constructor</summary>
        public ZoneDataReceiver()
        {
        }

        /// <summary>Determine if all packets have been received and return reassembled data array if so</summary>
        public byte[] ProcessPacket(byte[] aData)
        {
            if (aData.Length > 2)
            {
                byte seq = aData[1];
                byte num = aData[2];
                // A new sequence value discards any partial message.
                if (iSequence != seq)
                {
                    Reset();
                    iSequence = seq;
                }
                if ((num & 0x80) != 0)
                {
                    num &= 0x7F;
                    iLast = (int)num;
                }
                // Packets may arrive in any order. The list is padded with nulls up to the index,
                // and a repeated index replaces the earlier packet.
                while (iPackets.Count <= num)
                {
                    iPackets.Add(null);
                }
                iPackets[(int)num] = aData;
                if (iLast >= 0)
                {
                    int count = 0;
                    for (int i = 0; i <= iLast; i++)
                    {
                        if (iPackets[i] == null)
                        {
                            return null;
                        }
                        // For example, indexes 0 and 0x81 arriving as 10 and 8 bytes give 7 + 5 =
                        // 12 payload bytes.
                        count += iPackets[i].Length - 3;
                    }
                    byte[] data = new byte[count];
                    int pos = 0;
                    for (int i = 0; i <= iLast; i++)
                    {
                        int size = iPackets[i].Length - 3;
                        Buffer.BlockCopy(iPackets[i], 3, data, pos, size);
                        pos += size;
                    }
                    Reset();
                    return data;
                }
            }
            return null;
        }

        private void Reset()
        {
            iPackets.Clear();
            iLast = -1;
        }
    }
}
