/*
 * Finds the first street name whose normalised text starts with a search string, by binary search
 * over street name ids 1 to NumberOfStreetNames, which must be sorted by CompareAlphaNumeric. It
 * returns the matching id, or -1 when nothing matches or a record cannot be read.
 */
using System;

namespace MobileAddressFileInterface
{
    class StreetNames
	{
		DataFileReader iReader;

		internal StreetNames(DataFileReader aReader)
		{
			iReader = aReader;
		}

        internal int GetStreetNameMatchingText(string aSearch)
        {
            // Handle the special case of when the search is an empty string
            if (aSearch.Length == 0)
            {
                // This just points to the first valid address record
                if (iReader.NumberOfStreetNames > 0)
                {
                    // An empty search matches everything, so the first id is returned.
                    return 1;
                }

                // The data file is that weird that I dont even want to talk about it
                return -1;
            }

            int top = 0;
            // Top and bottom are exclusive bounds around ids 1 to N; after the loop top is the
            // last id sorting at or below the search, or 0.
            int bottom = iReader.NumberOfStreetNames + 1;

            while (top < bottom - 1)
            {
                int midPoint = (top + bottom) / 2;

                StreetNameRecord record = iReader.GetStreetName(midPoint);
                if (record == null)
                {
                    return -1;
                }

                TextRecord record2 = iReader.GetStreetText(record.StreetTextOffset);
                if (record2 == null)
                {
                    return -1;
                }

                if (record2.NormalisedName == aSearch)
                {
                    return midPoint;
                }

                if (MobileTextUtility.CompareAlphaNumeric(record2.NormalisedName, aSearch) > 0)
                {
                    bottom = midPoint;
                }
                else
                {
                    top = midPoint;
                }
            }

            if (top < iReader.NumberOfStreetNames)
            {
                // The first name sorting after the search is the only prefix candidate. With names
                // ELM, HIGH, MARKET, PARK and search MAR, the loop ends at top 2, so id 3, MARKET,
                // is tested and returned.
                int nextRecord = top + 1;

                StreetNameRecord record = iReader.GetStreetName(nextRecord);
                if (record == null)
                {
                    return -1;
                }

                TextRecord record2 = iReader.GetStreetText(record.StreetTextOffset);
                if (record2 == null)
                {
                    return -1;
                }

                if (record2.NormalisedName.StartsWith(aSearch))
                {
                    return nextRecord;
                }

                return -1;
            }

            return -1;
        }
	}
}
