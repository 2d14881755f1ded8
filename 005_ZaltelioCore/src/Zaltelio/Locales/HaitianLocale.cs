/*
 * Sets the Haitian locale: two-decimal currency, comma decimal point, Eastern North America time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class HaitianLocale : Locale
  {
    public HaitianLocale()
    {
      CurrencySymbol = "G";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      CountryCodeId = CountryCode.Haiti;
      DefaultTimeZone = TimeZoneId.EasternNA;
    }
  }
}
