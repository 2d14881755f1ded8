/*
 * Configures a Peruvian Locale: "S/." symbol, two money decimals, comma decimals, slash dates,
 * kilometres, right-hand driving and the PacificSA zone.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  class PeruvianLocale : Locale
  {
    public PeruvianLocale()
    {
      CurrencySymbol = "S/.";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      PasswordCharacter = "*";
      DateSeparationCharacter = "/";
      UseMiles = false;
      DriveOnLeft = false;
      CountryCodeId = CountryCode.Peru;
      DefaultTimeZone = TimeZoneId.PacificSA;
    }
  }
}
