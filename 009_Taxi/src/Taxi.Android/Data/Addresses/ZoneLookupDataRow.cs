/*
 * Holds a copy of one zone's number and name taken at search time and shows them as two text
 * columns, number first; ZoneLookupDataSource sorts these rows through the Number and Name
 * properties.
 */
using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.Addresses
{
    public class ZoneLookupDataRow : TableDataRow
    {
        #region Constructors
        public ZoneLookupDataRow(short aNumber, string aName)
        {
            iNumber = aNumber;
            iName = aName;
        }
        #endregion

        #region Properties
        public short Number
        {
            get
            {
                return iNumber;
            }
        }
        public string Name
        {
            get
            {
                return iName;
            }
        }
        #endregion

        #region Methods
        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection lColumns = new TableDataRowColumnCollection();
            lColumns.Add(new TableDataRowColumn(iNumber.ToString(), TableDataRowColumn.TableDataType.AlphaNumeric));
            lColumns.Add(new TableDataRowColumn(iName, TableDataRowColumn.TableDataType.AlphaNumeric));
            return lColumns;
        }
        #endregion

        #region Private Fields
        private short iNumber;
        private string iName;
        #endregion
    }
}
