/*
 * Reads an address data file through one read-only FileStream. The constructor parses the header,
 * picks the V1 or V2 header layout from its flags, and derives each section's record count from
 * the gap between neighbouring section offsets. Each getter seeks the shared stream to a computed
 * offset and passes the reader to a record constructor, which reads its fields from there with the
 * Read helpers. All lookups share one stream position, so a record must be fully built before the
 * next seek. When the file is missing or its flags are unknown, no stream is kept.
 */
using System;
using System.Text;
using System.IO;

namespace MobileAddressFileInterface
{
	public class DataFileReader
	{
		// class members
		private Header iFileHeader = null;
		private FileStream iStream;
		private Encoding iEncoding;
		//
		private int iNumberOfGreaterAreas;
		private int iNumberOfLocalAreas;
		private int iNumberOfStreets;
		private int iNumberOfStreetNames;
		private int iNumberOfPostcodes;
		private int iNumberOfFullPostcodes;
		private int iSizeOfLocalAreaList;
		private int iSizeOfStreetLocalAreaList;

		#region Accessors
		/// <summary>
		/// Returns 0 only when the file was missing; an incompatible header still leaves the header
		/// object holding the version it read.
		/// </summary>
		public int Version {
			get {
				if ( iFileHeader == null ) {
					return 0;
				}
				return iFileHeader.Version;
			}
		}

		public int CodePage {
			get {
				if ( iFileHeader == null ) {
					return 0;
				}
				return iFileHeader.Codepage;
			}
		}

		public Encoding Encoding {
			get {
				return iEncoding;
			}
		}

		public int NumberOfGreaterAreas {
			get {
				return iNumberOfGreaterAreas;
			}
		}

		public int NumberOfLocalAreas {
			get {
				return iNumberOfLocalAreas;
			}
		}

		public int NumberOfStreets {
			get {
				return iNumberOfStreets;
			}
		}

		public int NumberOfStreetNames {
			get {
				return iNumberOfStreetNames;
			}
		}

		public int NumberOfPostcodes {
			get {
				return iNumberOfPostcodes;
			}
		}

		public int NumberOfFullPostcodes {
			get {
				return iNumberOfFullPostcodes;
			}
		}

		public int SizeOfLocalAreaList {
			get {
				return iSizeOfLocalAreaList;
			}
		}

		public int SizeOfStreetLocalAreaList {
			get {
				return iSizeOfStreetLocalAreaList;
			}
		}

		public Header Header {
			get {
				return iFileHeader;
			}
		}
		#endregion

		// constructor uses file path to read datafile from disk
		public DataFileReader( string aDataFilePath ) {
			if ( System.IO.File.Exists( aDataFilePath ) ) {
				iStream = new FileStream( aDataFilePath, FileMode.Open, FileAccess.Read );
				// Unknown flag bits make LoadFileHeader return false, and the stream is closed so
				// the reader keeps no open file.
				if ( !LoadFileHeader() ) {
					iStream.Close();
					iStream = null;
					return;
				}
				// The header's postcode lengths reach the record classes before the counts below
				// divide by PostcodeRecord.Size and PostcodeSearchRecord.Size.
				PostcodeRecord.InitialiseMetaData( iFileHeader.PostcodeNormalisedLength, 
												   iFileHeader.PostcodeDisplayLength );
				PostcodeSearchRecord.InitialiseMetaData( iFileHeader.FullPostcodeNormalisedLength, 
														 iFileHeader.FullPostcodeDisplayLength );
				//
				iNumberOfGreaterAreas = ( int )( iFileHeader.LocalAreasOffset - iFileHeader.GreaterAreasOffset ) / GreaterAreaRecord.Size;
				iNumberOfLocalAreas = ( int )( iFileHeader.StreetsOffset - iFileHeader.LocalAreasOffset ) / LocalAreaRecord.Size;
				iNumberOfStreets = ( int )( iFileHeader.StreetNamesOffset - iFileHeader.StreetsOffset ) / StreetRecord.Size( iFileHeader );
				iNumberOfStreetNames = ( int )( iFileHeader.PostcodesOffset - iFileHeader.StreetNamesOffset ) / StreetNameRecord.Size;
				iNumberOfPostcodes = ( int )( iFileHeader.PostcodeSearchOffset - iFileHeader.PostcodesOffset ) / PostcodeRecord.Size;
				iNumberOfFullPostcodes = ( int )( iFileHeader.LocalAreaListOffset - iFileHeader.PostcodeSearchOffset ) / PostcodeSearchRecord.Size;
				iSizeOfLocalAreaList = ( int )( iFileHeader.GreaterAreaStreetsListOffset - iFileHeader.LocalAreaListOffset );
				iSizeOfStreetLocalAreaList = ( int )( iFileHeader.GreaterAreaTextOffset - iFileHeader.StreetLocalAreaListOffset );
				iEncoding = Encoding.GetEncoding( iFileHeader.Codepage );
			} else {
				iStream = null;
			}
		}

