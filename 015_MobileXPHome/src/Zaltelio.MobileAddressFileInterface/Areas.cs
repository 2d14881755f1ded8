using System;

namespace MobileAddressFileInterface
{
  public abstract class Areas
  {
    // protected members
    protected DataFileReader iReader = null;
    protected int iNumberOfAreas;

    #region public methods

    /// <summary>
    /// Lower bound search: the &gt;= comparison moves last onto the first entry not below aSearch.
    /// Exact matches are not returned early, so among equal names the first one is found.
    /// </summary>
    public int GetAreaMatchingText(string aSearch)
    {
      if (aSearch.Length == 0)
      {
        if (iNumberOfAreas > 0)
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
      int first = -1, last = iNumberOfAreas;

      while (first < last - 1)
      {
        int middle = (first + last) / 2;

        TextRecord areaTextRecord = GetAreaText(middle);
        if (areaTextRecord == null)
        {
          return -1;
        }

        // Names must be sorted under string.CompareTo. Otherwise the lower bound and the
        // StartsWith checks below disagree.
        if (areaTextRecord.NormalisedName.CompareTo(aSearch) >= 0)
        {
          last = middle;
        }
        else
        {
          first = middle;
        }
      }

      // see if there are any normalised names left, or first non normalised name matches
      if (first < (iNumberOfAreas - 1))
      {
        // use first + 1 to get the name we found
        int newIndex = first + 1;

        // first + 1 is the lower bound. Its successor is tested too, so a name that sorts just
        // after the bound can still match as a prefix.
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

        // see if area name matches next entry
        if ((newIndex + 1) < iNumberOfAreas)
        {
          areaTextRecord = GetAreaText(newIndex + 1);

          if (areaTextRecord.NormalisedName.StartsWith(aSearch))
          {
            return newIndex + 1;
          }
        }
      }

      return -1;
    }

    #endregion

    #region abstract methods

    public abstract TextRecord GetAreaText(int aAreaId);

    #endregion

  }
}
