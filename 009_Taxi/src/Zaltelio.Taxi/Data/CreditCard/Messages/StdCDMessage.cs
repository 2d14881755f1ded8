/*
 * Decodes a message whose bytes, from the reader's position to the end of the stream, are text in
 * the configured language encoding, with null characters removed.
 */
using System;
using System.IO;
using Zaltelio.Core.Text;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.CreditCard.Messages
{
    public class StdCDMessage
    {
        #region Data members

        private string iMessage;

        #endregion

        public StdCDMessage(BinaryReader aReader)
        {
            // Length comes from the underlying stream, which therefore must support Length and
            // Position.
            int length = (int)(aReader.BaseStream.Length - aReader.BaseStream.Position);

            byte[] temp = aReader.ReadBytes(length);

            iMessage = Configuration.Current.Identity.LanguageEncoding.GetString(temp, 0, temp.Length);

            // Remove the null characters from the string
            iMessage = iMessage.Replace("\0", string.Empty);
        }

        #region Base class overrides

        public override string ToString()
        {
            return iMessage;
        }

        #endregion
    }
}