		/// <summary>
		/// Valid ids run from 0 to count - 1, and id 3 reads at GreaterAreasOffset + 60; any other
		/// id gives null without moving the stream.
		/// </summary>
		public GreaterAreaRecord GetGreaterArea( int aGreaterAreaId ) {
			if ( ( aGreaterAreaId >= 0 ) && ( aGreaterAreaId < iNumberOfGreaterAreas ) ) {
				long lOffset = iFileHeader.GreaterAreasOffset + ( aGreaterAreaId * GreaterAreaRecord.Size );
				iStream.Seek( lOffset, SeekOrigin.Begin );
				return new GreaterAreaRecord( this );
			} else {
				return null;
			}
		}

		public LocalAreaRecord GetLocalArea( int aLocalAreaId ) {
			if ( ( aLocalAreaId >= 0 ) && ( aLocalAreaId < iNumberOfLocalAreas ) ) {
				long lOffset = iFileHeader.LocalAreasOffset + ( aLocalAreaId * LocalAreaRecord.Size );
				iStream.Seek( lOffset, SeekOrigin.Begin );
				return new LocalAreaRecord( this );
			} else {
				return null;
			}
		}

		/// <summary>
		/// aGreaterArea.LocalAreasOffset is a byte offset into a list of 4-byte local area ids, so
		/// offset 40 and area number 2 read at LocalAreaListOffset + 48.
		/// </summary>
		public int GetLocalAreaId( GreaterAreaRecord aGreaterArea, int aAreaNumber ) {
			if ( ( aAreaNumber < 0 ) || ( aAreaNumber >= aGreaterArea.NumberOfLocalAreas ) ) {
				return -1;
			}
			long lOffset = iFileHeader.LocalAreaListOffset + aGreaterArea.LocalAreasOffset + aAreaNumber   * sizeof( Int32 );
			iStream.Seek( lOffset, SeekOrigin.Begin );
			int iLocalAreaId = ReadInt32();
			return iLocalAreaId;
		}

		public StreetRecord GetStreet( int aStreetId ) {
			if ( ( aStreetId >= 0 ) && ( aStreetId < iNumberOfStreets ) ) {
				long lOffset = iFileHeader.StreetsOffset + ( aStreetId * StreetRecord.Size( iFileHeader ) );
				iStream.Seek( lOffset, SeekOrigin.Begin );
				return new StreetRecord( this );
			} else {
				return null;
			}
		}
		
		/// <summary>
		/// Street name ids are 1-based: id 1 reads at StreetNamesOffset, id 0 is rejected, and id 3
		/// reads at StreetNamesOffset + 2 × Size.
		/// </summary>
		public StreetNameRecord GetStreetName( int aStreetNameId ) {
			if ( ( aStreetNameId > 0 )  && ( aStreetNameId <= iNumberOfStreetNames ) ) {
				long lOffset = iFileHeader.StreetNamesOffset + ( aStreetNameId - 1 ) * StreetNameRecord.Size;
				iStream.Seek( lOffset, SeekOrigin.Begin );
				return new StreetNameRecord( this );
			} else {
				return null;
			}
		}

