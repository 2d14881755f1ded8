/*
 * Configures a Finnish Locale with the euro sign, comma decimals and a dot separator, so dates
 * read dd.MM.yyyy.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  class FinnishLocale : Locale
  {
    public FinnishLocale()
    {
      CurrencySymbol = KEuroSign;
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      DateSeparationCharacter = ".";
      CountryCodeId = CountryCode.Finland;
      DefaultTimeZone = TimeZoneId.EasternEuropean;
    }
  }
}
