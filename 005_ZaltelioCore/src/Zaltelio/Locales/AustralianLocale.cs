/*
 * Sets the Australian locale: dollar with two decimals, dot decimal point, driving on the left,
 * Sydney time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class AustralianLocale : Locale
  {
    public AustralianLocale()
    {
      CurrencySymbol = "$";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ".";
      DriveOnLeft = true;
      CountryCodeId = CountryCode.Australia;
      DefaultTimeZone = TimeZoneId.Sydney;
    }
  }
}
