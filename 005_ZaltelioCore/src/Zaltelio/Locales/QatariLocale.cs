/*
 * Configures a Qatari Locale; the trailing space in "QR " separates the symbol from the amount.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  class QatariLocale : Locale
  {
    public QatariLocale()
    {
      CurrencySymbol = "QR ";
      MoneyDecimalPlaceCount = 2;
      CountryCodeId = CountryCode.Qatar;
      DefaultTimeZone = TimeZoneId.Arabia;
    }
  }
}
