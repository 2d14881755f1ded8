/*
 * Converts between DateTime values and whole minutes after a fixed UTC epoch held in a UInt32;
 * ToMinutes drops any fractional minute.
 */
using System;

namespace Zaltelio.Metrology.Storage
{
    static class TimeConverter
    {
        // 2014-01-01T00:00:00Z
        static readonly DateTime iEpoch = new DateTime(2014, 01, 01, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime FromMinutes(UInt32 aMinutes)
        {
            return iEpoch.AddMinutes(aMinutes);
        }

        public static UInt32 ToMinutes(DateTime aDate)
        {
            return (UInt32)((double)(aDate - iEpoch).TotalMinutes);
        }
    }
}
