/*
 * Sets the Kenyan locale: KSh with two decimals, dot decimal point, driving on left, Arabia time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class KenyanLocale : Locale
  {
    public KenyanLocale()
    {
      CurrencySymbol = "KSh";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ".";
      DriveOnLeft = true;
      CountryCodeId = CountryCode.Kenya;
      DefaultTimeZone = TimeZoneId.Arabia;
    }
  }
}
