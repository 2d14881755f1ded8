/*
 * Holds one fixed-size greater area entry of five Int32 fields, read by the reader constructor and
 * written by Write in the same order. When a file is being built, the counts start at 0 and
 * CountStreets adds up local areas and streets.
 */
using System.IO;

namespace MobileAddressFileInterface
{
	public class GreaterAreaRecord
	{
		/// <summary>
		/// Five 4-byte fields make 5 × 4 = 20 bytes; DataFileReader uses this to count and locate
		/// greater area records.
		/// </summary>
		public const int Size = 20;		// make sure you update calculations if you change this

		// class members
		private int iAreaTextOffset;

		private int iNumberOfLocalAreas;
		private int iLocalAreasOffset;

		private int iNumberOfStreets;
		private int iStreetIdsOffset;

		#region Accessors
		public int AreaTextOffset {
			get {
				return iAreaTextOffset;
			}
		}

		public int NumberOfLocalAreas {
			get {
				return iNumberOfLocalAreas;
			}
		}

		public int LocalAreasOffset {
			get {
				return iLocalAreasOffset;
			}
		}

		public int NumberOfStreets {
			get {
				return iNumberOfStreets;
			}
		}

		public int StreetIdsOffset {
			get {
				return iStreetIdsOffset;
			}
		}
		#endregion

		// constructor for writing multiple area records to a datafile
		public GreaterAreaRecord( int aAreaTextOffset, int aLocalAreasOffset, int aStreetsIdsOffset ) {
			iAreaTextOffset = aAreaTextOffset;
			iNumberOfLocalAreas = 0;
			iLocalAreasOffset = aLocalAreasOffset;
			iNumberOfStreets = 0;
			iStreetIdsOffset = aStreetsIdsOffset;
		}

		// constructor used when file is open for reading
		public GreaterAreaRecord( DataFileReader aReader ) {
			iAreaTextOffset = aReader.ReadInt32();
			iNumberOfLocalAreas = aReader.ReadInt32();
			iLocalAreasOffset = aReader.ReadInt32();
			iNumberOfStreets = aReader.ReadInt32();
			iStreetIdsOffset = aReader.ReadInt32();
		}

		public void Write( BinaryWriter aWriter ) {
			aWriter.Write( iAreaTextOffset );
			aWriter.Write( iNumberOfLocalAreas );
			aWriter.Write( iLocalAreasOffset );
			aWriter.Write( iNumberOfStreets );
			aWriter.Write( iStreetIdsOffset );
		}

		/// <summary>
		/// Dummy local areas add their streets but not to the local area count: CountStreets(7,
		/// false) then CountStreets(3, true) gives 1 local area and 10 streets.
		/// </summary>
		public void CountStreets( int aStreetsInLocalArea, bool aIsDummyLocalArea ) {
			if ( ! aIsDummyLocalArea ) {
				iNumberOfLocalAreas++;
			}
			iNumberOfStreets += aStreetsInLocalArea;
		}

	}
}
