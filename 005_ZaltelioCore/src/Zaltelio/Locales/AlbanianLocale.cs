/*
 * Sets the Albanian locale: Lek with no decimal places, comma decimal point, dot date separator,
 * Central European time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class AlbanianLocale : Locale
  {
    public AlbanianLocale()
    {
      CurrencySymbol = "Lek";
      MoneyDecimalPlaceCount = 0;
      DecimalPointCharacter = ",";
      DateSeparationCharacter = ".";
      CountryCodeId = CountryCode.Albania;
      DefaultTimeZone = TimeZoneId.CentralEuropean;
    }
  }
}
