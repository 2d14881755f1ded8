/*
 * Sets the Montenegrin locale: KEuroSign currency with two decimals, comma decimal point, dot date
 * separator, Central European time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class MontenegrinLocale : Locale
  {
    public MontenegrinLocale()
    {
      CurrencySymbol = KEuroSign;
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      DateSeparationCharacter = ".";
      CountryCodeId = CountryCode.Montenegro;
      DefaultTimeZone = TimeZoneId.CentralEuropean;
    }
  }
}
