/*
 * Configures a Danish Locale with a "kr." symbol, two money decimals, comma decimals and
 * dash-separated dates in the CentralEuropean zone.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  class DanishLocale : Locale
  {
    public DanishLocale()
    {
      CurrencySymbol = "kr.";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      DateSeparationCharacter = "-";
      CountryCodeId = CountryCode.Denmark;
      DefaultTimeZone = TimeZoneId.CentralEuropean;
    }
  }
}
