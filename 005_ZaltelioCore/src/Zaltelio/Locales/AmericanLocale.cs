using Zaltelio.OperatingSystems;

namespace Zaltelio.Locales
{
  /// <summary>
  /// Sets every field explicitly: miles on, and the "/" separator gives dd/MM/yyyy dates.
  /// </summary>
  public class AmericanLocale : Locale
  {
    public AmericanLocale()
    {
      CurrencySymbol = "$";
      MoneyDecimalPlaceCount = 2;
      DecimalPointCharacter = ".";
      PasswordCharacter = "*";
      DateSeparationCharacter = "/";
      UseMiles = true;
      DriveOnLeft = false;
      CountryCodeId = CountryCode.USA;
      DefaultTimeZone = TimeZoneId.EasternNA;
    }
  }
}
