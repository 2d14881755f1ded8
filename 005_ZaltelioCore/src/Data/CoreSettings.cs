/*
 * Holds a locale override read from a length-prefixed record: a length byte, then, if it is
 * nonzero, a locale byte and extra bytes that are skipped. The locale byte packs currency decimal
 * places in bits 0-2, a miles flag in bit 3 and a code-page selector in bits 4-6. Write emits the
 * length clamped to 1, followed by the locale byte.
 */
using System;
using System.IO;
using System.Linq;

namespace Zaltelio.Core.Data
{
  public class CoreSettings : IEquatable<CoreSettings>
  {
    public bool OverrideLocale
    {
      get { return iLength > 0; }
    }

    public bool UseMiles
    {
      get { return (iLocale & KLocaleUseMilesFlag) != 0; }
    }

    public int CurrencyDecimalPlaces
    {
      get { return iLocale & KLocaleCurrencyDecimalPlacesMask; }
    }

    public int CodePage
    {
      get
      {
        // Example: locale 42 masks to 32 here, giving 1252, with 2 decimal places and miles set.
        switch (iLocale & KLocaleCodePageMask)
        {
          case KLocaleCodePage1250: return 1250;
          case KLocaleCodePage1251: return 1251;
          case KLocaleCodePage1252: return 1252;
          case KLocaleCodePage1256: return 1256;
          case KLocaleCodePageUtf8: return 65001;
          default: return 0;
        }
      }
    }

    public void Read(BinaryReader aReader)
    {
      iLength = aReader.ReadByte();
      if (OverrideLocale)
      {
        iLocale = aReader.ReadByte();
        // Skips bytes beyond the one understood; for example, length 3 skips 2.
        aReader.ReadBytes(iLength - KCoreSettingsLength);
      }
    }

    public void Write(BinaryWriter aWriter)
    {
      // Only 1 byte is understood, so clamp the output
      byte lengthToWrite = Math.Min(iLength, KCoreSettingsLength);
      aWriter.Write(lengthToWrite);

      if (OverrideLocale)
      {
        aWriter.Write(iLocale);
      }
    }

    public bool Equals(CoreSettings aOther)
    {
      return iLength == aOther.iLength && iLocale == aOther.iLocale;
    }

    private const byte KCoreSettingsLength = 1;

    private const byte KLocaleCurrencyDecimalPlacesMask = 7;
    private const byte KLocaleUseMilesFlag = 8;
    private const byte KLocaleCodePage1250 = 0;
    private const byte KLocaleCodePage1251 = 16;
    private const byte KLocaleCodePage1252 = 32;
    private const byte KLocaleCodePage1256 = 48;
    private const byte KLocaleCodePageUtf8 = 64;
    private const byte KLocaleCodePageMask = 112;

    private byte iLength;
    private byte iLocale = 0xFF;
  }
}
