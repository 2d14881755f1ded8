/*
 * Copy returns a new array of aCount bytes taken from aOffset; Equal compares lengths, then each
 * byte, stopping at the first difference.
 */
using System;

namespace Zaltelio.Core.Data
{
  public class GpcBuffer
  {
    public static byte[] Copy(byte[] aSource, int aOffset, int aCount)
    {
      var copy = new byte[aCount];
      Buffer.BlockCopy(aSource, aOffset, copy, 0, aCount);

      return copy;
    }

    public static bool Equal(byte[] aFirst, byte[] aSecond)
    {
      int limit = aFirst.Length;
      if (aSecond.Length != limit)
        return false;

      for (int i = 0; i < limit; ++i)
        if (aFirst[i] != aSecond[i])
          return false;

      return true;
    }
  }
}
