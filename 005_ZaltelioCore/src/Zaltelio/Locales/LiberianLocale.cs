/*
 * Sets the Liberian locale: two-decimal dollar, dot decimal point, miles; no default time zone
 * set.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class LiberianLocale : Locale
  {
    public LiberianLocale()
    {
      CurrencySymbol = "$";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ".";
      UseMiles = true;
      CountryCodeId = CountryCode.Liberia;
    }
  }
}
