/*
 * Base for edit lists whose rows are GenericDataRow values. It adds clearing and setting of row
 * values, and hides the base indexer, selection and move members behind versions cast to
 * GenericDataRow. The casts throw if a row of another type is stored.
 */
using System;
using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.GenericList
{
    public class GenericDataSource : TableDataSource
    {
        public GenericDataSource()
            : base()
        {

        }

        public void Reset()
        {
            for (int pos = 0; pos < Count; pos++)
            {
                GenericDataRow dr = this[pos];

                // Rows that are null are skipped.
                if (dr != null)
                {
                    dr.Value = String.Empty;
                }
            }
        }

        public void SetSelectedRowValue(string value)
        {
            int pos = SelectedItemPos;

            // -1 means no row is selected, and then nothing is changed.
            if (pos != -1)
            {
                GenericDataRow dr = this[pos];

                if (dr != null)
                {
                    dr.Value = value;

                    // Refreshes only that row; Reset changes values without calling Update.
                    Update(pos, dr);
                }
            }
        }

        #region Base class overrides

        /// <summary>
        /// Returns the item referenced by this position index.
        /// </summary>
        public new GenericDataRow this[int pos]
        {
            get { return (GenericDataRow)base[pos]; }
        }

        public new GenericDataRow SelectedItem
        {
            get { return (GenericDataRow)base.SelectedItem; }
        }

        public new GenericDataRow MoveSelectedTop()
        {
            return (GenericDataRow)base.MoveSelectedTop();
        }

        public new GenericDataRow MoveSelectedUp()
        {
            return (GenericDataRow)base.MoveSelectedUp();
        }

        public new GenericDataRow MoveSelectedDown()
        {
            return (GenericDataRow)base.MoveSelectedDown();
        }

        public new GenericDataRow MoveSelectedBottom()
        {
            return (GenericDataRow)base.MoveSelectedBottom();
        }

        #endregion
    }
}
