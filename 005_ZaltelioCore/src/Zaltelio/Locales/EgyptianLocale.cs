/*
 * Sets the Egyptian locale: two-decimal currency and dot decimal point; no default time zone set.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class EgyptianLocale : Locale
  {
    public EgyptianLocale()
    {
      CurrencySymbol = "E£";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ".";
      CountryCodeId = CountryCode.Egypt;
    }
  }
}
