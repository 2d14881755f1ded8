/*
 * Sets the Moroccan locale: DH with two decimals, comma decimal point; no default time zone set.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class MoroccanLocale : Locale
  {
    public MoroccanLocale()
    {
      CurrencySymbol = "DH";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      CountryCodeId = CountryCode.Morocco;
    }
  }
}
