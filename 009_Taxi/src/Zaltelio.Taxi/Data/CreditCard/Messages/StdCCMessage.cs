/*
 * Decodes card payment messages that start with a six-byte timestamp and turns them into display
 * text. StdCCMessage reads the timestamp and holds the text. CCMessageComplete then reads a
 * reference and an amount and builds a translated success text, while CCMessageFailed takes the
 * remaining bytes as the text. ToString puts the time on one line and the text below it.
 */
using System;
using System.IO;
using Zaltelio.Core.Text;
using Zaltelio.Locales;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.CreditCard.Messages
{
    public class StdCCMessage
    {
        #region Data members

        private byte iDay;
        private byte iMonth;
        private byte iYear;

        private byte iHour;
        private byte iMinute;
        private byte iSecond;

        protected string iMessage;

        #endregion

        public StdCCMessage()
        {
            iDay = 0;
            iMonth = 0;
            iYear = 0;

            iHour = 0;
            iMinute = 0;
            iSecond = 0;

            iMessage = string.Empty;
        }

        public StdCCMessage(BinaryReader aReader)
        {
            ParseMessage(aReader);

            iMessage = string.Empty;
        }

        public StdCCMessage(BinaryReader aReader, string aMessage)
        {
            ParseMessage(aReader);

            iMessage = aMessage;
        }

        public string GetTimeString()
        {
            // Each part is printed with two digits, e.g. 5, 3, 25, 9, 7, 0 gives 05/03/25
            // 09:07:00.
            return string.Format("{0:00}/{1:00}/{2:00} {3:00}:{4:00}:{5:00}",
                iDay, iMonth, iYear, iHour, iMinute, iSecond);
        }

        /// <summary>
        /// Reads one byte each for day, month, year, hour, minute and second, in that order; the
        /// reader must be at the start of the timestamp.
        /// </summary>
        protected void ParseMessage(BinaryReader aReader)
        {
            iDay = aReader.ReadByte();
            iMonth = aReader.ReadByte();
            iYear = aReader.ReadByte();
            iHour = aReader.ReadByte();
            iMinute = aReader.ReadByte();
            iSecond = aReader.ReadByte();
        }

        #region Base class overrides

        public override string ToString()
        {
            return string.Format("{0}\n{1}", GetTimeString(), iMessage);
        }

        #endregion
    }

    public class CCMessageComplete : StdCCMessage
    {
        /// <summary>
        /// The base parameterless constructor runs first and zeroes every field; the timestamp is
        /// then parsed here.
        /// </summary>
        public CCMessageComplete(BinaryReader aReader)
        {
            ParseMessage(aReader);

            // Two four-byte little-endian integers follow the timestamp, as BinaryReader.ReadInt32
            // reads them.
            int reference = aReader.ReadInt32();
            int amount = aReader.ReadInt32();

            iMessage = string.Format("{0}\n{1}: {2}\n{3}: {4}", Locale.Current.Translations["CreditCard.TransactionSuccess"],
                Locale.Current.Translations["CreditCard.Reference"], reference,
                Locale.Current.Translations["CreditCard.Amount"], Locale.Current.ToMoneyString(amount.ToString()));
        }
    }

    public class CCMessageFailed : StdCCMessage
    {
        public CCMessageFailed(BinaryReader aReader)
        {
            ParseMessage(aReader);

            // Takes every byte left in the stream as the failure text, which needs a stream whose
            // Length is known.
            int length = (int)(aReader.BaseStream.Length - aReader.BaseStream.Position);

            byte[] temp = aReader.ReadBytes(length);

            iMessage = Configuration.Current.Identity.LanguageEncoding.GetString(temp, 0, temp.Length);

            // Remove the null characters from the string
            iMessage = iMessage.Replace("\0", string.Empty);
        }
    }
}
