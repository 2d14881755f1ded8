/*
 * Sets the Mauritian locale: Rs with two decimals, dot decimal point, driving on left, Dubai time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class MauritianLocale : Locale
  {
    public MauritianLocale()
    {
      CurrencySymbol = "Rs";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ".";
      DriveOnLeft = true;
      CountryCodeId = CountryCode.Mauritius;
      DefaultTimeZone = TimeZoneId.Dubai;
    }
  }
}
