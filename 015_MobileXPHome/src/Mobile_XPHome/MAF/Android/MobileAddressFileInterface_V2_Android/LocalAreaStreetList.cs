/*
 * Looks up a local area's street ids by position, seeking into that area's list and reading one
 * 4-byte id per call without a range check.
 */
namespace MobileAddressFileInterface
{
	public class LocalAreaStreetList : AreaStreetList
	{
		private LocalAreaRecord iLocalArea;

		public LocalAreaStreetList( DataFileReader aReader, LocalAreaRecord aLocalArea ) {
			iReader = aReader;
			iLocalArea = aLocalArea;
			iNumberOfStreetsInArea = iLocalArea.NumberOfStreets;
		}

		public override int GetStreetId( int aStreetNumber ) {
			iReader.SeekInLocalAreaStreetsLists( iLocalArea.StreetIdsOffset, aStreetNumber );
			int iStreetId = iReader.ReadInt32();
			return iStreetId;
		}
	}
}