		/// <summary>
		/// The upper bound is checked on the byte offset, not the id: the record must start before
		/// the full-postcode section.
		/// </summary>
		public PostcodeRecord GetPostcode( int aPostcodeId ) {
			if ( aPostcodeId >= 0 ) {
				long lOffset = iFileHeader.PostcodesOffset + ( aPostcodeId * PostcodeRecord.Size );
				if ( lOffset < iFileHeader.PostcodeSearchOffset ) {
					iStream.Seek( lOffset, SeekOrigin.Begin );
					return new PostcodeRecord( this );
				} else {
					return null;
				}
			} else {
				return null;
			}
		}

		/// <summary>
		/// Bounded by the local area list start; in a V1 file this section is empty, so lookups
		/// give null.
		/// </summary>
		public PostcodeSearchRecord GetFullPostcode( int aPostcodeId ) {
			if ( aPostcodeId >= 0 ) {
				long lOffset = iFileHeader.PostcodeSearchOffset + ( aPostcodeId * PostcodeSearchRecord.Size );
				if ( lOffset < iFileHeader.LocalAreaListOffset ) {
					iStream.Seek( lOffset, SeekOrigin.Begin );
					return new PostcodeSearchRecord( this );
				} else {
					return null;
				}
			} else {
				return null;
			}
		}

		public void SeekToLocalAreaLists() {
			iStream.Seek( iFileHeader.LocalAreaListOffset, SeekOrigin.Begin);
		}

		/// <summary>
		/// aOffsetOfList is a byte offset within the section and entries are 4-byte street ids;
		/// nothing is range-checked, so the caller must keep aStreetWithinList below the area's
		/// street count.
		/// </summary>
		public void SeekInGreaterAreaStreetsLists( int aOffsetOfList, int aStreetWithinList ) {
			long lOffset = iFileHeader.GreaterAreaStreetsListOffset + aOffsetOfList + aStreetWithinList * 4;
			iStream.Seek( lOffset, SeekOrigin.Begin );
		}

		public void SeekInLocalAreaStreetsLists( int aOffsetOfList, int aStreetWithinList ) {
			long lOffset = iFileHeader.LocalAreaStreetsListOffset + aOffsetOfList + aStreetWithinList * 4;
			iStream.Seek( lOffset, SeekOrigin.Begin );
		}

		/// <summary>
		/// Reads the 4-byte area id at the given position in one street's list, with no range
		/// check.
		/// </summary>
		internal int GetStreetsLocalAreaListAreaId( int aStreetsOffset, int aAreaNumberWithinList ) {
			long lOffset = iFileHeader.StreetLocalAreaListOffset + aStreetsOffset + aAreaNumberWithinList * 4;
			iStream.Seek( lOffset, SeekOrigin.Begin );
			int iAreaId = ReadInt32();
			return iAreaId;
		}

		/// <summary>
		/// Each text section ends where the next begins: greater-area text at local-area text,
		/// local-area text at street text, street text at the addresses.
		/// </summary>
		public TextRecord GetGreaterAreaText( int aGreaterAreaTextOffset ) {
			return GetTextRecord( aGreaterAreaTextOffset, iFileHeader.GreaterAreaTextOffset, iFileHeader.LocalAreaTextOffset );
		}

		public TextRecord GetLocalAreaText( int aLocalAreaTextOffset ) {
			return GetTextRecord( aLocalAreaTextOffset, iFileHeader.LocalAreaTextOffset, iFileHeader.StreetTextOffset );
		}

		public TextRecord GetStreetText( int aRecordOffset ) {
			return GetTextRecord( aRecordOffset, iFileHeader.StreetTextOffset, iFileHeader.AddressesOffset );
		}

		public AddressRecord GetAddressRecord( int aAddressOffset ) {
			// Addresses are stored in a heap, so only a positive offset is valid
			if ( aAddressOffset < 0 ) {
				return null;
			} else {
				long lAddressOffset = iFileHeader.AddressesOffset + aAddressOffset;
				if ( lAddressOffset > iFileHeader.RoadPathsOffset ){
					return null;
				} else {
					iStream.Seek( lAddressOffset, SeekOrigin.Begin );
					return new AddressRecord( this );
				}
			}
		}

