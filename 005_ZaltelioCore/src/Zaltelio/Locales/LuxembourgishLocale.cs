/*
 * Configures a Luxembourgish Locale with the euro sign, two money decimals, comma decimals and the
 * CentralEuropean zone.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class LuxembourgishLocale : Locale
  {
    public LuxembourgishLocale()
    {
      CurrencySymbol = KEuroSign;
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      CountryCodeId = CountryCode.Luxembourg;
      DefaultTimeZone = TimeZoneId.CentralEuropean;
    }
  }
}
