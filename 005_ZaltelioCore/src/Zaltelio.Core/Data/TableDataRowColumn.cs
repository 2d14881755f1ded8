using System;

namespace Zaltelio.Data
{
    public class TableDataRowColumn
    {
        // Types
        public enum TableDataType
        {
            Text = 0,
            Image = 1
        }

        // Members
        TableDataType iType;
        string iValue;

        // Constructors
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