		/// <summary>
		/// The offset is relative to aBaseAddress and must land before aCeilingAddress: base 1000,
		/// ceiling 1500 and offset 499 read at 1499, while offset 500 gives null.
		/// </summary>
		private TextRecord GetTextRecord( int aRecordOffset, uint aBaseAddress, uint aCeilingAddress ) {
			if ( aRecordOffset < 0 ) {
				return null;
			} else{
				long lRecordOffset = aBaseAddress + aRecordOffset;
				if ( lRecordOffset >= aCeilingAddress ) {
					return null;
				} else {
					iStream.Seek( lRecordOffset, SeekOrigin.Begin );
					return new TextRecord( this ); 
				}
			}
		}

		internal RoadPathRecord GetRoadPathRecord( long aAbsoluteOffset ) {
			if ( ( aAbsoluteOffset < iFileHeader.RoadPathsOffset ) || ( aAbsoluteOffset >= iStream.Length ) ) {
				return null;
			}
			iStream.Seek( aAbsoluteOffset, SeekOrigin.Begin );
			return new RoadPathRecord( this, aAbsoluteOffset );
		}

		internal RoadPathRecord GetRoadPathRecord( int aRoadPathsOffset, int aRequiredPathNumber ) {
			// Road paths are stored in a heap, so only a positive offset is valid
			if ( aRoadPathsOffset < 0 ) {
				return null;
			}
			long lRoadPathOffset = iFileHeader.RoadPathsOffset + aRoadPathsOffset;
			if ( lRoadPathOffset > iStream.Length ) {
				return null;
			}
			iStream.Seek( lRoadPathOffset, SeekOrigin.Begin );
			// Records are reached by building each in turn, so each RoadPathRecord must leave the
			// stream just past its own data; aRequiredPathNumber is 0-based, so 2 builds three
			// records and returns the third. Reaching the stream's end first gives null.
			int iPathNumber = 0;
			while ( iStream.Position < iStream.Length ) {
				RoadPathRecord lPath = new RoadPathRecord( this, iStream.Position ); 
				if ( iPathNumber++ == aRequiredPathNumber ) {
					return lPath;
				}
			}
			return null;
		}

