/*
 * Sets the Polish locale: zł with two decimals, comma decimal point, dot date separator, Central
 * European time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class PolishLocale : Locale
  {
    public PolishLocale()
    {
      CurrencySymbol = "zł";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      DateSeparationCharacter = ".";
      CountryCodeId = CountryCode.Poland;
      DefaultTimeZone = TimeZoneId.CentralEuropean;
    }
  }
}
