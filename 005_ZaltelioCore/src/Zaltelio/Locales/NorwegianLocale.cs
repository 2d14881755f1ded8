/*
 * Configures a Norwegian Locale with a "kr" symbol, comma decimals and a dot separator, giving
 * dd.MM.yyyy dates.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  class NorwegianLocale : Locale
  {
    public NorwegianLocale()
    {
      CurrencySymbol = "kr";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      DateSeparationCharacter = ".";
      CountryCodeId = CountryCode.Norway;
      DefaultTimeZone = TimeZoneId.CentralEuropean;
    }
  }
}
