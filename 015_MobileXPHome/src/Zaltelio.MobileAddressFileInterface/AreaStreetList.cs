/*
 * Searches one area's list of streets. Subclasses map a list position (a street number) to a
 * street id through GetStreetId, and the records are fetched through the shared DataFileReader.
 * The binary searches treat the list as ordered by street name id for the id lookups and by
 * normalised name text for the pattern lookup. After a hit, each search walks back to the first
 * entry in a run of equal keys. A record that the reader fails to return during a search makes
 * that search return -1.
 */
using System;

namespace MobileAddressFileInterface
{
  public abstract class AreaStreetList
  {

    // protected variables
    protected DataFileReader iReader = null;
    /// <summary>
    /// Valid street numbers run from 0 to this value minus one.
    /// </summary>
    protected int iNumberOfStreetsInArea = 0;

    #region public methods

    /// <summary>
    /// Maps a position in this area's list to the id passed to DataFileReader.GetStreet.
    /// </summary>
    public abstract int GetStreetId(int aStreetNumber);

    public int NumberOfStreetsInArea
    {
      get
      {
        return iNumberOfStreetsInArea;
      }
    }


    /// <summary>
    /// Turns the first matching position into a street id, so the caller gets an id, not a
    /// position; -1 when no street in the area has the name id.
    /// </summary>
    internal int GetStreetMatchingNameId(int aStreetNameId)
    {
      int streetNameAreaNumber = GetStreetNumberMatchingNameId(aStreetNameId);

      if (streetNameAreaNumber >= 0)
      {
        return GetStreetId(streetNameAreaNumber);
      }
      else
      {
        return -1;
      }
    }

    /// <summary>
    /// Runs an inclusive binary search on StreetNameId and returns the lowest position that carries
    /// aStreetNameId, or -1. Example: name ids [3, 7, 7, 7, 9] with target 7: middle 2 matches, the
    /// walk back moves to 1, stops at 0 because its id is 3, and returns 1.
    /// </summary>
    public int GetStreetNumberMatchingNameId(int aStreetNameId)
    {
      int first = 0, last = iNumberOfStreetsInArea - 1;

      while (first <= last)
      {
        int middle = (first + last) / 2;

        int streetId = GetStreetId(middle);

        StreetRecord streetRecord = iReader.GetStreet(streetId);

        if (streetRecord == null)
        {
          return -1;
        }

        if (streetRecord.StreetNameId == aStreetNameId)
        {
          // multiple streets may have the same ID, step through array until
          // we find the first one
          while (middle > 0)
          {
            int index = middle - 1;
            int streetIdIndexMinus1 = GetStreetId(index);
            StreetRecord streetRecordIndexMinus1 = iReader.GetStreet(streetIdIndexMinus1);

            if (streetRecordIndexMinus1 == null)
            {
              return -1;
            }

            if (streetRecordIndexMinus1.StreetNameId != aStreetNameId)
            {
              break;
            }
            middle = index;
          }
          return middle;
        }

        if (streetRecord.StreetNameId > aStreetNameId)
        {
          last = middle - 1;
        }
        else
        {
          first = middle + 1;
        }
      }

      return -1;
    }

