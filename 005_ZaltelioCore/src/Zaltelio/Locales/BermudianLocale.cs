/*
 * Sets the Bermudian locale: dollar with two decimals, dot decimal point, driving on left,
 * Atlantic time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class BermudianLocale : Locale
  {
    public BermudianLocale()
    {
      CurrencySymbol = "$";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ".";
      DriveOnLeft = true;
      CountryCodeId = CountryCode.Bermuda;
      DefaultTimeZone = TimeZoneId.Atlantic;
    }
  }
}
