/*
 * Configures a Brazilian Locale: "R$" symbol, two money decimals, comma decimal point, slash
 * dates, kilometres, right-hand driving and the Brasilia zone.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class BrazilianLocale : Locale
  {
    public BrazilianLocale()
    {
      CurrencySymbol = "R$";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      PasswordCharacter = "*";
      DateSeparationCharacter = "/";
      UseMiles = false;
      DriveOnLeft = false;
      CountryCodeId = CountryCode.Brazil;
      DefaultTimeZone = TimeZoneId.Brasilia;
    }
  }
}
