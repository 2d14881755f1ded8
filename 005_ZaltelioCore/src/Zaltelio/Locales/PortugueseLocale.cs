/*
 * Configures a Portuguese Locale with the euro sign, two money decimals, comma decimals and the
 * WesternEuropean zone.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  class PortugueseLocale : Locale
  {
    public PortugueseLocale()
    {
      CurrencySymbol = KEuroSign;
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      CountryCodeId = CountryCode.Portugal;
      DefaultTimeZone = TimeZoneId.WesternEuropean;
    }
  }
}
