/*
 * Sets the German locale: KEuroSign currency with two decimals, comma decimal point, dot date
 * separator, Central European time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class GermanLocale : Locale
  {
    public GermanLocale()
    {
      CurrencySymbol = KEuroSign;
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      DateSeparationCharacter = ".";
      CountryCodeId = CountryCode.Germany;
      DefaultTimeZone = TimeZoneId.CentralEuropean;
    }
  }
}
