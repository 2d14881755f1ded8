/*
 * Sets the Nigerian locale: two-decimal currency, dot decimal point; no default time zone set.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class NigerianLocale : Locale
  {
    public NigerianLocale()
    {
      CurrencySymbol = "N";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ".";
      CountryCodeId = CountryCode.Nigeria;
    }
  }
}
