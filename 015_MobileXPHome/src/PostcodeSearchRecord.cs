/*
 * Holds a postcode search entry: a street name id and two integer coordinates, followed by two
 * fixed-width names, read from a DataFileReader or written to a BinaryWriter in the same order.
 * The name widths are static fields separate from those of PostcodeRecord, so this class needs its
 * own InitialiseMetaData call before reading, writing or Size give useful results.
 */
using System;
using System.Text;

namespace MobileAddressFileInterface
{
	public class PostcodeSearchRecord
	{
		static int iNormalisedNameLengthInBytes;
		static int iDisplayNameLengthInBytes;

		Encoding iEncoding;

		int iStreetNameId;
		int iLatitude;
		int iLongitude;

		string iNormalisedName;
		string iDisplayName;

		// 4 bytes for the StreetNameId, 4 bytes for the x co-ord, 4 bytes for the y co-ord
		public static int Size
		{
			// For name widths of 8 and 30 bytes this gives 12 + 8 + 30 = 50 bytes per record.
			get { return 12+iNormalisedNameLengthInBytes + iDisplayNameLengthInBytes; }
		}

		public int StreetNameId
		{
			get { return iStreetNameId; }
		}

		public int Latitude
		{
			get { return iLatitude; }
		}

		public int Longitude
		{
			get { return iLongitude; }
		}

		public string NormalisedName
		{
			get { return iNormalisedName; }
		}

		public string DisplayName
		{
			get { return iDisplayName; }
		}

		public PostcodeSearchRecord(Encoding aEncoding, int aStreetNameId, int aLatitude, int aLongitude, 
            string aNormalisedName, string aDisplayName)
		{
			iEncoding = aEncoding;
			iStreetNameId = aStreetNameId;
			iLatitude = aLatitude;
			iLongitude = aLongitude;
			iNormalisedName = aNormalisedName;
			iDisplayName = aDisplayName;
		}

		public PostcodeSearchRecord(DataFileReader aReader)
		{
			iEncoding = aReader.Encoding;
			// Field order here must match Write: id, latitude, longitude, then the two names.
			iStreetNameId = aReader.ReadInt32();
			iLatitude = aReader.ReadInt32();
			iLongitude = aReader.ReadInt32();
			byte[] normalisedNameData = aReader.ReadBytes(iNormalisedNameLengthInBytes);
			byte[] displayNameData = aReader.ReadBytes(iDisplayNameLengthInBytes);
			iNormalisedName = new string(iEncoding.GetChars(normalisedNameData)).TrimEnd();
			iDisplayName = new string(iEncoding.GetChars(displayNameData)).TrimEnd();
		}

		public bool Matches(string aSearch)
		{
			// Prefix test on the normalised name only; an empty search matches every record.
			return iNormalisedName.StartsWith(aSearch);
		}

		public void Write(System.IO.BinaryWriter aWriter)
		{
			aWriter.Write(iStreetNameId);
			aWriter.Write(iLatitude);
			aWriter.Write(iLongitude);

			int byteCount = iEncoding.GetByteCount(iNormalisedName);
			// Same space padding as PostcodeRecord.Write: the shortfall in bytes between the
			// encoded name and the field width is added as trailing spaces, which the reading
			// constructor trims off.
			int padding = iNormalisedNameLengthInBytes - byteCount;
			int totalLength = iNormalisedName.Length + padding;
			string newNormalisedName = iNormalisedName.PadRight(totalLength);

			byteCount = iEncoding.GetByteCount(iDisplayName);
			padding = iDisplayNameLengthInBytes - byteCount;
			totalLength = iDisplayName.Length + padding;
			string newStreetName = iDisplayName.PadRight(totalLength);

			aWriter.Write(newNormalisedName.ToCharArray());
			aWriter.Write(newStreetName.ToCharArray());
		}

		public static void InitialiseMetaData(int aNormalisedNameLength, int aDisplayNameLength)
		{
			iNormalisedNameLengthInBytes = aNormalisedNameLength;
			iDisplayNameLengthInBytes = aDisplayNameLength;
		}
	}
}
