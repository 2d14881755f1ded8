/*
 * Configures a Lebanese Locale with its own currency symbol; money decimals stay at the base
 * default of zero.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class LebaneseLocale : Locale
  {
    public LebaneseLocale()
    {
      CurrencySymbol = "ل.ل";
      CountryCodeId = CountryCode.Lebanon;
      DefaultTimeZone = TimeZoneId.MiddleEast;
    }
  }
}
