/*
 * Holds one street's address data: an overall house-number range, the offset where its road paths
 * start, and an ordered list of per-road-path house ranges. A record is either built in code, by
 * the value constructor followed by AddPath for each path, or read back from a DataFileReader in
 * the same integer layout that Write produces. Size reports that layout's byte length, and
 * GetRoadPathNumber maps a house number to a road path index.
 */
using System;
using System.IO;

namespace MobileAddressFileInterface
{
  public class AddressRecord
  {
    // private classes
    private class RoadPathHouseNumbers
    {
      // private variables
      private int iMinHouseNumber;  
      private int iMaxHouseNumber;  

      public RoadPathHouseNumbers(int aMinHouse, int aMaxHouse)
      {
        iMinHouseNumber = aMinHouse;
        iMaxHouseNumber = aMaxHouse;
      }

      public void Write(BinaryWriter aAddressWriter)
      {
        aAddressWriter.Write(iMinHouseNumber);
        aAddressWriter.Write(iMaxHouseNumber);
      }

      public bool Contains(int aHouseNumber)
      {
        return (aHouseNumber >= iMinHouseNumber && aHouseNumber <= iMaxHouseNumber);
      }

      public string HouseRange
      {
        get
        {
          // A range is shown only when both bounds are positive; a zero or negative bound gives
          // "-".
          if (iMinHouseNumber > 0 && iMaxHouseNumber > 0)
          {
            return String.Format("{0} - {1}", iMinHouseNumber, iMaxHouseNumber);
          }
          else
          {
            return "-";
          }
        }
      }
    }

    // private members
    private int                       iMinHouseNumber = 0;
    private int                       iMaxHouseNumber = 0;
    /// <summary>
    /// The position of an entry is its road path number, which Addresses passes with
    /// RoadPathsOffset to fetch the path record, so the order entries were added or read in must be
    /// kept.
    /// </summary>
    private System.Collections.Generic.List<RoadPathHouseNumbers> iRoadPathHouseNumbers = null;
    private int                       iRoadPathsOffset = 0;

    #region public properties

    public int MinHouseNumber
    {
      get
      {
        return iMinHouseNumber;
      }
    }

    public int MaxHouseNumber
    {
      get
      {
        return iMaxHouseNumber;
      }
    }

    public bool HasHouseNumbers
    {
      get
      {
        return (iMinHouseNumber > 0 && iMaxHouseNumber > 0);
      }
    }

    public string HouseRange
    {
      get
      {
        if( HasHouseNumbers )
        {
          return String.Format("{0} - {1}",iMinHouseNumber,iMaxHouseNumber);
        }
        else
        {
          return "-";
        }
      }
    }

    public int NumberOfRoadPaths
    {
      get
      {
        return iRoadPathHouseNumbers.Count;
      }
    }

    public int RoadPathsOffset
    {
      get
      {
        return iRoadPathsOffset;
      }
    }

    #endregion

    #region public methods

    public AddressRecord(int aMinHouse, int aMaxHouse, int aRoadPathsOffset)
    {
      iMinHouseNumber = aMinHouse;
      iMaxHouseNumber = aMaxHouse;
      iRoadPathsOffset = aRoadPathsOffset;

      iRoadPathHouseNumbers = new System.Collections.Generic.List<RoadPathHouseNumbers>();
    }

    public AddressRecord(DataFileReader aReader)
    {
      iMinHouseNumber = aReader.ReadInt32();
      iMaxHouseNumber = aReader.ReadInt32();
      // get the number of records in the array
      int numRoadPaths = aReader.ReadInt32();

      // Field order must match Write, with the count between the max house number and the paths
      // offset; reading them in another order would misalign every following integer.
      iRoadPathsOffset = aReader.ReadInt32(); 

      // read the road paths house number array
      iRoadPathHouseNumbers = new System.Collections.Generic.List<RoadPathHouseNumbers>();

      // read in all the road path data
      while (iRoadPathHouseNumbers.Count < numRoadPaths)
      {
        int minHouse = aReader.ReadInt32();
        int maxHouse = aReader.ReadInt32();
        iRoadPathHouseNumbers.Add(new RoadPathHouseNumbers(minHouse, maxHouse));
      }
    }

    public void AddPath(int aMinHouse, int aMaxHouse)
    {
      iRoadPathHouseNumbers.Add(new RoadPathHouseNumbers(aMinHouse, aMaxHouse));
    }

    public void Write(BinaryWriter aAddressWriter)
    {
      aAddressWriter.Write(iMinHouseNumber);
      aAddressWriter.Write(iMaxHouseNumber);
      aAddressWriter.Write(iRoadPathHouseNumbers.Count);
      aAddressWriter.Write(iRoadPathsOffset);

      // write out all the segment data
      foreach( RoadPathHouseNumbers house in iRoadPathHouseNumbers )
      {
        house.Write(aAddressWriter);
      }
    }

    /// <summary>
    /// Byte length of what Write emits, at four bytes per Int32: for 3 road paths this is 16 + 3 *
    /// 8 = 40.
    /// </summary>
    public int Size()
    {
      return ((4 * 4) +                                 // 4 * integers for header
              (iRoadPathHouseNumbers.Count * (2 * 4)));  // (number of segments * 2) integers for segment list
    }

    public string GetRoadPathHouseRange(int aRoadPathNumber)
    {
      if (aRoadPathNumber >= 0 && aRoadPathNumber < NumberOfRoadPaths)
      {
        return iRoadPathHouseNumbers[aRoadPathNumber].HouseRange;
      }
      else
      {
        return "Invalid road path number";
      }
    }

    #endregion

    #region internal methods

    /// <summary>
    /// Returns the first index at or after aOffset whose inclusive range holds aHouseNumber, or -1.
    /// A number below the overall minimum yields aOffset, and one above the maximum yields the last
    /// index. Example: overall range 1-99 with paths [1-49] and [51-99]: house 60 from offset 0
    /// gives 1, house 120 gives 1, and house 50 gives -1.
    /// </summary>
    internal int GetRoadPathNumber(int aHouseNumber, int aOffset)
    {
      // check for invalid number or offset
      if (aHouseNumber <= 0 ||
          aOffset >= iRoadPathHouseNumbers.Count)
      {
        return -1;
      }

      if (aHouseNumber < iMinHouseNumber)
      {
        return aOffset;             // this should be the first road path
      }

      if (aHouseNumber > iMaxHouseNumber)
      {
        return iRoadPathHouseNumbers.Count - 1;       // this should be the last road path
      }

      for (int i = aOffset; i < iRoadPathHouseNumbers.Count; i++)
      {
        if (iRoadPathHouseNumbers[i].Contains(aHouseNumber))
        {
          return i;
        }

      }

      return -1;
    }

    #endregion


  }
}
