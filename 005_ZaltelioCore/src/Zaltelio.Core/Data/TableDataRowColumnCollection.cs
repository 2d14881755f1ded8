/*
 * Holds a row's cells as an append-only list. Reading an index out of range returns null instead
 * of throwing.
 */
using System;
using System.Collections.Generic;

namespace Zaltelio.Data
{
    public class TableDataRowColumnCollection
    {
        // Members
        private List<TableDataRowColumn> iItems;

        // Constructors
        public TableDataRowColumnCollection()
        {
            iItems = new List<TableDataRowColumn>();
        }

        // Methods
        public void Add( TableDataRowColumn column )
        {
            // Nulls and duplicates are stored as given; there is no check.
            iItems.Add( column );
        }

        // Properties
        public int Count
        {
            get { return iItems.Count; }
        }

        public TableDataRowColumn this[ int pos ]
        {
            get
            {
                // For example, with three cells, pos -1 or 3 returns null, so callers can probe
                // past the end without catching exceptions.
                if ( ( pos >= 0 ) && ( pos < iItems.Count ) )
                {
                    return iItems[ pos ];
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
