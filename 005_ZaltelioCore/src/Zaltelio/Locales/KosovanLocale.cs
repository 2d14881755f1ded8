/*
 * Sets the Kosovan locale: KEuroSign currency with two decimals, comma decimal point, dot date
 * separator, Central European time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class KosovanLocale : Locale
  {
    public KosovanLocale()
    {
      CurrencySymbol = KEuroSign;
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      DateSeparationCharacter = ".";
      CountryCodeId = CountryCode.Kosovo;
      DefaultTimeZone = TimeZoneId.CentralEuropean;
    }
  }
}
