namespace MobileAddressFileInterface
{
	public class StreetRecord
	{
		int iStreetNameId;
		int iPostcodeOffset;
		int iAddressOffset;
		int iQualifyingArea; // This is EITHER the UnitType or Locality

		public int StreetNameId
		{
			get { return iStreetNameId; }
		}

		public int PostcodeOffset
		{
			get { return iPostcodeOffset; }
		}

		public int AddressOffset
		{
			get { return iAddressOffset; }
		}

		public int QualifyingArea
		{
			get { return iQualifyingArea; }
		}

		/// <summary>
		/// 16 bytes with the qualifying area Int32, 12 without. This must match what the header
		/// says the file holds.
		/// </summary>
		public static int Size(Header aHeader)
		{
			return aHeader.SupportsAreaQualification ? 16 : 12;
		}

		public StreetRecord(int aStreetNameId, int aPostcodeOffset, int aAddressOffset, int aLocalAreaId)
		{
			iStreetNameId = aStreetNameId;
			iPostcodeOffset = aPostcodeOffset;
			iAddressOffset = aAddressOffset;
			iQualifyingArea = aLocalAreaId;
		}

		/// <summary>
		/// When the header lacks area qualification the field is absent and QualifyingArea becomes
		/// -1.
		/// </summary>
		public StreetRecord(DataFileReader aReader)
		{
			iStreetNameId = aReader.ReadInt32();
			iPostcodeOffset = aReader.ReadInt32();
			iAddressOffset = aReader.ReadInt32();

			// Its a pain that none original snapshots dont support area qualification it means
			// that I need to write special case classes to handle this nonsense
			iQualifyingArea = aReader.Header.SupportsAreaQualification ? aReader.ReadInt32() : -1;
		}

		public void Write(System.IO.BinaryWriter aWriter)
		{
			aWriter.Write(iStreetNameId);
			aWriter.Write(iPostcodeOffset);
			aWriter.Write(iAddressOffset);
			// Always writes the fourth Int32, giving the 16-byte layout.
			aWriter.Write(iQualifyingArea);
		}
	}
}
