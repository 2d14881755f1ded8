/*
 * Gives access to the local areas of one greater area: it turns a position in that greater area's
 * list into a local area id and its text, and finds the first area whose name matches a search
 * string. A greater area id that the reader rejects leaves the count at -1, and every lookup then
 * returns null or -1.
 */
using System;

namespace MobileAddressFileInterface
{
	public class LocalAreaList
	{
		private DataFileReader iReader;
		private GreaterAreaRecord iGreaterArea;

		private Int32 iNumberOfAreas = -1;

		public Int32 NumberOfAreas {
			get {
				return iNumberOfAreas;
			}
		}

		public LocalAreaList( DataFileReader aReader, Int32 aGreaterAreaId ) {
			iReader = aReader;
			iGreaterArea = iReader.GetGreaterArea( aGreaterAreaId );
			if ( iGreaterArea != null ) {
				iNumberOfAreas = iGreaterArea.NumberOfLocalAreas;
			}
		}

		// returns the id of the first local area (within the constructing greater area) that mathes
		// the text, or -1 on failure
		public int GetAreaNumberMatchingText( string aSearch ) {
			if ( aSearch.Length == 0 ) {
				if ( iNumberOfAreas > 0 ) {
					return 0;
				} else {
					return -1;
				}
			}
			// A binary search that assumes names are in ascending normalised order. Searching "C"
			// among "A", "B", "C", "D" splits at 1 and sets lUpper to 2, then splits at 3 and sets
			// lLower to 2. The loop then ends, and the prefix check finds "C" at position 2.
			int lUpper = -1;
			int lLower = iNumberOfAreas;
			int lSplit;
			TextRecord lAreaText;
			while ( lUpper < lLower ) {
				lSplit = ( lUpper + lLower ) / 2;
				lAreaText = GetAreaText( lSplit );
				if ( lAreaText == null ) {
					return -1;
				}
				if ( lAreaText.NormalisedName == aSearch ) {
					return lSplit;		// found exact match
				}
				if ( lAreaText.NormalisedName.CompareTo( aSearch ) > 0 ) {
					lLower = lSplit - 1;
				} else {
					lUpper = lSplit + 1;
				}
			}
			// With no exact hit, a prefix match is tried at max(lUpper, 0) and then at the next
			// position.
			int iMatchedSubstring = Math.Max( lUpper, 0 );
			lAreaText = GetAreaText( iMatchedSubstring );
			if ( lAreaText == null ) {
				return -1;
			}
			if ( lAreaText.NormalisedName.StartsWith( aSearch ) ) {
				return iMatchedSubstring;
			}
			int iOtherAreaToCheck = iMatchedSubstring + 1;
			if ( iOtherAreaToCheck < iNumberOfAreas ) {
				lAreaText = GetAreaText( iOtherAreaToCheck );
				if ( lAreaText.NormalisedName.StartsWith( aSearch ) ) {
					return iOtherAreaToCheck;
				}
			}
			return -1;	// no match
		}

		public TextRecord GetAreaText( int aAreaNumber ) {
			if ( iGreaterArea != null ) {
				int iLocalAreaId = iReader.GetLocalAreaId( iGreaterArea, aAreaNumber );
				if ( iLocalAreaId >= 0 ) {
					LocalAreaRecord lLocalArea = iReader.GetLocalArea( iLocalAreaId );
					if ( lLocalArea != null ) {
						return iReader.GetLocalAreaText( lLocalArea.AreaTextOffset );
					} else {
						return null;
					}
				} else {
					return null;
				}
			} else {
				return null;
			}
		}

		public int GetAreaId( int aAreaNumber ) {
			if ( iGreaterArea != null ) {
				return iReader.GetLocalAreaId( iGreaterArea, aAreaNumber );
			} else {
				return -1;
			}
		}
	}
}
