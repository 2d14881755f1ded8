/*
 * Configures an Argentine Locale: dollar sign, two money decimals, comma decimal point, slash
 * dates, kilometres, right-hand driving and the Argentina zone.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  class ArgentineLocale : Locale
  {
    public ArgentineLocale()
    {
      CurrencySymbol = "$";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      PasswordCharacter = "*";
      DateSeparationCharacter = "/";
      UseMiles = false;
      DriveOnLeft = false;
      CountryCodeId = CountryCode.Argentina;
      DefaultTimeZone = TimeZoneId.Argentina;
    }
  }
}
