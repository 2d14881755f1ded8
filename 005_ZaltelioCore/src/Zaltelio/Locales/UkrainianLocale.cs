/*
 * Sets the Ukrainian locale: two-decimal currency, comma decimal point, dot date separator,
 * Eastern European time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class UkrainianLocale : Locale
  {
    public UkrainianLocale()
    {
      CurrencySymbol = "грн.";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      DateSeparationCharacter = ".";
      CountryCodeId = CountryCode.Ukraine;
      DefaultTimeZone = TimeZoneId.EasternEuropean;
    }
  }
}
