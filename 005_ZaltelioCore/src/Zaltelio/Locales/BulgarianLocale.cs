/*
 * Sets the Bulgarian locale: KEuroSign currency with two decimals, comma decimal point, dot date
 * separator, Eastern European time.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  public class BulgarianLocale : Locale
  {
    public BulgarianLocale()
    {
      CurrencySymbol = KEuroSign;
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ",";
      DateSeparationCharacter = ".";
      CountryCodeId = CountryCode.Bulgaria;
      DefaultTimeZone = TimeZoneId.EasternEuropean;
    }
  }
}
