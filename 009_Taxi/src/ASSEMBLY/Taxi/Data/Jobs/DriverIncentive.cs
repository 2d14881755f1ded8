/*
 * Decodes two small binary payloads about driver rewards: an incentive (progress, total,
 * compressed amount) and a challenge-progress record (goal, count, icon ids, UTF-8 name).
 */
using System;
using Zaltelio.Core.Data;

namespace Zaltelio.Taxi.Data.Jobs
{
    public class DriverIncentive
    {
        public DriverIncentive(byte[] aData)
        {
            // At least 3 bytes are needed: byte 0 is progress, byte 1 total, and the compressed
            // amount starts at offset 2. Null or shorter data leaves all three at zero.
            if (aData != null && (aData.Length > 2))
            {
                Progress = aData[0];
                Total = aData[1];
                Amount = (int)StreamUtils.DecompressInt64(aData, 2);
            }
        }

        public DriverIncentive()
        {
        }

        public int Amount { get; private set; }
        public byte Progress { get; private set; }
        public byte Total { get; private set; }
    }

    public class ChallengeProgressInfo
    {
        /// <summary>
        /// Layout: two little-endian UInt16 values (goal, then current count), a count byte, that
        /// many icon-id bytes, then a byte-length-prefixed UTF-8 name.
        /// </summary>
        public ChallengeProgressInfo(byte[] aData)
        {
            using (var stream = new System.IO.MemoryStream(aData))
            using (var reader = new System.IO.BinaryReader(stream))
            {
                this.BookingsGoal = reader.ReadUInt16();
                this.CurrentBookingsCount = reader.ReadUInt16();
                var perkImagesCount = (byte)reader.ReadByte();
                IconIds = reader.ReadBytes(perkImagesCount);
                ChallengeName = StreamUtils.ReadByteLengthPrefixedString(reader, System.Text.Encoding.UTF8);
            }
        }

        public string ChallengeName { get; private set; }
        public UInt16 BookingsGoal { get; private set; }
        public UInt16 CurrentBookingsCount { get; private set; }
        public byte[] IconIds { get; private set; }
    }
}
