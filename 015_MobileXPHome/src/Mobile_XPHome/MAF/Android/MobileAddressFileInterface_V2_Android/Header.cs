/*
 * Holds the data file header: format version, code page, feature flags, the byte offset of each
 * section and the postcode field lengths. Writers use the two-argument constructor, fill in every
 * offset and length, then call Write, which refuses to emit a header with any of them unset.
 * Readers use the parameterless constructor and set the fields from the file. Unset offsets stay
 * 0, and unset lengths and flags stay -1, which is what Write's checks test for.
 */
using System;
using System.IO;

namespace MobileAddressFileInterface
{
	public class Header
	{
		/// <summary>
		/// Matches what Write emits: 3 Int32 and 15 UInt32 at 4 bytes each plus 4 Int16 at 2 bytes,
		/// so 12 + 60 + 8 = 80.
		/// </summary>
		public const Int32 HeaderSize = 80;
		/// <summary>
		/// When Flags has bit value 1 set, DataFileReader reads the V2 layout with the postcode
		/// search section; 2 is the only other bit a compatible file may set.
		/// </summary>
		private const Int32 FlagSupportPostcodeSearch = 1;
		private const Int32 FlagSupportAreaQualification = 2;
		
		// members
		private int iVersion = -1;
		private int iCodepage = -1;
        private int iFlags = -1;

		/// <summary>
		/// Offsets are absolute byte positions from the start of the file; 0 means unset and makes
		/// Write fail.
		/// </summary>
		private UInt32 iGreaterAreasOffset = 0;
		private UInt32 iLocalAreasOffset = 0;
		private UInt32 iStreetsOffset = 0;
		private UInt32 iStreetNamesOffset = 0;
		private UInt32 iPostcodesOffset = 0;
		/// <summary>
		/// Lengths start at -1 so Write can tell they were never set; 0 is accepted, and the V1
		/// reader sets the full-postcode lengths to 0.
		/// </summary>
		private Int16 iPostcodeNormalisedLength = -1;
		private Int16 iPostcodeDisplayLength = -1;
		private UInt32 iPostcodeSearchOffset = 0;
		private Int16 iFullPostcodeNormalisedLength = -1;
		private Int16 iFullPostcodeDisplayLength = -1;
		private UInt32 iLocalAreaListOffset = 0;
		private UInt32 iGreaterAreaStreetsListOffset = 0;
		private UInt32 iLocalAreaStreetListOffset = 0;
		private UInt32 iStreetLocalAreaListOffset = 0;
		private UInt32 iGreaterAreaTextOffset = 0;
		private UInt32 iLocalAreaTextOffset = 0;
		private UInt32 iStreetTextOffset = 0;
		private UInt32 iAddressesOffset = 0;
		private UInt32 iRoadPathsOffset = 0;

		// accessors and mutators
		#region Access Methods

		public int Version {
			get {
				return iVersion;
			}
			set {
				iVersion = value;
			}
		}

		public int Codepage {
			get {
				return iCodepage;
			}
			set {
				iCodepage = value;
			}
		}

        public int Flags {
			get {
				return iFlags;
			}
			set {
				iFlags = value;
			}
		}

        public UInt32 GreaterAreasOffset {
            get {
                return iGreaterAreasOffset;
            }
            set {
                iGreaterAreasOffset = value;
            }
        }

        public UInt32 LocalAreasOffset {
            get {
                return iLocalAreasOffset;
            }
            set {
                iLocalAreasOffset = value;
            }
        }

        public UInt32 StreetsOffset {
            get {
                return iStreetsOffset;
            }
            set {
                iStreetsOffset = value;
            }
        }

        public UInt32 StreetNamesOffset {
            get {
                return iStreetNamesOffset;
            }
            set {
                iStreetNamesOffset = value;
            }
        }

        public UInt32 PostcodesOffset {
            get {
                return iPostcodesOffset;
            }
            set {
                iPostcodesOffset = value;
            }
        }

        public Int16 PostcodeNormalisedLength {
            get {
                return iPostcodeNormalisedLength;
            }
            set {
                iPostcodeNormalisedLength = value;
            }
        }

        public Int16 PostcodeDisplayLength {
            get {
                return iPostcodeDisplayLength;
            }
            set {
                iPostcodeDisplayLength = value;
            }
        }

        public UInt32 PostcodeSearchOffset {
			get {
				return iPostcodeSearchOffset;
			}
			set {
				iPostcodeSearchOffset = value;
			}
		}

        public Int16 FullPostcodeNormalisedLength {
			get {
				return iFullPostcodeNormalisedLength;
			}
			set {
				iFullPostcodeNormalisedLength = value;
			}
		}

        public Int16 FullPostcodeDisplayLength {
			get {
				return iFullPostcodeDisplayLength;
			}
			set {
				iFullPostcodeDisplayLength = value;
			}
		}

        public UInt32 LocalAreaListOffset {
			get {
				return iLocalAreaListOffset;
			}
			set {
				iLocalAreaListOffset = value;
			}
		}

        public UInt32 GreaterAreaStreetsListOffset {
			get {
				return iGreaterAreaStreetsListOffset;
			}
			set {
				iGreaterAreaStreetsListOffset = value;
			}
		}

        public UInt32 LocalAreaStreetsListOffset {
			get {
				return iLocalAreaStreetListOffset;
			}
			set {
				iLocalAreaStreetListOffset = value;
			}
		}

