/*
 * Sets the Costa Rican locale: currency with no decimals, comma decimal point, Central America
 * time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class CostaRicanLocale : Locale
  {
    public CostaRicanLocale()
    {
      CurrencySymbol = "¢";
      MoneyDecimalPlaceCount = 0;
      DecimalPointCharacter = ",";
      CountryCodeId = CountryCode.CostaRica;
      DefaultTimeZone = TimeZoneId.CentralAmerica;
    }
  }
}
