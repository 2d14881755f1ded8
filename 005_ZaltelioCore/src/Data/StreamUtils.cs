using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zaltelio.Core.Data
{
  public class StreamUtils
  {
    /// <summary>
    /// High nibble is the count of following bytes. Low nibble is the value's top four bits. The
    /// following bytes are big-endian. Example: 1000 (0x3E8) is 13 E8.
    /// </summary>
    public static long ReadCompressedInt64(System.IO.BinaryReader aReader)
    {
      byte firstByte = aReader.ReadByte();
      long value = firstByte & 0xF;
      byte followingBytes = (byte)(firstByte >> 4);

      for (byte i = 0; i < followingBytes; ++i)
      {
        // Convert accumulated value to next orders of magnitude
        value <<= 8;
        // Drop next octet
        value |= aReader.ReadByte();
      }

      return value;
    }

    public static void WriteCompressedInt64(System.IO.BinaryWriter aWriter, long aValue)
    {
      aWriter.Write(CompressInt64(aValue));
    }

    public static long DecompressInt64(byte[] aData, int aOffset)
    {
      // The stream ends at the array end, so a value cut short throws EndOfStreamException.
      using (var stream = new System.IO.MemoryStream(aData, aOffset, aData.Length - aOffset))
      using (var reader = new System.IO.BinaryReader(stream))
        return ReadCompressedInt64(reader);
    }

    public static byte[] CompressInt64(long aValue)
    {
      var result = new List<byte>();

      // Pull off octets from upper order of value until only the low 4 bits remain
      UInt64 value = (UInt64)aValue;
      // Values 0 to 15 take one byte. Negative values are treated as unsigned and take 8 following
      // bytes, and a count of 8 still fits the nibble.
      while (value > 0x0F)
      {
        // Drop next lowest octet
        result.Insert(0, (byte)value);
        value >>= 8;
      }

      // We now have - number of upper-order octets << 4 | low 4 bits of value
      // i.e. a byte followed by the rest of the data in the same order in which it came

      byte firstByte = (byte)(result.Count << 4);
      firstByte |= (byte)value;
      result.Insert(0, firstByte);

      return result.ToArray();
    }

    public static string ReadByteLengthPrefixedString(System.IO.BinaryReader aReader, System.Text.Encoding aEncoding)
    {
      byte length = aReader.ReadByte();

      byte[] data = aReader.ReadBytes(length);

      return aEncoding.GetString(data);
    }

    public static void WriteByteLengthPrefixedString(System.IO.BinaryWriter aWriter, System.Text.Encoding aEncoding, string aText)
    {
      byte[] encodedText = aEncoding.GetBytes(aText);

      // The prefix is one byte, so longer encodings are truncated to their first 255 bytes.
      byte length = (encodedText.Length < 255) ? (byte)encodedText.Length : (byte)255;
      aWriter.Write(length);
      aWriter.Write(encodedText, 0, length);
    }

    public static byte[] BuildByteLengthPrefixedString(System.Text.Encoding aEncoding, string aText)
    {
      using (var stream = new System.IO.MemoryStream())
      {
        using (var writer = new System.IO.BinaryWriter(stream))
        {
          WriteByteLengthPrefixedString(writer, aEncoding, aText);

          return stream.ToArray();
        }
      }
    }
  }
}
