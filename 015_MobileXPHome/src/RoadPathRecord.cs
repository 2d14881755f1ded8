/*
 * Holds a road path entry made of two variable-length byte blobs, each preceded on disk by its
 * length as a 16-bit value, and records the file offset it was read from.
 */
namespace MobileAddressFileInterface
{
	public class RoadPathRecord
	{
		/// <summary>
		/// Stays -1 for records built in memory; only the reading constructor sets a real file
		/// offset.
		/// </summary>
		long iRoadPathOffset = -1;

		byte[] iHouseNumbersBlob;
		byte[] iRoadPathBlob;

		public long RoadPathOffset
		{
			get { return iRoadPathOffset; }
		}

		public byte[] HouseNumbersBlob
		{
			get { return iHouseNumbersBlob; }
		}

		public byte[] RoadPathBlob
		{
			get { return iRoadPathBlob; }
		}

		public int Size
		{
			// Four bytes for the two length prefixes plus both blob lengths; a null blob counts as
			// zero.
			get { return 4+(iHouseNumbersBlob == null ? 0 : iHouseNumbersBlob.Length)+(iRoadPathBlob == null ? 0 : iRoadPathBlob.Length); }
		}

		public RoadPathRecord(byte[] aHouseNumbersBlob, byte[] aRoadPathBlob)
		{
			iHouseNumbersBlob = aHouseNumbersBlob;
			iRoadPathBlob = aRoadPathBlob;
		}

		public RoadPathRecord(DataFileReader aReader, long aFileOffset)
		{
			iRoadPathOffset = aFileOffset;

			short houseNumbersSize = aReader.ReadInt16();
			short roadPathSize = aReader.ReadInt16();

			if(houseNumbersSize > 0)
			{
				iHouseNumbersBlob = aReader.ReadBytes(houseNumbersSize);
			}
			else
			{
				// A zero or negative length leaves the blob null, so an empty array written by
				// Write reads back as null.
				iHouseNumbersBlob = null;
			}

			if(roadPathSize > 0)
			{
				iRoadPathBlob = aReader.ReadBytes(roadPathSize);
			}
			else
			{
				iRoadPathBlob = null;
			}
		}

		public void Write(System.IO.BinaryWriter aWriter)
		{
			short houseNumbersSize = (short)(iHouseNumbersBlob == null ? 0 : iHouseNumbersBlob.Length);
			short roadPathSize = (short)(iRoadPathBlob == null ? 0 : iRoadPathBlob.Length);
			
			aWriter.Write(houseNumbersSize);
			aWriter.Write(roadPathSize);

			if(houseNumbersSize > 0)
			{
				aWriter.Write(iHouseNumbersBlob);
			}

			if(roadPathSize > 0)
			{
				aWriter.Write(iRoadPathBlob);
			}
		}
	}
}
