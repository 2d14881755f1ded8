/*
 * One selectable language in the language list, holding an image key, a text key and the
 * language's country code.
 */
using Zaltelio.Data;
using Zaltelio.Locales;
using Zaltelio.OperatingSystems;

namespace Zaltelio.Taxi.Data.Locales
{
    public class LocalesDataRow : TableDataRow
    {
        private string iImage;
        public string Image
        {
            get { return iImage; }
            set { iImage = value; }
        }

        /// <summary>
        /// A translation key, not display text.
        /// </summary>
        private string iText;
        public string Text
        {
            get { return iText; }
            set { iText = value; }
        }

        private CountryCode iCountryCode;
        public CountryCode CountryCode
        {
            get { return iCountryCode; }
            set { iCountryCode = value; }
        }

        /// <summary>
        /// A row built without arguments defaults to English with empty keys.
        /// </summary>
        public LocalesDataRow()
        {
            iImage = string.Empty;
            iText = string.Empty;
            iCountryCode = CountryCode.English;
        }

        public LocalesDataRow(string aImage, string aText, CountryCode aCountryCode)
        {
            iImage = aImage;
            iText = aText;
            iCountryCode = aCountryCode;
        }

        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection data = new TableDataRowColumnCollection();
            // Translated on each call, so the label follows the current language; the image key is
            // used as given.
            string text = Locale.Current.Translations[iText];

            // The image column comes first, then the label.
            data.Add(new TableDataRowColumn(iImage, TableDataRowColumn.TableDataType.Image));
            data.Add(new TableDataRowColumn(text, TableDataRowColumn.TableDataType.Text));

            return data;
        }
    }
}
