namespace MobileAddressFileInterface
{
  /// <summary>
  /// Iterates the road paths of one street. If the street or its address record is not found,
  /// iAddress stays null and every Get method returns null.
  /// </summary>
  public class Addresses
  {
    // private variables
    private DataFileReader iReader = null;
    /// <summary>
    /// A value of -1 means every path is walked in order. Zero or more restricts the walk to paths
    /// whose range holds this house number.
    /// </summary>
    private int iHouseNumber = -1;
    private AddressRecord iAddress = null;
    private int iCurrentRoadPathNumber = -1;

    public Addresses(DataFileReader aReader, int aStreetId)
    {
      iReader = aReader;

      // get the street
      StreetRecord streetRecord = iReader.GetStreet(aStreetId);

      // get the address
      if (streetRecord != null)
      {
        iAddress = iReader.GetAddressRecord(streetRecord.AddressOffset);
      }
    }

    public RoadPathRecord GetFirstRoadPath()
    {
      // make sure address is valid
      if (iAddress == null)
      {
        return null;
      }

      // init
      iHouseNumber = -1;
      // Resets to unfiltered iteration starting at path 0. A street with no paths returns null.
      iCurrentRoadPathNumber = 0;

      // return the road path for this number
      if (iCurrentRoadPathNumber < iAddress.NumberOfRoadPaths)
      {
        return iReader.GetRoadPathRecord(iAddress.RoadPathsOffset, iCurrentRoadPathNumber);
      }

      return null;
    }

    /// <summary>
    /// Sets the house number filter that GetNextRoadPath keeps using. A number of zero or less
    /// makes GetRoadPathNumber return -1, which gives null.
    /// </summary>
    public RoadPathRecord GetFirstRoadPath(int aHouseNumber)
    {
      // make sure street is valid
      if (iAddress == null)
      {
        return null;
      }

      // init
      iHouseNumber = aHouseNumber;

      // get the first road path number
      iCurrentRoadPathNumber = iAddress.GetRoadPathNumber(iHouseNumber, 0);

      // return the road path for this number
      if (iCurrentRoadPathNumber >= 0)
      {
        return iReader.GetRoadPathRecord(iAddress.RoadPathsOffset, iCurrentRoadPathNumber);
      }

      return null;

    }

    /// <summary>
    /// The pre-increment starts the search after the current path, so the same path is not returned
    /// twice. A result of -1 or past the end ends the iteration with null.
    /// </summary>
    public RoadPathRecord GetNextRoadPath()
    {
      // make sure field is valid
      if (iAddress == null)
      {
        return null;
      }

      // move on to the next road path number
      if (iHouseNumber < 0)
      {
        iCurrentRoadPathNumber++;
      }
      else
      {
        // get the next road path number containing the house number
        iCurrentRoadPathNumber = iAddress.GetRoadPathNumber(iHouseNumber, ++iCurrentRoadPathNumber);
      }

      // return the road path for this number
      if (iCurrentRoadPathNumber >= 0 &&
          iCurrentRoadPathNumber < iAddress.NumberOfRoadPaths)
      {
        return iReader.GetRoadPathRecord(iAddress.RoadPathsOffset, iCurrentRoadPathNumber);
      }

      return null;
    }


  }
}
