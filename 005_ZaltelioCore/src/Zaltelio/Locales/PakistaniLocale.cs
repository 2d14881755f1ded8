/*
 * Configures a Pakistani Locale with zero money decimals, left-hand driving and the Pakistan zone.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  class PakistaniLocale : Locale
  {
    public PakistaniLocale()
    {
      CurrencySymbol = "₨";
      MoneyDecimalPlaceCount = 0;
      DriveOnLeft = true;
      CountryCodeId = CountryCode.Pakistan;
      DefaultTimeZone = TimeZoneId.Pakistan;
    }
  }
}
