/*
 * Sets the Hungarian locale: Ft with no decimals, comma decimal point, dot date separator, Central
 * European time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class HungarianLocale : Locale
  {
    public HungarianLocale()
    {
      CurrencySymbol = "Ft";
      MoneyDecimalPlaceCount = 0;
      DecimalPointCharacter = ",";
      DateSeparationCharacter = ".";
      CountryCodeId = CountryCode.Hungary;
      DefaultTimeZone = TimeZoneId.CentralEuropean;
    }
  }
}
