/*
 * Serves as the public entry point to one data file. The constructor opens a DataFileReader on the
 * path, and every member goes through that reader. Members either return its records directly or
 * wrap it in search and list objects (area lists, street lists, addresses, street name and
 * postcode searches). Where a member checks for a missing record, it returns null, 0, an empty
 * string or an empty list instead.
 */
using System;
using System.Collections.Generic;

namespace MobileAddressFileInterface
{
  public class DataFileInterface
  {
    /// <summary>
    /// Created once in the constructor and handed to every helper object, so all of them read
    /// through this one reader.
    /// </summary>
    private DataFileReader iReader = null;

    public int Version
    {
      get
      {
        return iReader.Version;
      }
    }

    public int NumberOfGreaterAreas
    {
      get
      {
        return iReader.NumberOfGreaterAreas;
      }
    }

    public int NumberOfLocalAreas
    {
      get
      {
        return iReader.NumberOfLocalAreas;
      }
    }

    public int NumberOfStreets
    {
      get
      {
        return iReader.NumberOfStreets;
      }
    }

    public int NumberOfStreetNames
    {
      get
      {
        return iReader.NumberOfStreetNames;
      }
    }

    public int NumberOfFullPostcodes
    {
      get
      {
        return iReader.NumberOfFullPostcodes;
      }
    }

    public DataFileInterface(string aDataFilePath)
    {
      iReader = new DataFileReader(aDataFilePath);
    }

    public int GetNumberOfLocalAreaStreets(int aLocalAreaId)
    {
      LocalAreaRecord localArea = iReader.GetLocalArea(aLocalAreaId);

      if (localArea == null)
      {
        return 0;
      }

      return localArea.NumberOfStreets;
    }

    public List<int> GetPostcodeIdsForLocalAreaAndStreetName(int aLocalAreaId, int aStreetNameId)
    {
      // get the area record
      LocalAreaRecord localArea = iReader.GetLocalArea(aLocalAreaId);

      if (localArea == null)
      {
        return new List<int>();
      }

      // A street list limited to this local area; the shared helper below does the name search and
      // collects the postcodes.
      LocalAreaStreetList streetList = new LocalAreaStreetList(iReader, localArea);

      return GetPostcodeIdsForAreaAndStreetName(aStreetNameId, streetList);
    }

    public List<int> GetPostcodeIdsForGreaterAreaAndStreetName(int aGreaterAreaId, int aStreetNameId)
    {
      // get the area record
      GreaterAreaRecord greaterArea = iReader.GetGreaterArea(aGreaterAreaId);

      if (greaterArea == null)
      {
        return new List<int>();
      }

        GreaterAreaStreetList streetList = new GreaterAreaStreetList(iReader, greaterArea);

      return GetPostcodeIdsForAreaAndStreetName(aStreetNameId, streetList);
    }

    /// <summary>
    /// Returns an empty string, not null, when the postcode id has no record.
    /// </summary>
    public string GetPostcodeNameToDisplay(int aPostcodeId)
    {
      PostcodeRecord postcode = iReader.GetPostcode(aPostcodeId);
      
      if (postcode == null)
      {
        return string.Empty;
      }

      return postcode.DisplayName;
    }



    /// <summary>
    /// Builds a new FullPostcodes search on each call and returns the id its text match yields.
    /// </summary>
    public int GetFirstMatchingFullPostcodeId(string aSearch)
    {
      FullPostcodes fullPostcodes = new FullPostcodes(iReader);
      return fullPostcodes.GetPostcodeMatchingText(aSearch);
    }

    public PostcodeSearchRecord GetFullPostcode(int aPostcodeId)
    {
      return (iReader.GetFullPostcode(aPostcodeId));
    }

    public TextRecord GetLocalAreaText(int aLocalAreaId)
    {
      LocalAreaRecord localAreaRecord = iReader.GetLocalArea(aLocalAreaId);

      if (localAreaRecord == null)
      {
        return (null);
      }
      return iReader.GetLocalAreaText(localAreaRecord.AreaTextOffset);
    }

