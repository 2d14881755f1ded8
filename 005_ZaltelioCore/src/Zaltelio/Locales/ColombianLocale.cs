/*
 * Configures a Colombian Locale: dollar sign, zero money decimals so amounts print whole, comma
 * decimals, slash dates, kilometres and the PacificSA zone.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class ColombianLocale : Locale
  {
    public ColombianLocale()
    {
      CurrencySymbol = "$";
      MoneyDecimalPlaceCount = 0;
      DecimalPointCharacter = ",";
      PasswordCharacter = "*";
      DateSeparationCharacter = "/";
      UseMiles = false;
      DriveOnLeft = false;
      CountryCodeId = CountryCode.Colombia;
      DefaultTimeZone = TimeZoneId.PacificSA;
    }
  }
}
