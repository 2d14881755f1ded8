/*
 * Configures a Bolivian Locale with a "Bs" currency symbol, two money decimals, comma decimals and
 * the WesternSA zone.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  class BolivianLocale : Locale
  {
    public BolivianLocale()
    {
      CurrencySymbol = "Bs";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      CountryCodeId = CountryCode.Bolivia;
      DefaultTimeZone = TimeZoneId.WesternSA;
    }
  }
}
