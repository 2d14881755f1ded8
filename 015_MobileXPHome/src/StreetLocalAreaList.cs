/*
 * Lists the local areas of one street, taking the area list offset and count from that street's
 * StreetNameRecord and resolving each entry to its text through the reader.
 */
namespace MobileAddressFileInterface
{
	public class StreetLocalAreaList : AreaList
	{
        StreetNameRecord iStreetName;

        public StreetLocalAreaList(DataFileReader aReader, int aStreetNameId)
        {
            iReader = aReader;
            iStreetName = aReader.GetStreetName(aStreetNameId);

            if (iStreetName == null)
            {
                // An unknown street id marks the list as absent, with -1 for both offset and
                // count.
                iOffsetOfAreaList = -1;
                iNumberOfAreasInAreaList = -1;
            }
            else
            {
                iOffsetOfAreaList = iStreetName.AreaIdOffset;
                iNumberOfAreasInAreaList = iStreetName.NumberOfLocalAreas;
            }
		}

		public override int GetLocalAreaId(int aAreaNumber)
		{
			return iReader.GetStreetsLocalAreaListAreaId(iOffsetOfAreaList, aAreaNumber);
		}

		public override TextRecord GetAreaText(int aAreaNumber)
		{
			int areaId = GetLocalAreaId(aAreaNumber);
			// A file with no local areas treats the id as a greater area instead; either lookup
			// returns null when the record is missing.
			if (iReader.NumberOfLocalAreas > 0)
			{
				// Not an internal buiding
				LocalAreaRecord locality = iReader.GetLocalArea(areaId);
				if (locality == null)
					return null;

				return iReader.GetLocalAreaText(locality.AreaTextOffset);
			}
			else
			{
				//Lets see if its a contained building
				GreaterAreaRecord containedBuilding = iReader.GetGreaterArea(areaId);
				if (containedBuilding == null)
					return null;

				return iReader.GetGreaterAreaText(containedBuilding.AreaTextOffset);
			}
		}
	}
}
