/*
 * Configures a Venezuelan Locale with a "Bs." symbol, two money decimals, comma decimals and the
 * Venezuela zone.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  class VenezuelanLocale : Locale
  {
    public VenezuelanLocale()
    {
      CurrencySymbol = "Bs.";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      CountryCodeId = CountryCode.Venezuela;
      DefaultTimeZone = TimeZoneId.Venezuela;
    }
  }
}