		/// <summary>
		/// Only the first three Int32 values are shared by both layouts; the flags decide whether
		/// more is read and in which layout.
		/// </summary>
		private bool LoadFileHeader() {
			iFileHeader = new Header();
            iFileHeader.Version = ReadInt32();
            iFileHeader.Codepage = ReadInt32();
			iFileHeader.Flags = ReadInt32();
			if ( iFileHeader.CompatibleWithSoftware ) {
				if ( iFileHeader.SupportsPostcodeSearch ) {
					LoadFileHeaderV2();
				} else {
					LoadFileHeaderV1();
				}
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Reads the 72-byte V1 header in file order. The defaults set near the end do not touch
		/// the stream, so the final read still takes the field stored right after AddressesOffset.
		/// </summary>
		private void LoadFileHeaderV1() {
			iFileHeader.GreaterAreasOffset = ReadUInt32();                  
			iFileHeader.LocalAreasOffset = ReadUInt32();
			iFileHeader.StreetsOffset = ReadUInt32();
			iFileHeader.StreetNamesOffset = ReadUInt32();
			iFileHeader.PostcodesOffset = ReadUInt32();
			iFileHeader.PostcodeNormalisedLength = ReadInt16();
			iFileHeader.PostcodeDisplayLength = ReadInt16();
			iFileHeader.LocalAreaListOffset = ReadUInt32();
			iFileHeader.GreaterAreaStreetsListOffset = ReadUInt32();
			iFileHeader.LocalAreaStreetsListOffset = ReadUInt32();
			iFileHeader.StreetLocalAreaListOffset = ReadUInt32();
			iFileHeader.GreaterAreaTextOffset = ReadUInt32();               
			iFileHeader.LocalAreaTextOffset = ReadUInt32();
			iFileHeader.StreetTextOffset = ReadUInt32();
			iFileHeader.AddressesOffset = ReadUInt32();

			// new attributes not found in V1
			iFileHeader.PostcodeSearchOffset = iFileHeader.LocalAreaListOffset;
			iFileHeader.FullPostcodeNormalisedLength = 0;
			iFileHeader.FullPostcodeDisplayLength = 0;
			//
			iFileHeader.RoadPathsOffset = ReadUInt32();
		}

		/// <summary>
		/// Reads the 80-byte V2 header in the order Header.Write emits it, with the search offset
		/// and full-postcode lengths between the postcode lengths and the local area list offset.
		/// </summary>
		private void LoadFileHeaderV2() {
			iFileHeader.GreaterAreasOffset = ReadUInt32();
			iFileHeader.LocalAreasOffset = ReadUInt32();
			iFileHeader.StreetsOffset = ReadUInt32();
			iFileHeader.StreetNamesOffset = ReadUInt32();
			iFileHeader.PostcodesOffset = ReadUInt32();
			iFileHeader.PostcodeNormalisedLength = ReadInt16();
			iFileHeader.PostcodeDisplayLength = ReadInt16();
			iFileHeader.PostcodeSearchOffset = ReadUInt32();
			iFileHeader.FullPostcodeNormalisedLength = ReadInt16();
			iFileHeader.FullPostcodeDisplayLength = ReadInt16();
			iFileHeader.LocalAreaListOffset = ReadUInt32();
			iFileHeader.GreaterAreaStreetsListOffset = ReadUInt32();
			iFileHeader.LocalAreaStreetsListOffset = ReadUInt32();
			iFileHeader.StreetLocalAreaListOffset = ReadUInt32();
			iFileHeader.GreaterAreaTextOffset = ReadUInt32();
			iFileHeader.LocalAreaTextOffset = ReadUInt32();
			iFileHeader.StreetTextOffset = ReadUInt32();
			iFileHeader.AddressesOffset = ReadUInt32();
			iFileHeader.RoadPathsOffset = ReadUInt32();
		}

		/// <summary>
		/// Decodes in machine byte order with BitConverter; when fewer than 4 bytes remain it
		/// returns 0, the same as a stored zero.
		/// </summary>
		internal int ReadInt32() {
			byte[] lInt32 = new byte[4];
			if ( iStream.Read( lInt32, 0, 4 ) == 4 ) {
				return BitConverter.ToInt32( lInt32, 0 );
			} else {
				return 0;
			}			
		}

		internal uint ReadUInt32() {
			byte[] lInt32 = new byte[4];
			if ( iStream.Read( lInt32, 0, 4 ) == 4 ) {
				return BitConverter.ToUInt32( lInt32, 0 );
			} else {
				return 0;
			}			
		}

		internal short ReadInt16() {
			byte[] lInt16 = new byte[2];
			if ( iStream.Read( lInt16, 0, 2 ) == 2 ) {
				return BitConverter.ToInt16( lInt16, 0 );
			} else {
				return 0;
			}			
		}

		/// <summary>
		/// Gives 0 to 255, or -1 at the end of the stream.
		/// </summary>
		internal int ReadByte() {
			return iStream.ReadByte();
		}

		/// <summary>
		/// Returns null rather than a partial array when the read comes up short.
		/// </summary>
		internal byte[] ReadBytes( int iNumberOfBytes ) {
			byte[] lByteArray = new byte[iNumberOfBytes];
			if ( iStream.Read( lByteArray, 0, iNumberOfBytes ) == iNumberOfBytes ) {
				return lByteArray;
			} else {
				return null;
			}			
		}

		/// <summary>
		/// Decodes with the file's code page; a short read gives an empty string.
		/// </summary>
		internal string ReadChars( int iNumberOfBytes ) {
			byte[] lByteArray = new byte[iNumberOfBytes];
			if ( iStream.Read( lByteArray, 0, iNumberOfBytes ) == iNumberOfBytes ) {
				return iEncoding.GetString( lByteArray, 0, iNumberOfBytes );
			}
			return String.Empty;
		}
	}
}
