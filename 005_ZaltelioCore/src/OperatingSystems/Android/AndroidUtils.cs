using System;

namespace Zaltelio.OperatingSystems
{
    public static class AndroidUtils
    {
        /// <summary>
        /// The UTC time of a Java time in milliseconds since 1970.
        /// </summary>
        public static DateTime TimeFromMs(long aMilliseconds)
        {
            return DateTime.UnixEpoch.AddMilliseconds(aMilliseconds);
        }
    }
}
