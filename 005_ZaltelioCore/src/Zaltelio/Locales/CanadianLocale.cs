/*
 * Configures a Canadian Locale with a dollar sign and two money decimals; everything else keeps
 * base defaults.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class CanadianLocale : Locale
  {
    public CanadianLocale()
    {
      CurrencySymbol = "$";
      MoneyDecimalPlaceCount = 2;
      CountryCodeId = CountryCode.Canada;
      DefaultTimeZone = TimeZoneId.EasternNA;
    }
  }
}
