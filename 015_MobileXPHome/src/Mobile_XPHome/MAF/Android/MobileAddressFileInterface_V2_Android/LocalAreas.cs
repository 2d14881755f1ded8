/*
 * Lists all local areas; an area's text comes from its record's text offset, and an unknown id
 * gives null.
 */
namespace MobileAddressFileInterface
{
	public class LocalAreas : Areas
	{ 
		// constructor
		public LocalAreas( DataFileReader aReader ) {
			iReader = aReader;
			iNumberOfAreas = iReader.NumberOfLocalAreas;
		}
	
		public override TextRecord GetAreaText( int aAreaId ) {
			LocalAreaRecord lRecord = iReader.GetLocalArea( aAreaId );
			if ( lRecord != null ) {
				return iReader.GetLocalAreaText( lRecord.AreaTextOffset );
			} else {
				return null;
			}
		}
	}
}
