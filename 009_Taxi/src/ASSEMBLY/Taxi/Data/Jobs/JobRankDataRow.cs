/*
 * Represents a rank job row that carries only a pickup location. Parse reads that point from a
 * reader, and CreateMessage serialises it with a two-byte fixed prefix.
 */
using System.IO;
using Zaltelio.Core.Gps;

namespace Zaltelio.Taxi.Data.Jobs
{
    internal class JobRankDataRow : JobBinaryDataRow
    {
        public JobRankDataRow(MapPoint aPickup)
            : base(aPickup)
        {
        }

        public static JobRankDataRow Parse(BinaryReader aReader)
        {
            MapPoint sendLocation = ParseMapPoint(aReader);
            return new JobRankDataRow(sendLocation);
        }

        public byte[] CreateMessage()
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write((byte)0x01);
                writer.Write((byte)0xFE);
                // Longitude is written before latitude, little-endian, in BinaryWriter's encoding
                // of each property's type.
                writer.Write(Pickup.LongitudeMilliArcSeconds);
                writer.Write(Pickup.LatitudeMilliArcSeconds);
                return stream.ToArray();
            }
        }
    }
}
