/*
 * Configures a Lithuanian Locale with the euro sign, comma decimals and a dot separator, giving
 * dd.MM.yyyy dates.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  class LithuanianLocale : Locale
  {
    public LithuanianLocale()
    {
      CurrencySymbol = KEuroSign;
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      DateSeparationCharacter = ".";
      CountryCodeId = CountryCode.Lithuania;
      DefaultTimeZone = TimeZoneId.EasternEuropean;
    }
  }
}
