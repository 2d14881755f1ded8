/*
 * Writes blobs as a 7-bit-encoded length followed by the bytes; strings are UTF-8 encoded first.
 */
using System.IO;
using System.Text;

namespace Zaltelio.Core.Data
{
  public class GpcBinaryWriter : BinaryWriter
  {
    public GpcBinaryWriter(Stream aOutput)
      : base(aOutput)
    {
    }

    public void WriteBlob(byte[] aData)
    {
      Write7BitEncodedInt(aData.Length);
      Write(aData);
    }

    public void WriteStringAsBlob(string aText)
    {
      WriteBlob(Encoding.UTF8.GetBytes(aText));
    }
  }
}
