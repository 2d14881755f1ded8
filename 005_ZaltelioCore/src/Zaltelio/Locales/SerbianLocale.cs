/*
 * Sets the Serbian locale: currency with no decimals, comma decimal point, dot date separator,
 * Central European time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class SerbianLocale : Locale
  {
    public SerbianLocale()
    {
      CurrencySymbol = "дин.";
      MoneyDecimalPlaceCount = 0;
      DecimalPointCharacter = ",";
      DateSeparationCharacter = ".";
      CountryCodeId = CountryCode.Serbia;
      DefaultTimeZone = TimeZoneId.CentralEuropean;
    }
  }
}
