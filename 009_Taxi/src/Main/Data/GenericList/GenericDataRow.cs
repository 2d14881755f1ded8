/*
 * Table row that holds a NumericEntryValue and passes its title, name, value, format and length
 * through as properties. Name and Value writes go straight to the held entry. GetTableData builds
 * a two-column row from the entry's name and formatted value, and derived rows such as the
 * card-number row override it to change the value column.
 */
using Zaltelio.Data;
using Zaltelio.Core.Text;


namespace Zaltelio.Taxi.Data.GenericList
{
    public class GenericDataRow : TableDataRow
    { 
        // this class is an extremely thin wrapper around the NumericEntryValue class.
        // Included because we don't want to couple the generic list class with pure data
        // classes

        private NumericEntryValue iNumericEntryValue;
        /// <summary>
        /// Exposes the held entry itself, so callers can change it directly.
        /// </summary>
        public NumericEntryValue NumericEntryValue
        {
            get { return iNumericEntryValue; }
        }

        public string Title
        {
            get { return iNumericEntryValue.Title; }
        }

        public bool TranslateTitle
        {
            get { return iNumericEntryValue.TranslateTitle; }
        }

        public string UntranslatedTitle
        {
            get { return iNumericEntryValue.UntranslatedTitle; }
        }

        /// <summary>
        /// Setting this changes the held entry, which the next GetTableData call reflects.
        /// </summary>
        public string Name
        {
            get { return iNumericEntryValue.Name; }
            set { iNumericEntryValue.Name = value; }
        }

        public string Value
        {
            get { return iNumericEntryValue.Value; }
            set { iNumericEntryValue.Value = value; }
        }

        public string FormattedValue
        {
            get { return iNumericEntryValue.FormattedValue; }
        }

        public NumericFormatting Format
        {
            get { return iNumericEntryValue.Format; }
        }

        public int MaximumLength
        {
            get { return iNumericEntryValue.MaximumLength; }
        }

        /// <summary>
        /// The parameterless constructor creates a default entry, so the pass-through properties
        /// always have an object to read.
        /// </summary>
        public GenericDataRow()
        {
            iNumericEntryValue = new NumericEntryValue();
        }

        public GenericDataRow(string title, string name, string value, NumericFormatting format)
        {
            iNumericEntryValue = new NumericEntryValue(title, name, value, format);
        }

        /// <summary>
        /// Column order is fixed: the name first, then the formatted value, both as plain strings.
        /// </summary>
        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection r = new TableDataRowColumnCollection();
            r.Add(new TableDataRowColumn(iNumericEntryValue.Name, TableDataRowColumn.TableDataType.CommonString));
            r.Add(new TableDataRowColumn(iNumericEntryValue.FormattedValue, TableDataRowColumn.TableDataType.CommonString));
            return r;
        }
    }    
}
