/*
 * Sets the Croatian locale: KEuroSign currency with two decimals, comma decimal point, dot date
 * separator, Central European time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class CroatianLocale : Locale
  {
    public CroatianLocale()
    {
      CurrencySymbol = KEuroSign;
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      DateSeparationCharacter = ".";
      CountryCodeId = CountryCode.Croatia;
      DefaultTimeZone = TimeZoneId.CentralEuropean;
    }
  }
}
