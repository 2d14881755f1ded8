/*
 * Shared helpers for diagnostics tables whose rows are DiagnosticsDataRow: rows are found by a
 * linear scan on ValueType, and a row is pushed back through Update only when its text actually
 * changes, so unchanged values cause no table update.
 */
using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.Diagnostics
{
    /// <summary>
    /// Base diagnostic data source, with shared functionality.
    /// </summary>
    internal class DiagnosticsDataSource : TableDataSource
    {
        public DiagnosticsDataSource()
        {
        }

        #region Update Methods
        /// <summary>
        /// Changes only the first row whose key matches. It returns true when such a row exists,
        /// even if its value was already equal, and false when no row has the key, which lets a
        /// caller insert the row instead.
        /// </summary>
        protected bool UpdateValue(int aValueType, string aValue)
        {
            for (int i = 0; i < Count; i++)
            {
                DiagnosticsDataRow row = (DiagnosticsDataRow)this[i];
                if (row.ValueType == aValueType)
                {
                    if (row.Value != aValue)
                    {
                        row.Value = aValue;
                        Update(i, row);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Like the two-argument form, but treats a change of label or of value as a change and
        /// updates both.
        /// </summary>
        protected bool UpdateValue(int aValueType, string aDisplayName, string aValue)
        {
            for (int i = 0; i < Count; i++)
            {
                DiagnosticsDataRow row = (DiagnosticsDataRow)this[i];
                if (row.ValueType == aValueType)
                {
                    if (row.DisplayName != aDisplayName || row.Value != aValue)
                    {
                        row.DisplayName = aDisplayName;
                        row.Value = aValue;
                        Update(i, row);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Inserts before the first row whose key is greater than or equal to the new one, which
        /// keeps the rows in ascending key order. For example, with keys 0, 3 and 1000, inserting
        /// key 1 places it at index 1. A row that already has the same key is not replaced; the new
        /// row goes in front of it.
        /// </summary>
        protected void InsertValue(int aValueType, string aDisplayName, string aValue, bool aTranslateValue)
        {
            DiagnosticsDataRow row = new DiagnosticsDataRow(aValueType, aDisplayName, aValue, aTranslateValue);

            for (int i = 0; i < Count; i++)
            {
                DiagnosticsDataRow iRow = (DiagnosticsDataRow)this[i];
                if (iRow.ValueType >= row.ValueType)
                {
                    Insert(i, row);
                    return;
                }
            }

            Add(row);
        }
        #endregion // Update Methods
    }
}
