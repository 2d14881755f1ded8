using Zaltelio.Data;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.Data.Diagnostics
{
    /// <summary>
    /// One two-column table row: a label that is always translated and a value that is translated
    /// only when its flag is set.
    /// </summary>
    internal class DiagnosticsDataRow : TableDataRow
    {
        /// <summary>
        /// Fixed at construction; it is the key that DiagnosticsDataSource scans for and that
        /// InsertValue uses to keep rows in order.
        /// </summary>
        private int iValueType;
        private string iDisplayName;
        private string iValue;
        private bool iTranslateValue;

        public string DisplayName
        {
            get { return iDisplayName; }
            set { iDisplayName = value; }
        }

        public int ValueType
        {
            get { return iValueType; }
        }

        public string Value
        {
            get { return iValue; }
            set { iValue = value; }
        }

        /// <summary>
        /// Uses the stored value as a translation key only when the flag is set; otherwise returns
        /// it unchanged.
        /// </summary>
        public string TranslatedValue
        {
            get
            {
                if (!iTranslateValue)
                {
                    return iValue;
                }

                return Locale.Current.Translations[iValue];
            }
        }

        public DiagnosticsDataRow(int aValueType, string aDisplayName, string aValue, bool aTranslateValue)
        {
            iValueType = aValueType;
            iDisplayName = aDisplayName;
            iValue = aValue;
            iTranslateValue = aTranslateValue;
        }

        /// <summary>
        /// Builds the two string columns each time it is called, so a change of locale or of a key
        /// shows on the next call.
        /// </summary>
        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection tableData = new TableDataRowColumnCollection();

            string nameText = Locale.Current.Translations[iDisplayName];
            string valueText = TranslatedValue;

            tableData.Add(new TableDataRowColumn(nameText, TableDataRowColumn.TableDataType.String));
            tableData.Add(new TableDataRowColumn(valueText, TableDataRowColumn.TableDataType.String));
            
            return tableData;
        }
    }
}
