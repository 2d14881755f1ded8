/*
 * Sets the South African locale: R with two decimals, comma decimal point, driving on left.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class SouthAfricanLocale : Locale
  {
    public SouthAfricanLocale()
    {
      CurrencySymbol = "R";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      DriveOnLeft = true;
      CountryCodeId = CountryCode.SouthAfrica;
    }
  }
}
