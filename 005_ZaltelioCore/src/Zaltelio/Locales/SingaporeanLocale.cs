/*
 * Configures a Singaporean Locale with a dollar sign, two money decimals, left-hand driving and
 * the MalayPeninsula zone.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class SingaporeanLocale : Locale
  {
    public SingaporeanLocale()
    {
      CurrencySymbol = "$";
      MoneyDecimalPlaceCount = 2;
      DriveOnLeft = true;
      CountryCodeId = CountryCode.Singapore;
      DefaultTimeZone = TimeZoneId.MalayPeninsula;
    }
  }
}
