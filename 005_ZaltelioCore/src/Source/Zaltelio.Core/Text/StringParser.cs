/*
 * Parses numbers leniently and splits one comma separated line. Each number parser passes the text
 * through Clean, then parses it in the invariant culture with the integer style, which allows a
 * sign and surrounding white space. Null, malformed or out-of-range text gives 0.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Zaltelio.Core.Text
{
    /// <summary>
    /// Lenient parsing: a value that is missing or not a number gives 0.
    /// </summary>
    public static class StringParser
    {
        public static int ToInt32(string aText)
        {
            int lValue;
            // For example " 42\0" gives 42, while "3000000000" overflows int and gives 0.
            return int.TryParse(Clean(aText), NumberStyles.Integer, CultureInfo.InvariantCulture, out lValue) ? lValue : 0;
        }

        public static uint ToUInt32(string aText)
        {
            uint lValue;
            return uint.TryParse(Clean(aText), NumberStyles.Integer, CultureInfo.InvariantCulture, out lValue) ? lValue : 0;
        }

        public static long ToInt64(string aText)
        {
            long lValue;
            return long.TryParse(Clean(aText), NumberStyles.Integer, CultureInfo.InvariantCulture, out lValue) ? lValue : 0;
        }

        public static ulong ToUInt64(string aText)
        {
            ulong lValue;
            return ulong.TryParse(Clean(aText), NumberStyles.Integer, CultureInfo.InvariantCulture, out lValue) ? lValue : 0;
        }

        public static byte ToByte(string aText)
        {
            byte lValue;
            return byte.TryParse(Clean(aText), NumberStyles.Integer, CultureInfo.InvariantCulture, out lValue) ? lValue : (byte)0;
        }

        /// <summary>
        /// Splits a line of comma separated values; a value in double quotes may hold commas and "" for a quote.
        /// </summary>
        public static IList<string> ReadCsvLine(string aLine)
        {
            List<string> lFields = new List<string>();
            StringBuilder lField = new StringBuilder();
            // True between a quote and the quote that closes it. A quote opens this mode anywhere
            // in a field, and the quotes themselves are not copied.
            bool lQuoted = false;

            for (int i = 0; i < aLine.Length; i++)
            {
                char c = aLine[i];

                if (lQuoted)
                {
                    if (c == '"')
                    {
                        // Inside quotes, "" keeps one quote and skips the second, while a lone
                        // quote ends the quoted part.
                        if (i + 1 < aLine.Length && aLine[i + 1] == '"')
                        {
                            lField.Append('"');
                            i++;
                        }
                        else
                        {
                            lQuoted = false;
                        }
                    }
                    else
                    {
                        lField.Append(c);
                    }
                }
                else if (c == '"')
                {
                    lQuoted = true;
                }
                else if (c == ',')
                {
                    lFields.Add(lField.ToString());
                    lField.Length = 0;
                }
                else
                {
                    lField.Append(c);
                }
            }

            // The last field is added after the loop, so an empty line gives one empty field and a
            // trailing comma gives an empty last field. For example, a,"b,""c""" gives a and
            // b,"c".
            lFields.Add(lField.ToString());
            return lFields;
        }

        private static string Clean(string aText)
        {
            // NUL characters are cut after Trim, so any white space left before them remains; the
            // integer style accepts it.
            return (aText == null) ? null : aText.Trim().TrimEnd('\0');
        }
    }
}
