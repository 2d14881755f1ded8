using System;

namespace MobileAddressFileInterface
{
	public class MobileTextUtility
	{
        /// <summary>
        /// Compares two strings in human readable format but treats '-' as an empty character as per the GNAF 
        /// standard.
        /// 
        /// Eg Input: {1/6 B-10} {1/6-14}
        /// Returns:   -1 because s1 is less than s2
        /// 
        /// Eg Input: {10} {11}
        /// Returns:   -1 because s1 is less than s2
        /// 
        /// Eg Input: {A} {B}
        /// Returns:   -1 because s1 is less than s2
        /// 
        /// Eg Input: {BC10} {BC9}
        /// Returns:   1 because s1 is greater than s2
        /// </summary>
        /// <param name="s1"></param>
        /// <param name="s2"></param>
        /// <returns>A negative value if s1 &lt; s2; 0 if s1 == s2; a positive value if s1 &gt; s2</returns>
        public static int CompareAlphaNumeric(string s1, string s2)
        {
            // Apostrophes are compared as '+', and hyphens are dropped so "B-10" orders as "B10".
            s1 = s1.Replace('\'', '+');
            s2 = s2.Replace('\'', '+');
            s1 = s1.Replace("-", "");
            s2 = s2.Replace("-", "");

            int n1 = s1.Length;
            int n2 = s2.Length;

            int thisMarker = 0;
            int thatMarker = 0;

            while (thisMarker < n1 && thatMarker < n2) 
            {
                char thisCh = s1[thisMarker];
                char thatCh = s2[thatMarker];

                // Chunk buffers are sized to the whole string. Unused slots stay '\0' and are
                // trimmed below.
                char[] thisChunk = new char[n1];
                int thisChunkLength = 0;

                char[] thatChunk = new char[n2];
                int thatChunkLength = 0;

                // Collects one run of characters that are all digits or all non-digits.
                do
                {
                    thisChunk[thisChunkLength++] = thisCh;
                    thisMarker++;

                    if (thisMarker >= n1)
                    {
                        break;
                    }

                    thisCh = s1[thisMarker];
                } while (Char.IsDigit(thisCh) == Char.IsDigit(thisChunk[0]));

                do
                {
                    thatChunk[thatChunkLength++] = thatCh;
                    thatMarker++;

                    if (thatMarker >= n2)
                    {
                        break;
                    }

                    thatCh = s2[thatMarker];
                } while (Char.IsDigit(thatCh) == Char.IsDigit(thatChunk[0]));

                String thisStr = new string(thisChunk);
                String thatStr = new string(thatChunk);

                thisStr = thisStr.Trim('\0');
                thatStr = thatStr.Trim('\0');

                bool isNumeric = Char.IsDigit(thisChunk[0]) && Char.IsDigit(thatChunk[0]);

                // Some numbers are so big that the library cant handle them so lets limit the compare to 
                // 9 numbers.

                int result = 0;
                // Nine digits stay below Int32.MaxValue, so Parse cannot overflow. Longer runs
                // fall back to text comparison.
                if(thisStr.Length <= 9 && thatStr.Length <= 9 && isNumeric)
                {
                    int i1 = Int32.Parse(thisStr);
                    int i2 = Int32.Parse(thatStr);

                    // For "BC10" against "BC9", the "BC" chunks tie and 10 against 9 gives a
                    // positive result.
                    result = i1.CompareTo(i2);
                }
                else
                {
                    // Non-numeric or over-long chunks use culture-sensitive string comparison.
                    result = thisStr.CompareTo(thatStr);
                }

                if (result != 0)
                {
                    return result;
                }
            }

            // Reached when every chunk compared equal, and the shorter string after hyphen removal
            // sorts first. "007" against "7" gives 3 - 1 = 2.
            return n1 - n2;
        }
    }
}
