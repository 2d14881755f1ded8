/*
 * Parses a wall status packet into items, each holding a descriptor of flag bits and a list of
 * zone numbers. Items expose blocking and surging flags, a surge percentage and their zones. Parse
 * is the only way to create items.
 */
using System;
using System.IO;
using System.Collections.Generic;


namespace Zaltelio.Taxi.Data.Zones
{
    public class WallStatusItem
    {
        private const int kHighZoneFlag = 0x01;
        private const int kBlockingFlag = 0x02;
        private const int kSurgingFlag = 0x04;

        private int iDescriptor;
        private List<Int16> iZones;

        public static List<WallStatusItem> Parse(byte[] aData)
        {
            List<WallStatusItem> items = new List<WallStatusItem>();
            try
            {
                using (MemoryStream stream = new MemoryStream(aData))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // Byte 0 is read and skipped, and items follow until the stream ends.
                    byte seq = reader.ReadByte();
                    while (stream.Position < stream.Length)
                    {
                        int desc = (int)reader.ReadByte();
                        if ((desc & kSurgingFlag) != 0)
                        {
                            // Only surging items carry a second descriptor byte, which becomes
                            // bits 8 and up. For example, bytes 0x54 and 0x01 give descriptor
                            // 0x154.
                            desc |= ((int)reader.ReadByte()) << 8;
                        }
                        List<Int16> zones = new List<Int16>();
                        int count = (int)reader.ReadByte();
                        // With the high-zone flag, each zone byte is offset by 256, so byte 0x05
                        // gives zone 261.
                        int add = (desc & kHighZoneFlag) != 0 ? 0x0100 : 0x0000;
                        // A count larger than the bytes left is clamped, so a short last item
                        // keeps the zones that are present.
                        if (count > stream.Length - stream.Position)
                        {
                            count = (int)(stream.Length - stream.Position);
                        }
                        for (int i = 0; i < count; i++)
                        {
                            Int16 zone = (Int16)(add + reader.ReadByte());
                            zones.Add(zone);
                        }
                        items.Add(new WallStatusItem(desc, zones));
                    }
                }
            }
            catch (Exception)
            {
            }
            // Data that ends partway through an item throws inside the try. The exception is
            // swallowed, and the items already parsed are returned.
            return items;
        }

        /// <summary>Construct based with a descriptor</summary>
        private WallStatusItem(int aDescriptor, List<Int16> aZones)
        {
            iDescriptor = aDescriptor;
            iZones = aZones;
        }

        /// <summary>Determine if points are blocking in the identified zones</summary>
        public Boolean Blocking
        {
            get { return (iDescriptor & kBlockingFlag) != 0; }
        }

        /// <summary>Determine if points are surging in the identified zones</summary>
        public Boolean Surging
        {
            get { return (iDescriptor & kSurgingFlag) != 0; }
        }

        /// <summary>The surge percentage</summary>
        public int SurgePercentage
        {
            // Bits 4 and up of the descriptor, so 0x154 gives 0x15, which is 21.
            get { return iDescriptor >> 4; }
        }

        /// <summary>Get a list of surging zones</summary>
        public List<Int16> Zones
        {
            get { return iZones; }
        }
    }
}
