using System;
using System.Text;

namespace MobileAddressFileInterface
{
	/// <summary>
	/// Variable-length record: two length bytes, then the two encoded names.
	/// </summary>
	public class TextRecord
	{
		Encoding iEncoding;

		string iNormalisedName;
		string iDisplayName;

		public string NormalisedName
		{
			get { return iNormalisedName;}
		}

		public string DisplayName
		{
			get { return iDisplayName; }
		}

		public int Size
		{
			get 
			{
				// 2 bytes for the name lengths
				int nameLength = iEncoding.GetByteCount(iNormalisedName);
				int displayNameLength = iEncoding.GetByteCount(iDisplayName);

				return 2 + nameLength + displayNameLength;
			}
		}

		public TextRecord(Encoding aEncoding, string aNormalisedName, string aDisplayName)
		{
			iEncoding = aEncoding;
			iNormalisedName = aNormalisedName;
			iDisplayName = aDisplayName;
		}

		public TextRecord(DataFileReader aReader)
		{
			iEncoding = aReader.Encoding;

			// Lengths are read in the same order Write stores them, normalised name first.
			int normalisedNameLength = aReader.ReadByte();
			int displayNameLength = aReader.ReadByte();

            iNormalisedName = aReader.ReadChars(normalisedNameLength);
            iDisplayName = aReader.ReadChars(displayNameLength);
		}

		public bool Matches(string aSearch)
		{
			// If this TextRecord matches the search string then we will 
			// return true
			//
			// eg if we had a search of 'SO'
			// then we match with 'SOUTHPORT' or 'SOUTHAMPTON' or 'SOMERSET'

			return iNormalisedName.StartsWith(aSearch);
		}

		public void Write(System.IO.BinaryWriter aWriter)
		{
			// write the lengths of each string then write the strings
			byte[] normalisedNameBytes = iEncoding.GetBytes(iNormalisedName);
			byte[] displayNameBytes = iEncoding.GetBytes(iDisplayName);
			
			// Lengths are single bytes, so each name must encode to at most 255 bytes.
			aWriter.Write((byte)normalisedNameBytes.Length);
			aWriter.Write((byte)displayNameBytes.Length);

			aWriter.Write(normalisedNameBytes);
			aWriter.Write(displayNameBytes);
		}
	}
}
