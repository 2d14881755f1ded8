/*
 * Configures an Emirati Locale; the trailing space in "AED " separates the symbol from the amount.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  class EmiratiLocale : Locale
  {
    public EmiratiLocale()
    {
      CurrencySymbol = "AED ";
      MoneyDecimalPlaceCount = 2;
      CountryCodeId = CountryCode.UAE;
      DefaultTimeZone = TimeZoneId.Dubai;
    }
  }
}
