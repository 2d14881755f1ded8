/*
 * Configures an Irish Locale with the euro sign, two money decimals, point decimals, left-hand
 * driving and the WesternEuropean zone.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class IrishLocale : Locale
  {
    public IrishLocale()
    {
      CurrencySymbol = KEuroSign;
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ".";
      DriveOnLeft = true;
      CountryCodeId = CountryCode.Ireland;
      DefaultTimeZone = TimeZoneId.WesternEuropean;
    }
  }
}
