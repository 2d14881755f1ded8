using System;

namespace MobileAddressFileInterface
{
	/// <summary>
	/// Finds full postcodes by binary search over records sorted by normalised name.
	/// </summary>
	class FullPostcodes
	{
		private DataFileReader iReader;

		internal FullPostcodes( DataFileReader aReader ) {
			iReader = aReader;
		}

		// return the id of the first postcode that mathes the text, or -1 on failure
		internal int GetPostcodeMatchingText( string aSearch ) {
			// An empty search matches the first record whenever any exist.
			if ( aSearch.Length == 0 ) {
				if ( iReader.NumberOfFullPostcodes > 0 ) {
					return 0;
				} else {
					return -1;
				}
			} else {
				// lUpper and lLower are exclusive bounds, starting one before the first record and
				// at the count. The loop narrows them until they are adjacent.
				int lUpper = 0 - 1;
				int lLower = iReader.NumberOfFullPostcodes;
				while ( lUpper < lLower - 1 ) {
					int iSplit = ( lUpper + lLower ) / 2;
					PostcodeSearchRecord lPostcode = iReader.GetFullPostcode( iSplit );
					if ( lPostcode == null ) {
						return -1;
					}
					if ( lPostcode.NormalisedName == aSearch ) {
						return iSplit;		// found exact match
					}
					if ( lPostcode.NormalisedName.CompareTo( aSearch ) > 0 ) {
						lLower = iSplit;
					} else {
						lUpper = iSplit;
					}
				}
				// lUpper + 1 is the first record sorting after aSearch, so any name that starts
				// with aSearch sorts there.
				if ( lUpper < iReader.NumberOfFullPostcodes - 1 ) {
					int iSplit = lUpper + 1;
					PostcodeSearchRecord lPostcode = iReader.GetFullPostcode( iSplit );
					if ( lPostcode == null ) {
						return -1;
					}
					if ( lPostcode.NormalisedName.StartsWith( aSearch ) ) {
						return iSplit;		// found match at the end of a postcode
					}
				}
				return -1;	// no match
			}
		}

	}
}
