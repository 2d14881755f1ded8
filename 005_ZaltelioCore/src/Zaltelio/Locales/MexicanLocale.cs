/*
 * Sets the Mexican locale: two-decimal dollar, dot decimal point, Central Mexico time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class MexicanLocale : Locale
  {
    public MexicanLocale()
    {
      CurrencySymbol = "$";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ".";
      CountryCodeId = CountryCode.Mexico;
      DefaultTimeZone = TimeZoneId.CentralMexico;
    }
  }
}
