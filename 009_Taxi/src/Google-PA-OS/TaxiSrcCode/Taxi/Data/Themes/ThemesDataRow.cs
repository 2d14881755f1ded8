/*
 * A table row for one theme that holds an image key, a text key and the theme identifier. It
 * renders as two columns: the image first, then the translated text.
 */
using System;
using Zaltelio.UI.Settings;
using Zaltelio.UI.Theming;
using Zaltelio.Data;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.Data.Themes {
    public class ThemesDataRow : TableDataRow {
        private string iImage;
        private string iText;
        private Theme.ThemeIdentifier iThemeId;

        public string Image {
            get { return iImage; }
            set { iImage = value; }
        }

        public string Text {
            get { return iText; }
            set { iText = value; }
        }

        public Theme.ThemeIdentifier ThemeId {
            get { return iThemeId; }
            set { iThemeId = value; }
        }

        /// <summary>
        /// The parameterless constructor gives empty image and text and the DefaultDay theme, so a
        /// row built this way still carries a usable identifier.
        /// </summary>
        public ThemesDataRow() {
            iImage = String.Empty;
            iText = String.Empty;
            iThemeId = Theme.ThemeIdentifier.DefaultDay;
        }

        public ThemesDataRow(string aImage, string aText, Theme.ThemeIdentifier aThemeId) {
            iImage = aImage;
            iText = aText;
            iThemeId = aThemeId;
        }

        public override TableDataRowColumnCollection GetTableData() {

            TableDataRowColumnCollection data = new TableDataRowColumnCollection();
            // Only the text goes through the locale. The image string is passed to its column
            // unchanged, as an Image-type value.
            String name = Locale.Current.Translations[iText];
            data.Add(new TableDataRowColumn(iImage, TableDataRowColumn.TableDataType.Image));
            data.Add(new TableDataRowColumn(name, TableDataRowColumn.TableDataType.String));

            return data;
        }
    }
}
