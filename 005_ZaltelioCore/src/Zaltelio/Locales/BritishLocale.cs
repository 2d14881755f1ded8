/*
 * Configures the British Locale, which FromCountryCode also returns for unlisted countries: pound
 * sign, two decimals, miles, left-hand driving.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class BritishLocale : Locale
  {
    public BritishLocale()
    {
      CurrencySymbol = "£";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ".";
      UseMiles = true;
      DriveOnLeft = true;
      CountryCodeId = CountryCode.UK;
      DefaultTimeZone = TimeZoneId.WesternEuropean;
    }
  }
}
