using System.IO;
using MobileAddressFileInterface;

namespace Zaltelio.Core.Text
{
    public static class Utility
    {
        /// <summary>
        /// Compares two strings as a person reads them: runs of digits compare by their value.
        /// </summary>
        public static int CompareAlphaNumeric(string aFirst, string aSecond)
        {
            return MobileTextUtility.CompareAlphaNumeric(aFirst, aSecond);
        }

        /// <summary>
        /// The text on one line: its line breaks become spaces.
        /// </summary>
        public static string JoinLines(string aText)
        {
            return aText.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
        }

        public static string AppendPathSeparator(string aPath)
        {
            if (aPath.Length > 0 && aPath[aPath.Length - 1] == Path.DirectorySeparatorChar)
            {
                return aPath;
            }

            return aPath + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// A tick count in milliseconds as hours:minutes:seconds.milliseconds.
        /// </summary>
        public static string TicksToTimeString(this uint aTicks)
        {
            return string.Format("{0:00}:{1:00}:{2:00}.{3:000}",
                aTicks / 3600000, (aTicks / 60000) % 60, (aTicks / 1000) % 60, aTicks % 1000);
        }
    }
}
