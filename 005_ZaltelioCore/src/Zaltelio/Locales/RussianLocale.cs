/*
 * Sets the Russian locale: two-decimal currency, comma decimal point, dot date separator, Moscow
 * time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class RussianLocale : Locale
  {
    public RussianLocale()
    {
      CurrencySymbol = "руб.";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      DateSeparationCharacter = ".";
      CountryCodeId = CountryCode.Russia;
      DefaultTimeZone = TimeZoneId.Moscow;
    }
  }
}
