/*
 * Configures a Dutch Locale with the euro sign, two money decimals, comma decimals and the
 * CentralEuropean zone.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class DutchLocale : Locale
  {
    public DutchLocale()
    {
      CurrencySymbol = KEuroSign;
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      CountryCodeId = CountryCode.Netherlands;
      DefaultTimeZone = TimeZoneId.CentralEuropean;
    }
  }
}
