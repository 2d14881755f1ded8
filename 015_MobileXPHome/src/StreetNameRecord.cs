/*
 * Holds one street name entry of three 32-bit integers: the offset of its text, the number of
 * local areas and the offset of its area id list.
 */
namespace MobileAddressFileInterface
{
	public class StreetNameRecord
	{
		// 4 bytes for the StreetName Offset, 4 bytes for the NumberOfLocalAreas, 4 bytes for AreaIdOffset
		public static int Size = 12;

		int iStreetTextOffset;
		int iNumberOfLocalAreas;
		int iAreaIdOffset;

		public int StreetTextOffset
		{
			get { return iStreetTextOffset; }
		}

		public int NumberOfLocalAreas
		{
			get { return iNumberOfLocalAreas; }
		}

		public int AreaIdOffset
		{
			get { return iAreaIdOffset; }
		}

		public StreetNameRecord(int aStreetTextOffset, int aNumberOfAreas, int aAreaOffset)
		{
			iStreetTextOffset = aStreetTextOffset;
			iNumberOfLocalAreas = aNumberOfAreas;
			iAreaIdOffset = aAreaOffset;
		}

		public StreetNameRecord(DataFileReader aReader)
		{
			// Read order must match Write so that each record occupies exactly Size bytes.
			iStreetTextOffset = aReader.ReadInt32();
			iNumberOfLocalAreas = aReader.ReadInt32();
			iAreaIdOffset = aReader.ReadInt32();
		}

		public void Write(System.IO.BinaryWriter aWriter)
		{
			aWriter.Write(iStreetTextOffset);
			aWriter.Write(iNumberOfLocalAreas);
			aWriter.Write(iAreaIdOffset);
		}
	}
}
