/*
 * Configures an Iraqi Locale; "IQD " carries a trailing space and money decimals stay at zero.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class IraqiLocale : Locale
  {
    public IraqiLocale()
    {
      CurrencySymbol = "IQD ";

      CountryCodeId = CountryCode.Iraq;
      DefaultTimeZone = TimeZoneId.Arabia;
    }
  }
}
