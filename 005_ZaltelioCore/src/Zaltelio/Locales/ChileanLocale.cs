/*
 * Configures a Chilean Locale whose zero money decimals print whole amounts, with a dollar sign
 * and comma decimal point.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  class ChileanLocale : Locale
  {
    public ChileanLocale()
    {
      CurrencySymbol = "$";
      MoneyDecimalPlaceCount = 0;
      DecimalPointCharacter = ",";
      CountryCodeId = CountryCode.Chile;
      DefaultTimeZone = TimeZoneId.Chile;
    }
  }
}