    /// <summary>
    /// Wraps the reader and the greater-area id in a LocalAreaList; no lookup happens here.
    /// </summary>
    public LocalAreaList GetLocalAreaList(int aGreaterAreaId)
    {
      return (new LocalAreaList(iReader, aGreaterAreaId));
    }

    public AreaStreetList GetLocalAreaStreetList(int aLocalAreaId)
    {
      if (iReader.NumberOfLocalAreas > 0)
      {
        // get the area record
        LocalAreaRecord localAreaRecord = iReader.GetLocalArea(aLocalAreaId);

        if (localAreaRecord == null)
        {
          return null;
        }

        // create an iterator
        return new LocalAreaStreetList(iReader, localAreaRecord);
      }
      else
      {
        // The file has no local areas, so the same id is looked up as a greater area and that
        // area's street list is returned.
        return GetGreaterAreaStreetList(aLocalAreaId);
      }
    }

    public AreaStreetList GetGreaterAreaStreetList(int aGreaterAreaId)
    {
      // get the area record
      GreaterAreaRecord greaterAreaRecord = iReader.GetGreaterArea( aGreaterAreaId); 

      if (greaterAreaRecord == null)
      {
        return (null);
      }

      // create an iterator
      return new GreaterAreaStreetList(iReader, greaterAreaRecord);
    }

    public AddressRecord GetAddress(int aAddressOffset)
    {
      return iReader.GetAddressRecord(aAddressOffset);
    }


    /// <summary>
    /// Addresses resolves the street's address record when it is built; if the street or the record
    /// is missing, its road-path methods return null.
    /// </summary>
    public Addresses GetAddresses(int aStreetId)
    {
      return new Addresses(iReader, aStreetId);
    }

    public RoadPathRecord GetRoadPath(long aFileOffset)
    {
      return iReader.GetRoadPathRecord(aFileOffset); 
    }

    public int GetFirstMatchingStreetName(string aSearch)
    {
      StreetNames streetNames = new StreetNames(iReader);
      return(streetNames.GetStreetNameMatchingText(aSearch));
    }

    public StreetRecord GetStreet(int aStreetId)
    {
      return iReader.GetStreet(aStreetId);
    }

    public TextRecord GetStreetText(int aStreetNameId)
    {
      // get the street name record
      StreetNameRecord streetNameRecord = iReader.GetStreetName(aStreetNameId);

      if (streetNameRecord == null)
      {
        return null;
      }

      // get the text for the street name
      TextRecord textRecord = iReader.GetStreetText(streetNameRecord.StreetTextOffset);

      return (textRecord);
    }

    public LocalAreas GetLocalAreas()
    {
      return new LocalAreas(iReader);
    }

    public GreaterAreas GetGreaterAreas()
    {
      return new GreaterAreas(iReader);
    }

    public StreetLocalAreaList GetStreetLocalAreaList(int aStreetNameId)
    {
      return new StreetLocalAreaList(iReader, aStreetNameId);
    }

    /// <summary>
    /// Finds the first street in the area with the name id, then collects PostcodeOffset from it
    /// and from each following StreetRecord built from the reader. It stops at the first record
    /// whose StreetNameId differs. Once a street is found, at least one offset is returned. A name
    /// id with no street in the area, or a missing street record, gives an empty list.
    /// </summary>
    private List<int> GetPostcodeIdsForAreaAndStreetName(int aStreetNameId, AreaStreetList aStreetList)
    {
      // GetStreetMatchingNameId returns a street id, not a list position, which is why its result
      // goes straight to GetStreet.
      int streetNameAreaNumber = aStreetList.GetStreetMatchingNameId(aStreetNameId);

      if (streetNameAreaNumber < 0)
      {
        return new List<int>();
      }

      // get the first street with this name
      StreetRecord street = iReader.GetStreet(streetNameAreaNumber);

      if (street == null)
      {
        return new List<int>();
      }

      List<int> postcodeOffsets = new List<int>();

      // collect the postcodes of all consecutive streets with the same name id
      do
      {
        // add the postcode offset to the list
        postcodeOffsets.Add(street.PostcodeOffset);

        // get the next street
        street = new StreetRecord(iReader);
      } while (street.StreetNameId == aStreetNameId);

      return postcodeOffsets;
    }

  }
}
