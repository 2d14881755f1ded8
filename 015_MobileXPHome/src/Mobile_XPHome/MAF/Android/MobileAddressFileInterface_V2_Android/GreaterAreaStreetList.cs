/*
 * Looks up a greater area's street ids by position: each call seeks into that area's list and
 * reads one 4-byte id, with no range check.
 */
namespace MobileAddressFileInterface
{
	public class GreaterAreaStreetList : AreaStreetList
	{
		private GreaterAreaRecord iGreaterArea;

		public GreaterAreaStreetList( DataFileReader aReader, GreaterAreaRecord aGreaterArea ) {
			iReader = aReader;
			iGreaterArea = aGreaterArea;
			iNumberOfStreetsInArea = iGreaterArea.NumberOfStreets;
		}

		public override int GetStreetId( int aStreetNumber ) {
			iReader.SeekInGreaterAreaStreetsLists( iGreaterArea.StreetIdsOffset, aStreetNumber );
			int iStreetId = iReader.ReadInt32();
			return iStreetId;
		}
	}
}
