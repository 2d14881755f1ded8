/*
 * A table row that shows one font sample line, built from the translated "FontSampleText" and the
 * row's sample number.
 */
using System;
using Zaltelio.UI.Settings;
using Zaltelio.UI.Theming;
using Zaltelio.Data;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.Data.Themes {
    public class FontSampleDataRow : TableDataRow {
        private int iSampleNumber;

        /// <summary>
        /// Rebuilt on every read from the current locale, so a language change shows up on the next
        /// GetTableData call. For example, number 3 gives the translation, a space, then "3".
        /// </summary>
        private string SampleText {
            get {
                return string.Format("{0} {1}", Locale.Current.Translations["FontSampleText"], iSampleNumber);
            }
        }

        public FontSampleDataRow(int aSampleNumber) {
            iSampleNumber = aSampleNumber;
        }

        public override TableDataRowColumnCollection GetTableData() {

            TableDataRowColumnCollection data = new TableDataRowColumnCollection();
            data.Add(new TableDataRowColumn(SampleText, TableDataRowColumn.TableDataType.String));

            return data;
        }
    }
}
