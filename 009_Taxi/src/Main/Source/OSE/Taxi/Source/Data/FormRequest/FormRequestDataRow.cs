/*
 * Builds one form field row from a server form request. It reads the field id, maximum entry
 * length, format byte and title from the shared reader in that order, then configures the row's
 * numeric entry from them.
 */
using System.IO;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data.Fare;
using Zaltelio.Taxi.Data.GenericList;

namespace Zaltelio.Taxi.Data.FormRequest
{
    public class FormRequestDataRow : GenericDataRow
    {
        private byte iFieldID;
        private byte iFormatByte;

        public byte FieldID
        {
            get
            {
                return iFieldID;
            }
        }

        public byte FormatByte
        {
            get
            {
                return iFormatByte;
            }
        }

        /// <summary>
        /// The format byte packs the version in bits 0-1, password masking in bit 2 and the decimal
        /// place count in bits 3-6. For example, 0x15 gives version 1, masked entry and 2 decimal
        /// places.
        /// </summary>
        public int VersionNumber
        {
            get
            {
                return iFormatByte & 0x03;
            }
        }

        public FormRequestDataRow()
        {
            iFieldID = 0;
            iFormatByte = 0;
        }

        /// <summary>
        /// Reads 4 header bytes, then a title of the announced length decoded with the configured
        /// language encoding, with NUL characters stripped. The title is server text, so it is
        /// shown untranslated.
        /// </summary>
        public FormRequestDataRow(BinaryReader aReader)
        {
            iFieldID = aReader.ReadByte();
            NumericEntryValue.Format.MaximumLength = aReader.ReadByte();
            iFormatByte = aReader.ReadByte();

            byte length = aReader.ReadByte();
            byte[] titleChars = aReader.ReadBytes(length);
            string name = Configuration.Current.Identity.LanguageEncoding.GetString(titleChars, 0, titleChars.Length);
            Name = name.Replace("\0", string.Empty);  
            NumericEntryValue.Title = Name;
            NumericEntryValue.TranslateTitle = false;
            NumericEntryValue.Format.Password = (iFormatByte & 0x04) != 0;
            NumericEntryValue.Format.DecimalPlaceCount = (iFormatByte >> 3) & 0x0F;
        }
    }
}
