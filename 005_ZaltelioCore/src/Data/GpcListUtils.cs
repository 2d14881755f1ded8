/*
 * Compares two lists pairwise with IEquatable<T>.Equals, returning false on a count mismatch or at
 * the first unequal pair.
 */
using System;
using System.Collections.Generic;

namespace Zaltelio.Core.Data
{
  public class GpcListUtils
  {
    public static bool AreEqual<T>(List<T> aLeft, List<T> aRight)
      where T : IEquatable<T>
    {
      int limit = aLeft.Count;
      if (aRight.Count != limit)
        return false;

      for (int i = 0; i < limit; ++i)
        if (!aLeft[i].Equals(aRight[i]))
          return false;

      return true;
    }
  }
}
