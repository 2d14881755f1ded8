namespace Zaltelio.Core.Text
{
    /// <summary>
    /// Defines the format type to be used with values stored in database, to indicate to manager what the value represent.
    /// </summary>
    public enum FormatType
    {
        /// <summary>
        /// The value is a string, or has no specific representation.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// The value is an unsigned byte.
        /// </summary>
        Byte = 1,

        /// <summary>
        /// The value is a signed 16 bit integer.
        /// </summary>
        Int16 = 2,
        
        /// <summary>
        /// The value is a signed 32 bit integer.
        /// </summary>
        Int32 = 3,
        
        /// <summary>
        /// The value is a signed 64 bit integer.
        /// </summary>
        Int64 = 4,
        
        /// <summary>
        /// The value is an unsigned 16 bit integer.
        /// </summary>
        UInt16 = 5,
        
        /// <summary>
        /// The value is an unsigned 64 bit integer.
        /// </summary>
        UInt64 = 6,
        
        /// <summary>
        /// The value is a double.
        /// </summary>
        Numeric = 7,

        /// <summary>
        /// The value is decimal money value in pounds (and pennies).
        /// </summary>
        Money = 8,

        /// <summary>
        /// The value is the distance in meters.
        /// </summary>
        Distance = 9,

        /// <summary>
        /// The value represents an expiry date for a bank/credit card, where year is in the last two digits, and the month is the first two digits.
        /// </summary>
        DateMMYY = 10,

        /// <summary>
        /// The value has the default representation: the digits as entered.
        /// </summary>
        Default = 11,

        /// <summary>
        /// The value is a number with DecimalPlaceCount decimal places.
        /// </summary>
        Decimal = 12,

        /// <summary>
        /// The value is a whole number.
        /// </summary>
        Integer = 13,

        /// <summary>
        /// The value is a whole number shown with thousands separated by commas.
        /// </summary>
        IntegerWithComma = 14,

        /// <summary>
        /// The value is a count.
        /// </summary>
        Counter = 15,

        /// <summary>
        /// The value is an amount of money in the smallest unit (pence).
        /// </summary>
        Currency = 16,

        /// <summary>
        /// The value is a price in the smallest unit (pence).
        /// </summary>
        Price = 17,

        /// <summary>
        /// The value is an amount of money in meter units, shifted by MoneyDecimalShift.
        /// </summary>
        MoneyValue = 18,

        /// <summary>
        /// The value is a distance in tenths of a mile or kilometre.
        /// </summary>
        Mileage = 19,

        /// <summary>
        /// The value is a time in minutes and seconds (mmss).
        /// </summary>
        Time = 20,

        /// <summary>
        /// The value is a month and year (MMYY).
        /// </summary>
        MonthYear = 21,
    }
}
