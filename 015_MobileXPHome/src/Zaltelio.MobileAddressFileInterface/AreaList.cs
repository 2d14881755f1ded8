using System;

namespace MobileAddressFileInterface
{
  /// <summary>
  /// Subclasses supply the mapping from list position to local area id. Positions run from 0 to
  /// NumberOfAreas - 1.
  /// </summary>
  public abstract class AreaList
  {
    // protected variables
    protected DataFileReader iReader = null;
    protected int iOffsetOfAreaList = 0;
    protected int iNumberOfAreasInAreaList = 0;

    #region public methods

    public int NumberOfAreas
    {
      get
      {
        return iNumberOfAreasInAreaList;
      }
    }

    public abstract int GetLocalAreaId(int aAreaNumber);

    /// <summary>
    /// Returns the position of an exact name match, or of the first name that starts with aSearch,
    /// else -1. An empty search returns 0 when the list has any areas.
    /// </summary>
    public int GetAreaNumberMatchingText(string aSearch)
    {
      if (aSearch.Length == 0)
      {
        if (iNumberOfAreasInAreaList > 0)
        {
          return 0;
        }
        else
        {
          return -1;
        }
      }

      // Areas are sorted alphabetically.
      // Use a binary search to find the area whose name starts with
      // the specified search term.
      int first = -1, last = iNumberOfAreasInAreaList;

      // Invariant: entries at first or below compare lower, and entries at last or above compare
      // higher. -1 and Count act as sentinels. Names must be sorted under string.CompareTo for
      // this to hold.
      while (first < last - 1)
      {
        int middle = (first + last) / 2;

        TextRecord areaTextRecord = GetAreaText(middle);
        if (areaTextRecord == null)
        {
          return -1;
        }

        if (areaTextRecord.NormalisedName == aSearch)
        {
          return middle;
        }
        else if (areaTextRecord.NormalisedName.CompareTo(aSearch) > 0)
        {
          last = middle;
        }
        else
        {
          first = middle;
        }
      }

      // first + 1 is the smallest entry above aSearch, the only candidate that can start with it.
      // For example, with "ab", "b" and search "a", the candidate is "ab" at 0.
      if (first < iNumberOfAreasInAreaList - 1)
      {
        // use first + 1 to get the name we found
        int newIndex = first + 1;
        TextRecord areaTextRecord = GetAreaText(newIndex);
        if (areaTextRecord == null)
        {
          return -1;
        }

        // make sure search text is at the start of the string
        if (areaTextRecord.NormalisedName.StartsWith(aSearch))
        {
          return newIndex;
        }
        else
        {
          return -1;
        }
      }
      return -1;
    }

    /// <summary>
    /// A missing area record gives null, which makes the searches above return -1.
    /// </summary>
    public virtual TextRecord GetAreaText(int aAreaNumber)
    {
      int areaId = GetLocalAreaId(aAreaNumber);
      LocalAreaRecord areaRecord = iReader.GetLocalArea(areaId);

      if (areaRecord == null)
      {
        return (null);
      }
      return iReader.GetLocalAreaText(areaRecord.AreaTextOffset);
    }

    #endregion
  }
}
