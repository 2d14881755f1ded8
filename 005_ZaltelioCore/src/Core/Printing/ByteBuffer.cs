using System;

using Zaltelio.Debug;


namespace Zaltelio.Core.Printing
{
  /// <summary>
  /// FIFO byte queue: unread data lies between iBytesRead and iBytesWritten, and every member takes
  /// iLock before touching that window.
  /// </summary>
  public class ByteBuffer
  {
    // A buffer for printer data.
    private Byte[] iBuffer;
    private Int32 iBytesWritten = 0;
    private Int32 iBytesRead = 0;
    private Object iLock = new Object();

    public ByteBuffer()
    {
      iBuffer = new Byte[500];
   }

    public Int32 Available
    {
      get { lock(iLock) return iBytesWritten - iBytesRead; }
    }

    /// <summary>
    /// Copies the unread bytes of aData without consuming them, so aData still holds them
    /// afterwards.
    /// </summary>
    public void Append (ByteBuffer aData)
    {
      // The source lock is held first and this buffer's lock is taken inside the other overload.
      lock (aData.iLock)
      {
        Append (aData.iBuffer, aData.iBytesRead, aData.iBytesWritten - aData.iBytesRead);
      }
    }

    public void Append (Byte[] aData, Int32 aOffset, Int32 aCount)
    {
      lock(iLock)
      {
        // check if there is room - move things down if not
        if (iBytesWritten + aCount > iBuffer.Length)
        {
          Int32 lExpected = iBytesWritten - iBytesRead;

          // Compacting is preferred to growing. Example: length 500, read 400, written 480, append
          // 100 gives 80 + 100 <= 500, so the data moves down.
          if (lExpected + aCount <= iBuffer.Length)
          {
            // Move the unconsumed data to the start of the buffer.
            Buffer.BlockCopy (iBuffer, iBytesRead, iBuffer, 0, lExpected);
            iBytesRead = 0;
            iBytesWritten = lExpected;
          }
          else
          {
            // We need to make a new buffer which is >= required size
            Byte[] lNewBuffer = new Byte[lExpected + aCount + 100];
            Buffer.BlockCopy (iBuffer, iBytesRead, lNewBuffer, 0, lExpected);

            iBuffer = lNewBuffer;
            iBytesRead = 0;
            iBytesWritten = lExpected;
          }
        }

        // now copy data to the end of the buffer.
        Buffer.BlockCopy (aData, aOffset, iBuffer, iBytesWritten, aCount);
        iBytesWritten += aCount;
      }
    }

    public Int32 Extract (Byte[] aBuffer)
    {
      lock(iLock)
      {
        Int32 lCount = iBytesWritten - iBytesRead;

        // cap the bytes to read
        if (lCount > aBuffer.Length)
        {
          lCount = aBuffer.Length;
        }

        Buffer.BlockCopy (iBuffer, iBytesRead, aBuffer, 0, lCount);
        iBytesRead += lCount;

        return lCount;
      }
    }

    /// <summary>
    /// Copies only up to the last line feed when the data does not fit. Example: a 10-byte target
    /// and "abc\ndefghijkl" copy "abc", consume 4 bytes and return 3.
    /// </summary>
    public Int32 ExtractWholeLines (Byte[] aBuffer)
    {
      lock (iLock)
      {
        Int32 lCount = iBytesWritten - iBytesRead;
        Int32 lOffset = 0;

        // cap the bytes to read
        if (lCount > aBuffer.Length)
        {
          lCount = aBuffer.Length;

          // Scan backwards for the last line feed that falls inside the target size.
          while ((lCount > 0) && (iBuffer[iBytesRead + lCount - 1] != '\n'))
          {
            lCount--;
          }

          if (lCount > 0)
          {
            // Found whole lines.
            lCount--;   // Throw away the trailing Line Feed character.
            // The line feed is consumed without being copied.
            lOffset = 1;
          }
          else
          {
            // No whole lines found.
            lCount = aBuffer.Length - 1;
          }
        }

        Buffer.BlockCopy (iBuffer, iBytesRead, aBuffer, 0, lCount);
        iBytesRead += lCount + lOffset;

        return lCount;
      }
    }

    public void Discard()
    {
      lock(iLock)
      {
        iBytesRead = 0;
        iBytesWritten = 0;
      }
    }
  }
}
