/*
 * Holds one table cell: a string value plus a type that tells whether the value is text or an
 * image. Cells built with the one-argument constructor are text.
 */
using System;

namespace Zaltelio.Data
{
    public class TableDataRowColumn
    {
        // Types
        public enum TableDataType
        {
            /// <summary>
            /// The aliases below share these two numeric values, so a switch cannot list an alias
            /// and its target as separate cases, because they are the same constant.
            /// </summary>
            Text = 0,
            Image = 1,

            // Other names callers use for the same two kinds
            String = Text,
            AlphaNumeric = Text,
            CommonString = Text,
            Message = Text,
            TEXT = Text,
            IMAGE = Image
        }

        // Members
        TableDataType iType;
        string iValue;

        // Constructors
        public TableDataRowColumn(string aValue)
            : this(aValue, TableDataType.Text)
        {
        }

        /// <summary>
        /// The value is stored as given, including null, and both fields stay writable through the
        /// properties.
        /// </summary>
        public TableDataRowColumn(string aValue, TableDataType aType)
        {
            iValue = aValue;
            iType = aType;
        }

        // Properties
        public TableDataType Type
        {
            get { return iType; }
            set { iType = value; }
        }

        public string Value
        {
            get { return iValue; }
            set { iValue = value; }
        }
    }
}
