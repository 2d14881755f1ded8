/*
 * Configures a Spanish Locale with the euro sign, two money decimals, comma decimals and the
 * CentralEuropean zone.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class SpanishLocale : Locale
  {
    public SpanishLocale()
    {
      CurrencySymbol = KEuroSign;
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      CountryCodeId = CountryCode.Spain;
      DefaultTimeZone = TimeZoneId.CentralEuropean;
    }
  }
}
