/*
 * Sets the Czech locale: Kč with two decimals, comma decimal point, dot date separator, Central
 * European time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class CzechLocale : Locale
  {
    public CzechLocale()
    {
      CurrencySymbol = "Kč";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      DateSeparationCharacter = ".";
      CountryCodeId = CountryCode.CzechRepublic;
      DefaultTimeZone = TimeZoneId.CentralEuropean;
    }
  }
}
