/*
 * Decodes a booking-complete payload into points earned, a points image, streak progress, and
 * lists of perks earned, perks not earned and challenge progress. The leading type byte decides
 * which optional fields the nested records read, so each record must be parsed in sequence from
 * the same reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zaltelio.Core.Data;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.Data.Messages
{

    public class BookingCompleteMessage
    {
        public BookingCompleteMessage(byte[] aData)
        {
            using (var stream = new MemoryStream(aData))
            using (var reader = new BinaryReader(stream))
            {
                var type = reader.ReadByte();
                // Type 0x76 enables both optional fields; type 0x73 enables only the per-perk
                // source name. Any other type enables neither, so perks get an empty SourceName
                // and challenges get -1 for the reset time.
                var includeChallengeName = type == 0x76;
                var actualPointsAndBonuses = includeChallengeName || type == 0x73;
                var encoding = Locale.Current.Encoding;

                PointsEarned = (int)StreamUtils.ReadCompressedInt64(reader);

                PointsImage = reader.ReadByte();

                StreakProgress = (int)StreamUtils.ReadCompressedInt64(reader);

                var count = (int)reader.ReadByte();
                PerksEarned = new List<PerkEarned>(count);
                for (int i = 0; i < count; ++i)
                {
                    PerksEarned.Add(new PerkEarned(reader, encoding, actualPointsAndBonuses));
                }

                count = (int)reader.ReadByte();
                PerksNotEarned = new List<PerkNotEarned>(count);
                for (int i = 0; i < count; ++i)
                {
                    PerksNotEarned.Add(new PerkNotEarned(reader, encoding, actualPointsAndBonuses));
                }

                // The challenge list is optional. If the stream is exhausted after the perks, the
                // count is 0 and the list is empty, not null.
                count = stream.Length > stream.Position ? (int)reader.ReadByte() : 0;
                ChallengeProgress = new List<ChallengeProgress>(count);
                for (int i = 0; i < count; ++i)
                {
                    ChallengeProgress.Add(new ChallengeProgress(reader, encoding, includeChallengeName));
                }
            }
        }

        public int PointsEarned { get; private set; }
        public byte PointsImage { get; private set; }
        public int StreakProgress { get; private set; }
        public List<PerkEarned> PerksEarned { get; private set; }
        public List<PerkNotEarned> PerksNotEarned { get; private set; }
        public List<ChallengeProgress> ChallengeProgress { get; private set; }
    }

    public class PerkEarned
    {
        /// <summary>
        /// Field order: image byte, name, optional source name, then compressed points and cash
        /// bonus. The flag passed in decides whether the source-name string is present on the wire.
        /// </summary>
        public PerkEarned(BinaryReader aReader, Encoding aEncoding, bool aIncludeChallengeName)
        {
            Image = aReader.ReadByte();
            PerkName = StreamUtils.ReadByteLengthPrefixedString(aReader, aEncoding);
            SourceName = aIncludeChallengeName
                ? StreamUtils.ReadByteLengthPrefixedString(aReader, aEncoding)
                : string.Empty;
            PointsEarned = (int)StreamUtils.ReadCompressedInt64(aReader);
            CashBonus = (int)StreamUtils.ReadCompressedInt64(aReader);
        }

        public byte Image { get; private set; }
        public string PerkName { get; private set; }
        public string SourceName { get; private set; }
        public int PointsEarned { get; private set; }
        public int CashBonus { get; private set; }
    }

    public class PerkNotEarned : PerkEarned
    {
        public PerkNotEarned(BinaryReader aReader, Encoding aEncoding, bool aIncludeChallengeName)
            : base(aReader, aEncoding, aIncludeChallengeName)
        {
            // The Held byte comes after all the base PerkEarned fields, so it must be read last.
            Held = aReader.ReadByte();
        }

        public int Held { get; private set; }
    }

    public class ChallengeProgress
    {
        /// <summary>
        /// Both name strings are always present. The reset time is read only when the flag is set;
        /// otherwise -1 marks it as absent.
        /// </summary>
        public ChallengeProgress(BinaryReader aReader, Encoding aEncoding, bool aIncludeProgressReset)
        {
            Image = aReader.ReadByte();
            PerkName = StreamUtils.ReadByteLengthPrefixedString(aReader, aEncoding);
            SourceName = StreamUtils.ReadByteLengthPrefixedString(aReader, aEncoding);
            Progress = (short)StreamUtils.ReadCompressedInt64(aReader);
            BookingsRequired = (short)StreamUtils.ReadCompressedInt64(aReader);
            SecondsUntilProgressReset = aIncludeProgressReset 
                ? (int)StreamUtils.ReadCompressedInt64(aReader)
                : -1;
        }

        public byte Image { get; private set; }
        public string PerkName { get; private set; }
        public string SourceName { get; private set; }
        public short Progress { get; private set; }
        public short BookingsRequired { get; private set; }
        public int SecondsUntilProgressReset { get; private set; }
    }
}
