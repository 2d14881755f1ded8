/*
 * Collects the bytes of one print job in a ByteBuffer, encoding appended text with the job's
 * encoding, which is ASCII unless another is given.
 */
using System.Linq;
using System.Text;

namespace Zaltelio.Core.Printing
{
  public class PrintJob
  {
    public string Name
    {
      get { return iName; }
    }

    private string iName;

    public ByteBuffer Data
    {
      get { return iBuffer; }
    }

    /// <summary>
    /// Construct a printing object.
    /// </summary>
    /// <param name="aName">Name of the job we are printing.</param>
    public PrintJob(string aName)
    {
      iName = aName;

      iEncoding = System.Text.Encoding.ASCII;
    }

    public PrintJob(string aName, Encoding aEncoding)
    {
      iName = aName;
      iEncoding = aEncoding;
    }

    public void Append(string aText)
    {
      // With the default ASCII encoding, characters outside ASCII become '?'.
      byte[] b = iEncoding.GetBytes(aText);
      iBuffer.Append(b, 0, b.Length);
    }

    public void Append(byte[] aData)
    {
      iBuffer.Append(aData, 0, aData.Length);
    }

    private ByteBuffer iBuffer = new ByteBuffer();

    private System.Text.Encoding iEncoding;
  }
}
