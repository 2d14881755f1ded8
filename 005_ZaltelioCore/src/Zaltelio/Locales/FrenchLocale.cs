/*
 * Configures a French Locale with the euro sign, two money decimals, comma decimals and the
 * CentralEuropean zone.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class FrenchLocale : Locale
  {
    public FrenchLocale()
    {
      CurrencySymbol = KEuroSign;
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      CountryCodeId = CountryCode.France;
      DefaultTimeZone = TimeZoneId.CentralEuropean;
    }
  }
}