        public UInt32 StreetLocalAreaListOffset {
			get {
				return iStreetLocalAreaListOffset;
			}
			set {
				iStreetLocalAreaListOffset = value;
			}
		}

        public UInt32 GreaterAreaTextOffset {
            get {
                return iGreaterAreaTextOffset;
            }
            set {
                iGreaterAreaTextOffset = value;
            }
        }

        public UInt32 LocalAreaTextOffset {
            get {
                return iLocalAreaTextOffset;
            }
            set {
                iLocalAreaTextOffset = value;
            }
        }

        public UInt32 StreetTextOffset {
            get {
                return iStreetTextOffset;
            }
            set {
                iStreetTextOffset = value;
            }
        }

        public UInt32 AddressesOffset {
            get {
                return iAddressesOffset;
            }
            set {
                iAddressesOffset = value;
            }
        }

		public UInt32 RoadPathsOffset {
			get {
				return iRoadPathsOffset;
			}
			set {
				iRoadPathsOffset = value;
			}
		}

		public bool SupportsPostcodeSearch {
			get {
				return ( iFlags & FlagSupportPostcodeSearch ) > 0;
			}
		}

		public bool SupportsAreaQualification {
			get {
				return ( iFlags & FlagSupportAreaQualification ) > 0;
			}
		}

		/// <summary>
		/// True only when no bits other than 1 and 2 are set: Flags 3 passes, 4 or 6 fails, and the
		/// initial -1 fails because every bit is set.
		/// </summary>
		public bool CompatibleWithSoftware {
			get {
				return ( iFlags  & ~( FlagSupportPostcodeSearch | FlagSupportAreaQualification ) ) == 0;
			}
		}

		#endregion

		// constructor initialises versioning and codepages
		public Header( Int32 aVersion, Int32 aCodePage ) {
			iVersion = aVersion;
			iCodepage = aCodePage;
            // New headers claim both features, so the V2 layout Write emits matches the flags it
            // writes.
            iFlags = FlagSupportPostcodeSearch | FlagSupportAreaQualification;
		}

		/// <summary>
		/// Used by the reader, which then sets the fields from the file.
		/// </summary>
		public Header() {
		}

		// methods for writing header to datafile
        public bool Write( BinaryWriter aDataFile, UInt32 aOffset, out String aDiagnostic ) {
			// Returns false with a diagnostic and writes nothing when a check fails; on success
			// the writer sits just past the 80-byte header.
			aDiagnostic = String.Empty;

			// some sanity checking
			if ( ( iGreaterAreasOffset == 0 ) ||
				 ( iLocalAreasOffset == 0 ) ||
				 ( iStreetsOffset == 0 ) ||
				 ( iStreetNamesOffset == 0 ) ||
				 ( iPostcodesOffset == 0 ) ||
				 ( iPostcodeSearchOffset == 0 ) ||
				 ( iLocalAreaListOffset == 0 ) ||
				 ( iGreaterAreaStreetsListOffset == 0 ) ||
				 ( iLocalAreaStreetListOffset == 0 ) ||
				 ( iStreetLocalAreaListOffset == 0 ) ||
				 ( iGreaterAreaTextOffset == 0 ) ||
				 ( iLocalAreaTextOffset == 0 ) ||
				 ( iStreetTextOffset == 0 ) ||
				 ( iAddressesOffset == 0 ) ||
				 ( iRoadPathsOffset == 0 ) ) {
					aDiagnostic = "Mobile Address Datafile Header Write: not all offsets initialised";
					return false;
			}
			// The length checks allow 0 but not the -1 default.
			if ( ( iPostcodeNormalisedLength < 0 ) ||
				 ( iPostcodeDisplayLength < 0 ) ) {
					aDiagnostic = "Mobile Address Datafile Header Write: postcode attributes not initialised";
					return false;
			}
			if ( ( iFullPostcodeNormalisedLength < 0 ) ||
				 ( iFullPostcodeDisplayLength < 0 ) ) {
					aDiagnostic = "Mobile Address Datafile Header Write: full postcode attributes not initialised";
					return false;
			}

			// write the stuff
			aDataFile.Seek( ( int )aOffset, SeekOrigin.Begin );
			aDataFile.Write( iVersion );
			aDataFile.Write( iCodepage );
			aDataFile.Write( iFlags );
			aDataFile.Write( iGreaterAreasOffset );
			aDataFile.Write( iLocalAreasOffset );
			aDataFile.Write( iStreetsOffset );
			aDataFile.Write( iStreetNamesOffset );
			aDataFile.Write( iPostcodesOffset );
			aDataFile.Write( iPostcodeNormalisedLength );
			aDataFile.Write( iPostcodeDisplayLength );
			aDataFile.Write( iPostcodeSearchOffset );
			aDataFile.Write( iFullPostcodeNormalisedLength );
			aDataFile.Write( iFullPostcodeDisplayLength );
			aDataFile.Write( iLocalAreaListOffset );
			aDataFile.Write( iGreaterAreaStreetsListOffset );
			aDataFile.Write( iLocalAreaStreetListOffset );
			aDataFile.Write( iStreetLocalAreaListOffset );
			aDataFile.Write( iGreaterAreaTextOffset );
			aDataFile.Write( iLocalAreaTextOffset );
			aDataFile.Write( iStreetTextOffset );
			aDataFile.Write( iAddressesOffset );
			aDataFile.Write( iRoadPathsOffset );
			return true;
		}
	}
}
