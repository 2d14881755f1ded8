/*
 * Holds one postcode entry as two names stored in fixed-width fields, read from a DataFileReader
 * or written to a BinaryWriter. The field widths are static and shared by every instance, so
 * InitialiseMetaData has to run before any record is read, written or sized. Until then both
 * widths are zero.
 */
using System;
using System.Text;

namespace MobileAddressFileInterface
{
	public class PostcodeRecord
	{
		static int iNormalisedNameLengthInBytes;
		static int iDisplayNameLengthInBytes;

		Encoding iEncoding;

		string iNormalisedName;
		string iDisplayName;

		public static int Size
		{
			get { return iNormalisedNameLengthInBytes + iDisplayNameLengthInBytes; }
		}

		public string NormalisedName
		{
			get { return iNormalisedName; }
		}

		public string DisplayName
		{
			get { return iDisplayName; }
		}

		public PostcodeRecord(Encoding aEncoding, string aNormalisedName, string aDisplayName)
		{
			iEncoding = aEncoding;
			iNormalisedName = aNormalisedName;
			iDisplayName = aDisplayName;
		}

		public PostcodeRecord(DataFileReader aReader)
		{
			iEncoding = aReader.Encoding;
			byte[] normalisedNameData = aReader.ReadBytes(iNormalisedNameLengthInBytes);
			byte[] displayNameData = aReader.ReadBytes(iDisplayNameLengthInBytes);
			// TrimEnd strips the trailing space padding that Write adds to fill each field.
			iNormalisedName = new string(iEncoding.GetChars(normalisedNameData)).TrimEnd();
			iDisplayName = new string(iEncoding.GetChars(displayNameData)).TrimEnd();
		}

		public void Write(System.IO.BinaryWriter aWriter)
		{
			int byteCount = iEncoding.GetByteCount(iNormalisedName);
			// Pads with spaces up to the field width in bytes: a 10-byte field holding a name that
			// encodes to 3 bytes gets 7 spaces, giving a 10-character string.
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
