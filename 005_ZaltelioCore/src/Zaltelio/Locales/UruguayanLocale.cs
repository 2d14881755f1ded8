/*
 * Configures a Uruguayan Locale with a "$U" symbol, two money decimals, comma decimals and the
 * Uruguay zone.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  class UruguayanLocale : Locale
  {
    public UruguayanLocale()
    {
      CurrencySymbol = "$U";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      CountryCodeId = CountryCode.Uruguay;
      DefaultTimeZone = TimeZoneId.Uruguay;
    }
  }
}
