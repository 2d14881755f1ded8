/*
 * Configures an Ecuadorian Locale with a dollar sign, two money decimals, comma decimals and the
 * PacificSA zone.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  class EcuadorianLocale : Locale
  {
    public EcuadorianLocale()
    {
      CurrencySymbol = "$";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      CountryCodeId = CountryCode.Ecuador;
      DefaultTimeZone = TimeZoneId.PacificSA;
    }
  }
}
