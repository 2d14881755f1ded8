/*
 * Lists all greater areas and finds an area's text through its record's text offset; an unknown id
 * gives null.
 */
namespace MobileAddressFileInterface
{
	public class GreaterAreas : Areas
	{ 
		// constructor
		public GreaterAreas( DataFileReader aReader ) {
			iReader = aReader;
			iNumberOfAreas = iReader.NumberOfGreaterAreas;
		}
	
		public override TextRecord GetAreaText( int aAreaId ) {
			GreaterAreaRecord lRecord = iReader.GetGreaterArea( aAreaId );
			if ( lRecord != null ) {
				return iReader.GetGreaterAreaText( lRecord.AreaTextOffset );
			} else {
				return null;
			}
		}
	}
}
