/*
 * Sets the Panamanian locale: two-decimal currency, dot decimal point, Pacific South America time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class PanamanianLocale : Locale
  {
    public PanamanianLocale()
    {
      CurrencySymbol = "B/.";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ".";
      CountryCodeId = CountryCode.Panama;
      DefaultTimeZone = TimeZoneId.PacificSA;
    }
  }
}
