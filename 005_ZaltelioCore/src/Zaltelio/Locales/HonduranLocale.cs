/*
 * Sets the Honduran locale: two-decimal currency, dot decimal point, Central America time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class HonduranLocale : Locale
  {
    public HonduranLocale()
    {
      CurrencySymbol = "L";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ".";
      CountryCodeId = CountryCode.Honduras;
      DefaultTimeZone = TimeZoneId.CentralAmerica;
    }
  }
}
