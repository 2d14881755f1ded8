/*
 * Holds one address search result: an id and a name for the caller, plus a display text that is
 * the only column shown.
 */
using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.Addresses
{
    public class AddressLookupDataRow : TableDataRow
    {
        #region Constructors
        public AddressLookupDataRow(int aId, string aName, string aText)
        {
            iId = aId;
            iName = aName;
            iText = aText;
        }
        #endregion

        #region Properties
        public int Id
        {
            get
            {
                return iId;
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
        /// <summary>
        /// Takes the trimmed text between the first '(' and the next ')' after it, so 'X ( Main
        /// Road )' gives 'Main Road'; with no such pair aStreet keeps its value, and '()' sets it
        /// to an empty string.
        /// </summary>
        public void GetStreetFromPostcode(ref string aStreet)
        {
            string lText = iText;
            int lPos = lText.IndexOf('(');
            if (lPos >= 0)
            {
                // The search starts at the '(' itself, so any ')' found lies after it and this
                // check only rejects a not-found result of -1.
                int lSplitPos = lText.IndexOf(')', lPos);
                if (lSplitPos > lPos)
                {
                    aStreet = lText.Substring(lPos + 1, lSplitPos - lPos - 1).Trim();
                }
            }
        }

        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection lColumns = new TableDataRowColumnCollection();
            lColumns.Add(new TableDataRowColumn(iText, TableDataRowColumn.TableDataType.AlphaNumeric));
            return lColumns;
        }
        #endregion

        #region Private Fields
        private int iId;
        private string iName;
        private string iText;
        #endregion
    }
}
