/*
 * Holds one airport's name and two independent flags set by AirportDataSource: Available, from the
 * settings file or the last server response, and Wanted, the user's choice. Rows sort by name
 * through CompareTo and show the name as their only column.
 */
using System;
using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.AirportInformation
{
    public class AirportDataRow : TableDataRow, IComparable<AirportDataRow>
    {
        #region Constructors
        public AirportDataRow()
        {
            iName = string.Empty;
        }
        public AirportDataRow(string aName)
        {
            iName = aName;
        }
        #endregion

        #region Properties
        public string Name
        {
            get
            {
                return iName;
            }
            set
            {
                iName = value;
            }
        }
        /// <summary>
        /// The source shows a row only when Available is set, and when hiding unwanted rows, only
        /// when Wanted is set as well.
        /// </summary>
        public bool Available
        {
            get
            {
                return iAvailable;
            }
            set
            {
                iAvailable = value;
            }
        }
        public bool Wanted
        {
            get
            {
                return iWanted;
            }
            set
            {
                iWanted = value;
            }
        }
        public string Hyperlink
        {
            get
            {
                return string.Format("AirportDetails.aspx?Name={0}", iName);
            }
        }
        #endregion

        #region Methods
        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection lColumns = new TableDataRowColumnCollection();
            lColumns.Add(new TableDataRowColumn(iName, TableDataRowColumn.TableDataType.AlphaNumeric));
            return lColumns;
        }

        /// <summary>
        /// string.CompareTo is culture-sensitive, so the sort order follows the current culture;
        /// aOther must not be null.
        /// </summary>
        public int CompareTo(AirportDataRow aOther)
        {
            return iName.CompareTo(aOther.Name);
        }
        #endregion

        #region Private Fields
        private string iName;
        private bool iAvailable;
        private bool iWanted;
        #endregion
    }
}
