using System.IO;

namespace MobileAddressFileInterface
{
	/// <summary>
	/// A fixed 12-byte record of three Int32s, read and written in the same order.
	/// </summary>
	public class LocalAreaRecord
	{
		/// <summary>
		/// This must equal the 3 * 4 bytes that Write emits, since DataFileReader uses it to count
		/// and locate records.
		/// </summary>
		public const int Size = 12;     // make sure you update calculations if you change this

		// class members
		private int iAreaTextOffset;
		private int iNumberOfStreets;
		private int iStreetIdsOffset;

		#region Accessors
		public int AreaTextOffset {
			get {
				return iAreaTextOffset;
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
		public LocalAreaRecord( int aAreaTextOffset, int aNumberOfStreets, int aStreetsIdsOffset ) {
			iAreaTextOffset = aAreaTextOffset;
			iNumberOfStreets = aNumberOfStreets;
			iStreetIdsOffset = aStreetsIdsOffset;
		}

		// constructor used when file is open for reading
		public LocalAreaRecord( DataFileReader aReader ) {
			iAreaTextOffset = aReader.ReadInt32();
			iNumberOfStreets = aReader.ReadInt32();
			iStreetIdsOffset = aReader.ReadInt32();
		}

		// write the record to a file
		public void Write( BinaryWriter aWriter ) {
			aWriter.Write( iAreaTextOffset );
			aWriter.Write( iNumberOfStreets );
			aWriter.Write( iStreetIdsOffset );
		}
	}
}
