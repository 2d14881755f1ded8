/*
 * Configures a Belgian Locale with the euro sign, two money decimals and comma decimals; its dash
 * separator gives dates as dd-MM-yyyy.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class BelgianLocale : Locale
  {
    public BelgianLocale()
    {
      CurrencySymbol = KEuroSign;
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      DateSeparationCharacter = "-";
      CountryCodeId = CountryCode.Belgium;
      DefaultTimeZone = TimeZoneId.CentralEuropean;
    }
  }
}
