using System;
using System.Collections.Generic;


namespace Zaltelio.Core.Protocol
{
  internal static class ZBase32
  {
    private const int   KBitsPerDigit   = 5;
    private const int   KBitsPerByte    = 8;
    private const string KBase32Alphabet = "ybndrfg8ejkmcpqxot1uwisza345h769";

    /// <summary>
    /// Each 5 bits become one digit. Example: 5 bytes give 40 bits, which is 8 digits; empty input
    /// gives an empty string.
    /// </summary>
    public static string Encode (byte[] aData)
    {
      int lAccumulator = 0;
      int lBits = 0;
      int lPos = 0;
      string lText = String.Empty;

      while (true)
      {
        if (lBits < KBitsPerDigit)
        {
          if (lPos < aData.Length)
          {
            // Add bytes until enough bits to shift out a digit.
            lAccumulator = (lAccumulator << KBitsPerByte) | aData[lPos++];
            lBits += KBitsPerByte;
          }
          else
          {
            if (lBits > 0)
            {
              // Shift out the remainder and encode as a digit.
              lText += Base32Digit (lAccumulator << (KBitsPerDigit - lBits)).ToString();
            }

            return Hyphenate (lText);
          }
        }

        lBits = lBits - KBitsPerDigit;
        lText += Base32Digit (lAccumulator >> lBits).ToString();
      }
    }

    public static byte[] Decode (string aText)
    {
      int lAccumulator = 0;
      int lBits = 0;

      List<byte> lBytes = new List<byte>();

      // IndexOf is case-sensitive, so any character outside KBase32Alphabet, including spaces and
      // uppercase, is skipped.
      foreach (char c in aText)
      {
        // Throw away hyphens and other characters used in human readability etc..
        int lPos = KBase32Alphabet.IndexOf (c);

        if (lPos >= 0)
        {
          // Collect 5 bits per digit until there are enough bits to construct a byte.
          lAccumulator = (lAccumulator << KBitsPerDigit) | lPos;
          lBits += KBitsPerDigit;

          if (lBits >= KBitsPerByte)
          {
            lBits -= KBitsPerByte;
            byte lDigit = (byte)(lAccumulator >> lBits);
            // The cast keeps the low 8 bits. Fewer than 8 bits left at the end are dropped, which
            // discards Encode's padding.
            lBytes.Add (lDigit);
          }
        }
      }

      return lBytes.ToArray();
    }

    private static char Base32Digit (int aValue)
    {
      return KBase32Alphabet[aValue & 0x1F];
    }

    private static string Hyphenate (string aData)
    {
      // Break up the string after every 5 characters (i.e. 25 bits) for legibility.
      int lCount = (aData.Length - 1) / KBitsPerDigit;
      string lText = aData.Substring (lCount * KBitsPerDigit);

      for (int i = lCount - 1; i >= 0; i--)
      {
        lText = aData.Substring (i * KBitsPerDigit, KBitsPerDigit) + " " + lText;
      }

      return lText;
    }
  }
}