    /// <summary>
    /// Returns the lowest position whose normalised name starts with aSearch, or -1; an empty
    /// search returns 0 for a non-empty list. The search keeps first below the target and last
    /// above it, ordering names with MobileTextUtility.CompareAlphaNumeric, and walks an exact hit
    /// back to the first equal name.
    /// </summary>
    public int GetStreetNumberMatchingPattern(string aSearch)
    {
      if (aSearch.Length == 0)
      {
        if (iNumberOfStreetsInArea > 0)
        {
          return 0;
        }
        else
        {
          return -1;
        }
      }

      // streets are sorted alphabetically.
      // Use a binary search to find the street whose name starts with
      // the specified search term.
      int first = -1;
      int last = iNumberOfStreetsInArea;

      while (first < last - 1)
      {
        int middle = (first + last) / 2;
        int streetId = GetStreetId(middle);
        StreetRecord streetRecord = iReader.GetStreet(streetId);

        if (streetRecord == null)
        {
          return -1;
        }

        StreetNameRecord streetNameRecord = iReader.GetStreetName(streetRecord.StreetNameId);

        if (streetNameRecord == null)
        {
          return -1;
        }

        TextRecord streetTextRecord = iReader.GetStreetText(streetNameRecord.StreetTextOffset);

        if (streetTextRecord == null)
        {
          return -1;
        }

        if (streetTextRecord.NormalisedName == aSearch)
        {
          // Found the street but it may not be the first one with that name
          int middleMinus1, streetIdMinus1;
          StreetRecord streetRecordMinus1;
          StreetNameRecord streetNameRecordMinus1;
          TextRecord streetTextRecordMinus1;

          // Position 0 has no predecessor, so an exact hit there is already the first.
          if (middle == 0)
          {
            return middle;
          }

          middleMinus1 = middle - 1;
          streetIdMinus1 = GetStreetId(middleMinus1);
          streetRecordMinus1 = iReader.GetStreet(streetIdMinus1);

          if (middle > 0 && streetRecordMinus1 == null)
          {
            return -1;
          }

          streetNameRecordMinus1 = iReader.GetStreetName(streetRecordMinus1.StreetNameId);

          if (streetNameRecordMinus1 == null)
          {
            return -1;
          }

          streetTextRecordMinus1 = iReader.GetStreetText(streetNameRecordMinus1.StreetTextOffset);

          if (streetTextRecordMinus1 == null)
          {
            return -1;
          }

          // Steps back one position while the previous name equals aSearch exactly, fetching the
          // street, name and text records again at each step.
          while (middle > 0 && (streetTextRecordMinus1.NormalisedName == aSearch))
          {
            middle = middleMinus1;

            if (middle == 0)
            {
              break;
            }

            middleMinus1 = middle - 1;
            streetIdMinus1 = GetStreetId(middleMinus1);
            streetRecordMinus1 = iReader.GetStreet(streetIdMinus1);

            if (streetRecordMinus1 == null)
            {
              return -1;
            }

            streetNameRecordMinus1 = iReader.GetStreetName(streetRecordMinus1.StreetNameId);

            if (streetNameRecordMinus1 == null)
            {
              return -1;
            }

            streetTextRecordMinus1 = iReader.GetStreetText(streetNameRecordMinus1.StreetTextOffset);

            if (streetTextRecordMinus1 == null)
            {
              return -1;
            }
          }

          return middle;
        }
        else if (MobileTextUtility.CompareAlphaNumeric(streetTextRecord.NormalisedName, aSearch) > 0)
        {
          last = middle;
        }
        else
        {
          first = middle;
        }
      }

      // first is still -1 when every comparison sent the search left, so it is clamped to make
      // position 0 the candidate.
      if (first < 0)
      {
        first = 0;
      }

      // see if the name we stopped at matches
      {
        // first is the last position that sorted below aSearch, so the prefix match is normally at
        // first + 1; first itself is tested too, because after the clamp it may be the match.
        int newIndex = first;
        int streetId = GetStreetId(newIndex);
        StreetRecord streetRecord = iReader.GetStreet(streetId);

        if (streetRecord == null)
        {
          return -1;
        }

        StreetNameRecord streetNameRecord = iReader.GetStreetName(streetRecord.StreetNameId);

        if (streetNameRecord == null)
        {
          return -1;
        }

        TextRecord streetTextRecord = iReader.GetStreetText(streetNameRecord.StreetTextOffset);

        if (streetTextRecord == null)
        {
          return -1;
        }

        // make sure search text is at the start of the string
        if (streetTextRecord.NormalisedName.StartsWith(aSearch))
        {
          return newIndex;
        }

        // see if street name matches next entry
        if ((newIndex + 1) < (iNumberOfStreetsInArea))
        {
          streetId = GetStreetId(newIndex + 1);
          streetRecord = iReader.GetStreet(streetId);

          if (streetRecord == null)
          {
            return -1;
          }

          streetNameRecord = iReader.GetStreetName(streetRecord.StreetNameId);

          if (streetNameRecord == null)
          {
            return -1;
          }

          streetTextRecord = iReader.GetStreetText(streetNameRecord.StreetTextOffset);

          if (streetTextRecord == null)
          {
            return -1;
          }

          if (streetTextRecord.NormalisedName.StartsWith(aSearch))
          {
            return newIndex + 1;
          }
        }
      }

      return -1;
    }

    /// <summary>
    /// Same search as GetStreetNumberMatchingNameId, but the result goes through GetStreetId, so it
    /// returns the street id of the first matching position; -1 when none matches.
    /// </summary>
    internal int GetStreetWithName(int aStreetNameId)
    {
      int first = 0, last = iNumberOfStreetsInArea - 1;

      while (first <= last)
      {
        int middle = (first + last) / 2;

        int streetId = GetStreetId(middle);

        StreetRecord streetRecord = iReader.GetStreet(streetId);

        if (streetRecord == null)
        {
          return -1;
        }

        if (streetRecord.StreetNameId == aStreetNameId)
        {
          // see if there are any streets with the same name id lower than this in the list
          int middleMinus1 = middle - 1;
          int streetIdMinus1 = GetStreetId(middleMinus1);
          StreetRecord streetRecordMinus1 = iReader.GetStreet(streetIdMinus1);

          if (middle > 0 && streetRecordMinus1 == null)
          {
            return -1;
          }

          // Walks back while the previous position shares the name id; a missing predecessor
          // record returns -1.
          while (middle > 0 && (streetRecordMinus1.StreetNameId == aStreetNameId))
          {
            middle = middleMinus1;

            if (middle == 0)
            {
              break;
            }

            middleMinus1 = middle - 1;
            streetIdMinus1 = GetStreetId(middleMinus1);
            streetRecordMinus1 = iReader.GetStreet(streetIdMinus1);

            if (streetRecordMinus1 == null)
            {
              return -1;
            }
          }

          // need to convert to index
          return GetStreetId(middle);

        }
        else if (streetRecord.StreetNameId > aStreetNameId)
        {
          last = middle - 1;
        }
        else
        {
          first = middle + 1;
        }
      }

      return -1;
    }

    /// <summary>
    /// Returns -1 when the position is at or past the end or when the reader has no record for it.
    /// </summary>
    public int GetStreetNameId(int aStreetNumber)
    {
      if (aStreetNumber < iNumberOfStreetsInArea)
      {
        // get the index id for this street number
        int streetId = GetStreetId(aStreetNumber);

        StreetRecord street = iReader.GetStreet(streetId);

        if (street == null)
        {
          return -1;
        }

        return (street.StreetNameId);
      }

      return -1;
    }

    /// <summary>
    /// Null for a position at or past the end; otherwise whatever the reader returns for that
    /// street id.
    /// </summary>
    public StreetRecord GetStreet(int aStreetNumber)
    {
      if (aStreetNumber < iNumberOfStreetsInArea)
      {
        // get the index id for this street number
        int streetId = GetStreetId(aStreetNumber);

        return iReader.GetStreet(streetId);
      }

      return null;
    }

    #endregion

  }
}
