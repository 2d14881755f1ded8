/*
 * Table source for address search results, with typed accessors over the base table.
 */
using System.Collections.Generic;
using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.Addresses
{
    public class AddressLookupDataSource : TableDataSource
    {
        /// <summary>
        /// Clears the table only when the first row arrives, so a null or empty result keeps the
        /// current list and returns false. Otherwise it adds every row, selects the first when none
        /// came in selected so the list always has a selection, refreshes, and returns true.
        /// </summary>
        public bool UpdateList(IEnumerable<AddressLookupDataRow> aSearchResults)
        {
            if (aSearchResults != null)
            {
                bool lClearList = true;
                bool lSelected = false;
                foreach (AddressLookupDataRow lRow in aSearchResults)
                {
                    if (lClearList)
                    {
                        Clear();
                        lClearList = false;
                    }
                    if (lRow.Selected)
                    {
                        lSelected = true;
                    }
                    Add(lRow);
                }

                if (!lClearList)
                {
                    // Need to ensure something is selected, that the first item is selected if nothing is selected
                    if (!lSelected)
                    {
                        SelectItem(0, true);
                    }
                    Update();
                    return true;
                }
            }
            return false;
        }

        #region Overrides to reduce type casting
        /// <summary>
        /// These hide the base members with new, so callers holding a base-typed reference get the
        /// untyped versions; the casts throw if the table holds a row of another type.
        /// </summary>
        new public AddressLookupDataRow this[int pos]
        {
            get { return (AddressLookupDataRow)base[pos]; }
        }
        new public AddressLookupDataRow SelectedItem
        {
            get { return (AddressLookupDataRow)base.SelectedItem; }
        }
        new public AddressLookupDataRow MoveSelectedTop()
        {
            return (AddressLookupDataRow)base.MoveSelectedTop();
        }
        new public AddressLookupDataRow MoveSelectedUp()
        {
            return (AddressLookupDataRow)base.MoveSelectedUp();
        }
        new public AddressLookupDataRow MoveSelectedDown()
        {
            return (AddressLookupDataRow)base.MoveSelectedDown();
        }
        new public AddressLookupDataRow MoveSelectedBottom()
        {
            return (AddressLookupDataRow)base.MoveSelectedBottom();
        }
        #endregion
    }
}
