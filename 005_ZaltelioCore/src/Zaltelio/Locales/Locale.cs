/*
 * Defines the abstract per-country locale that formats money, distances, times and dates, and
 * picks text encodings, voices and translations. Country subclasses only set properties in their
 * constructors, and FromCountryCode maps a CountryCode to one of them, falling back to
 * BritishLocale. Several getters consult UserInterfaceSettings.Core at read time, so user settings
 * for code page, currency decimals and miles take precedence over the stored locale values.
 * Setting DateSeparationCharacter rebuilds the cached date pattern used by ToDateString and
 * ToDateTimeString. Translations stays null until LoadTranslations runs, so ToYesNo depends on
 * that call coming first.
 */
using System;
using System.Text;
using Zaltelio.OperatingSystems;
using Zaltelio.UI.Settings;

namespace Zaltelio.Locales
{
  public abstract partial class Locale
  {
    /// <summary>
    /// Conversion factors for distances given in centimetres; the mile factors follow from 1609.344
    /// metres per mile.
    /// </summary>
    public const double MetresPerMile = 1609.344;
    public const double MetresPerKilometre = 1000;
    /// <summary>
    /// One tenth of a mile in centimetres: 1609.344 m × 100 / 10 = 16093.44.
    /// </summary>
    public const double CentimetresPerTenthMile = 16093.44;
    public const double CentimetresPerTenthKilometre = MetresPerKilometre * 100 / 10; // 10000
    public const double CentimetresPerMile = 160934.4;
    public const double CentimetresPerKilometre = CentimetresPerTenthKilometre * 10; // 100000

    /// <summary>
    /// Static and writable, so every caller that reads it shares whichever instance was stored
    /// last.
    /// </summary>
    public static Locale Current;

    /// <summary>
    /// Cached encoding; the Encoding getter replaces it whenever the wanted code page changes.
    /// </summary>
    private Encoding iEncoding;

    private string iCurrencySymbol;
    private int iMoneyDecimalPlaceCount;
    /// <summary>
    /// Field initializers run before the base constructor body, so UpdateDateFormat in the
    /// constructor already sees "/" and yields "dd/MM/yyyy".
    /// </summary>
    private string iDecimalPointCharacter = ".";
    private string iPasswordCharacter;
    private string iDateSeparationCharacter = "/";
    private bool iUseMiles;
    private bool iDriveOnLeft;
    private CountryCode iCountryCodeId;
    private TimeZoneId iDefaultTimeZone;
    private Translations iTranslations;

    /// <summary>
    /// Pattern built by UpdateDateFormat from the separator, e.g. "dd.MM.yyyy" for a "." separator.
    /// </summary>
    private string iDateFormat;

    protected const string KEuroSign = "€";

    public Encoding Encoding
    {
      get
      {
        // Recomputed on every read because GetCodePage checks the user code-page setting first; a
        // change there or in CountryCodeId causes a fresh encoding to be fetched.
        var codePage = GetCodePage(iCountryCodeId);
        if (iEncoding == null || iEncoding.CodePage != codePage)
        {
          iEncoding = OpSystem.Current.GetEncoding(codePage);
        }

        return iEncoding;
      }
    }

    public string CurrencySymbol
    {
      get
      {
        return iCurrencySymbol;
      }
      set
      {
        iCurrencySymbol = value;
      }
    }

    public int MoneyDecimalPlaceCount
    {
      get
      {
        // A user setting from 0 to 3 wins over the locale value; any other value (e.g. -1 or 4)
        // falls back to what the subclass set.
        var dp = UserInterfaceSettings.Core.CurrencyDecimalPlaces;
        if ((0 <= dp) && (dp < 4))
        {
          return dp;
        }

        return iMoneyDecimalPlaceCount;
      }
      set
      {
        iMoneyDecimalPlaceCount = value;
      }
    }

    public string DecimalPointCharacter
    {
      get
      {
        return iDecimalPointCharacter;
      }
      set
      {
        iDecimalPointCharacter = value;
      }
    }

    public string PasswordCharacter
    {
      get
      {
        return iPasswordCharacter;
      }
      set
      {
        iPasswordCharacter = value;
      }
    }

    public string DateSeparationCharacter
    {
      get
      {
        return iDateSeparationCharacter;
      }
      set
      {
        iDateSeparationCharacter = value;
        // Rebuilds the cached date pattern immediately, so a subclass constructor that sets the
        // separator changes ToDateString output.
        UpdateDateFormat();
      }
    }

    public bool UseMiles
    {
      get
      {
        // With OverrideLocale on, the user's miles choice replaces the locale's; DistanceToTenths
        // and the one-argument ToDistanceString follow this.
        if (UserInterfaceSettings.Core.OverrideLocale)
        {
          return UserInterfaceSettings.Core.UseMiles;
        }

        return iUseMiles;
      }
      set
      {
        iUseMiles = value;
      }
    }

    public bool DriveOnLeft
    {
      get
      {
        return iDriveOnLeft;
      }
      set
      {
        iDriveOnLeft = value;
      }
    }

    public CountryCode CountryCodeId
    {
      get
      {
        return iCountryCodeId;
      }
      set
      {
        iCountryCodeId = value;
      }
    }

    public TimeZoneId DefaultTimeZone
    {
      get
      {
        return iDefaultTimeZone;
      }
      set
      {
        iDefaultTimeZone = value;
      }
    }

    /// <summary>
    /// Null until LoadTranslations assigns it.
    /// </summary>
    public Translations Translations
    {
      get
      {
        return iTranslations;
      }
    }

    /// <summary>
    /// Base defaults that subclasses may overwrite: "*" for passwords, kilometres, right-hand
    /// driving, and a slash date pattern.
    /// </summary>
    public Locale()
    {
      iPasswordCharacter = "*";
      iUseMiles = false;
      iDriveOnLeft = false;

      UpdateDateFormat();
    }

    /// <summary>
    /// Builds a new locale on every call; each listed country has its own subclass.
    /// </summary>
    public static Locale FromCountryCode(CountryCode aCountryCode)
    {
      switch (aCountryCode)
      {
        case CountryCode.USA:
          return new AmericanLocale();

        case CountryCode.Russia:
          return new RussianLocale();

        case CountryCode.Egypt:
          return new EgyptianLocale();

        case CountryCode.SouthAfrica:
          return new SouthAfricanLocale();

        case CountryCode.Netherlands:
          return new DutchLocale();

        case CountryCode.Belgium:
          return new BelgianLocale();

        case CountryCode.France:
          return new FrenchLocale();

        case CountryCode.Spain:
          return new SpanishLocale();

        case CountryCode.Hungary:
          return new HungarianLocale();

        case CountryCode.Denmark:
          return new DanishLocale();

        case CountryCode.Norway:
          return new NorwegianLocale();

        case CountryCode.Poland:
          return new PolishLocale();

        case CountryCode.Germany:
          return new GermanLocale();

        case CountryCode.Peru:
          return new PeruvianLocale();

        case CountryCode.Argentina:
          return new ArgentineLocale();

        case CountryCode.Bolivia:
          return new BolivianLocale();

        case CountryCode.Brazil:
          return new BrazilianLocale();

        case CountryCode.Chile:
          return new ChileanLocale();

        case CountryCode.Colombia:
          return new ColombianLocale();

        case CountryCode.CostaRica:
          return new CostaRicanLocale();

        case CountryCode.Ecuador:
          return new EcuadorianLocale();

        case CountryCode.Honduras:
          return new HonduranLocale();

        case CountryCode.Mexico:
          return new MexicanLocale();

        case CountryCode.Panama:
          return new PanamanianLocale();

        case CountryCode.Venezuela:
          return new VenezuelanLocale();

        case CountryCode.Uruguay:
          return new UruguayanLocale();

        case CountryCode.Australia:
          return new AustralianLocale();

        case CountryCode.Singapore:
          return new SingaporeanLocale();

        case CountryCode.Pakistan:
          return new PakistaniLocale();

        case CountryCode.Morocco:
          return new MoroccanLocale();

        case CountryCode.Mauritius:
          return new MauritianLocale();

        case CountryCode.Liberia:
          return new LiberianLocale();

        case CountryCode.Nigeria:
          return new NigerianLocale();

        case CountryCode.Kenya:
          return new KenyanLocale();

        case CountryCode.Portugal:
          return new PortugueseLocale();

        case CountryCode.Luxembourg:
          return new LuxembourgishLocale();

        case CountryCode.Ireland:
          return new IrishLocale();

        case CountryCode.Albania:
          return new AlbanianLocale();

        case CountryCode.Finland:
          return new FinnishLocale();

        case CountryCode.CzechRepublic:
          return new CzechLocale();

        case CountryCode.Bulgaria:
          return new BulgarianLocale();

        case CountryCode.Lithuania:
          return new LithuanianLocale();

        case CountryCode.Ukraine:
          return new UkrainianLocale();

        case CountryCode.Serbia:
          return new SerbianLocale();

        case CountryCode.Montenegro:
          return new MontenegrinLocale();

        case CountryCode.Kosovo:
          return new KosovanLocale();

        case CountryCode.Croatia:
          return new CroatianLocale();

        case CountryCode.Haiti:
          return new HaitianLocale();

        case CountryCode.Lebanon:
          return new LebaneseLocale();

        case CountryCode.Iraq:
          return new IraqiLocale();

        case CountryCode.UAE:
          return new EmiratiLocale();

        case CountryCode.Qatar:
          return new QatariLocale();

        case CountryCode.Bermuda:
          return new BermudianLocale();

        case CountryCode.Canada:
          return new CanadianLocale();

        // Any country without a case, including the UK and codes that GetTTSVoice knows such as
        // Yugoslavia, gets a BritishLocale.
        default:
          return new BritishLocale();
      }
    }

    /// <summary>
    /// The code passed here selects the translation table independently of this locale's own
    /// CountryCodeId.
    /// </summary>
    public void LoadTranslations(CountryCode aLanguageCode)
    {
      iTranslations = new Translations(aLanguageCode);
    }

    /// <summary>
    /// Unlike the Encoding property, nothing is cached here; each call asks OpSystem.Current for
    /// the encoding.
    /// </summary>
    public static Encoding GetEncoding(CountryCode aCountryCode)
    {
      return OpSystem.Current.GetEncoding(GetCodePage(aCountryCode));
    }

    // http://msdn.microsoft.com/en-us/goglobal/bb896001.aspx
    public static int GetCodePage(CountryCode aCountryCode)
    {
      // A nonzero user setting replaces the per-country code page for every country.
      var overridenCodePage = UserInterfaceSettings.Core.CodePage;
      if (overridenCodePage != 0)
      {
        return overridenCodePage;
      }

      // Countries are grouped by shared code page; for example Poland gives 1250 and Qatar gives
      // 1256.
      switch (aCountryCode)
      {
        case CountryCode.Russia:
        case CountryCode.Bulgaria:
        case CountryCode.Ukraine:
        case CountryCode.Serbia:
        case CountryCode.Kosovo:
          return 1251;
        case CountryCode.Hungary:
        case CountryCode.Poland:
        case CountryCode.Croatia:
        case CountryCode.CzechRepublic:
          return 1250;
        case CountryCode.Egypt:
        case CountryCode.Morocco:
        case CountryCode.Lebanon:
        case CountryCode.Iraq:
        case CountryCode.UAE:
        case CountryCode.Qatar:
          return 1256;

        case CountryCode.Denmark:
        case CountryCode.Norway:
        case CountryCode.Pakistan:
        case CountryCode.Albania:
        case CountryCode.Finland:
        case CountryCode.Lithuania:
          return 65001;
      }

      // by default, everything else is Western European
      return 1252;
    }

    // the voice: language and country, e.g. "en-GB"
    public static string GetTTSVoice(CountryCode aCountryCode)
    {
      // Maps a country to a language-country tag; unlisted countries, including the UK, get
      // "en-GB".
      switch (aCountryCode)
      {
        case CountryCode.USA: return "en-US";
        case CountryCode.Canada: return "en-CA";
        case CountryCode.Russia: return "ru-RU";
        case CountryCode.Egypt: return "ar-EG";
        case CountryCode.SouthAfrica: return "en-ZA";
        case CountryCode.Netherlands: return "nl-NL";
        case CountryCode.Belgium: return "nl-BE";
        case CountryCode.France: return "fr-FR";
        case CountryCode.Spain: return "es-ES";
        case CountryCode.Hungary: return "hu-HU";
        case CountryCode.Denmark: return "da-DK";
        case CountryCode.Norway: return "nb-NO";
        case CountryCode.Poland: return "pl-PL";
        case CountryCode.Germany: return "de-DE";
        case CountryCode.Peru: return "es-PE";
        case CountryCode.Argentina: return "es-AR";
        case CountryCode.Bolivia: return "es-BO";
        case CountryCode.Brazil: return "pt-BR";
        case CountryCode.Chile: return "es-CL";
        case CountryCode.Colombia: return "es-CO";
        case CountryCode.CostaRica: return "es-CR";
        case CountryCode.Ecuador: return "es-EC";
        case CountryCode.Honduras: return "es-HN";
        case CountryCode.Mexico: return "es-MX";
        case CountryCode.Panama: return "es-PA";
        case CountryCode.Venezuela: return "es-VE";
        case CountryCode.Uruguay: return "es-UY";
        case CountryCode.Australia: return "en-AU";
        case CountryCode.Singapore: return "en-SG";
        case CountryCode.Pakistan: return "ur-PK";
        case CountryCode.Morocco: return "ar-MA";
        case CountryCode.Mauritius: return "en-MU";
        case CountryCode.Liberia: return "en-LR";
        case CountryCode.Nigeria: return "en-NG";
        case CountryCode.Kenya: return "en-KE";
        case CountryCode.Portugal: return "pt-PT";
        case CountryCode.Luxembourg: return "fr-LU";
        case CountryCode.Ireland: return "en-IE";
        case CountryCode.Albania: return "sq-AL";
        case CountryCode.Finland: return "fi-FI";
        case CountryCode.CzechRepublic: return "cs-CZ";
        case CountryCode.Bulgaria: return "bg-BG";
        case CountryCode.Lithuania: return "lt-LT";
        case CountryCode.Ukraine: return "uk-UA";
        case CountryCode.Serbia: return "sr-RS";
        // Yugoslavia shares the Serbian voice.
        case CountryCode.Yugoslavia: return "sr-RS";
        case CountryCode.Montenegro: return "sr-ME";
        case CountryCode.Kosovo: return "sq-XK";
        case CountryCode.Croatia: return "hr-HR";
        case CountryCode.Haiti: return "fr-HT";
        case CountryCode.Lebanon: return "ar-LB";
        case CountryCode.Iraq: return "ar-IQ";
        case CountryCode.UAE: return "ar-AE";
        case CountryCode.Qatar: return "ar-QA";
        case CountryCode.Bermuda: return "en-BM";
        default: return "en-GB";
      }
    }

    // the language of the voice, e.g. "en"
    public static string GetTTSLanguage(CountryCode aCountryCode)
    {
      // Keeps the part before the first dash, e.g. "pt-BR" becomes "pt".
      return GetTTSVoice(aCountryCode).Split('-')[0];
    }

    /// <summary>
    /// Treats value as an integer count of minor units: "1234" with two decimals and a "." point
    /// gives "$12.34", and "5" gives "$0.05".
    /// </summary>
    public string ToMoneyString(string value)
    {
      var decValue = InsertDecimalPoint(value, MoneyDecimalPlaceCount, false);
      return iCurrencySymbol + decValue;
    }

    /// <summary>
    /// aDecimalShift is the number of decimal places already implied by aValue, which is rescaled
    /// to the locale's money decimal count.
    /// </summary>
    public string ToMoneyString(string aValue, int aDecimalShift)
    {
      var decCount = MoneyDecimalPlaceCount;

      string decValue;
      // More implied places than shown: pad with zeros instead of inserting a point, e.g. "5" with
      // shift 3 and two decimals gives "50".
      if (aDecimalShift > decCount)
      {
        decValue = aValue + new string('0', aDecimalShift - decCount);
        // Strips leading zeros but keeps one character, so "000" becomes "0".
        while (decValue.Length > 1 && decValue[0] == '0')
        {
          decValue = decValue.Substring(1);
        }
      }
      else
      {
        // Fewer or equal implied places: the difference is how many decimals to show, e.g. "1234"
        // with shift 0 and two decimals gives "12.34".
        decValue = InsertDecimalPoint(aValue, decCount - aDecimalShift, false);
      }

      return iCurrencySymbol + decValue;
    }

    /// <summary>
    /// Returns whole tenths of a mile or kilometre, depending on UseMiles.
    /// </summary>
    public int DistanceToTenths(ulong aCentimetres)
    {
      var centimetresPerTenth = UseMiles ? CentimetresPerTenthMile : CentimetresPerTenthKilometre;
      // The double quotient is truncated toward zero, e.g. 160934 cm in miles is 9.99996 tenths,
      // which gives 9.
      return ((int)(aCentimetres / centimetresPerTenth));
    }

    public string ToDistanceString(ulong aCentimetres)
    {
      return ToDistanceString(aCentimetres, UseMiles);
    }

    /// <summary>
    /// Converts to tenths and formats with one decimal, e.g. 160934 cm in kilometres is 16 tenths,
    /// so "1.6" with a "." point.
    /// </summary>
    public string ToDistanceString(ulong aCentimetres, bool aToMiles)
    {
      var centimetresPerTenth = aToMiles ? CentimetresPerTenthMile : CentimetresPerTenthKilometre;
      // Floors before the int cast, so partial tenths never round up.
      var tenths = (int)Math.Floor(aCentimetres / centimetresPerTenth);

      return InsertDecimalPoint(tenths.ToString(), 1, false);
    }

    /// <summary>
    /// Looks up "Yes" or "No" in Translations, so LoadTranslations must already have run.
    /// </summary>
    public string ToYesNo(bool aValue)
    {
      return iTranslations[aValue ? "Yes" : "No"];
    }

    /// <summary>
    /// Shows hours only from one hour up, e.g. 3725 gives "1:02:05" while 125 gives "2:05"; minutes
    /// are not wrapped below an hour.
    /// </summary>
    public string ToTimeString(int aSeconds)
    {
      if (aSeconds >= 3600)
      {
        return string.Format("{0}:{1:00}:{2:00}", aSeconds / 3600, aSeconds / 60 % 60, aSeconds % 60);
      }

      return string.Format("{0}:{1:00}", aSeconds / 60, aSeconds % 60);
    }

    /// <summary>
    /// Uses the cached pattern from UpdateDateFormat rather than the current culture's date
    /// pattern.
    /// </summary>
    public string ToDateString(DateTime aDate)
    {
      return aDate.ToString(iDateFormat);
    }

    /// <summary>
    /// Appends a 24-hour time to the date pattern, e.g. "25/12/2020 14:30" with the default
    /// separator.
    /// </summary>
    public string ToDateTimeString(DateTime aDate)
    {
      return aDate.ToString(iDateFormat + " HH:mm");
    }

    /// <summary>
    /// Starts from a dash pattern and swaps in the locale separator, so "/" gives "dd/MM/yyyy".
    /// </summary>
    private void UpdateDateFormat()
    {
      iDateFormat = "dd-MM-yyyy";

      if ("-" != iDateSeparationCharacter)
      {
        iDateFormat = iDateFormat.Replace("-", iDateSeparationCharacter);
      }
    }

    /// <summary>
    /// Pads on the left to at least one more character than the decimal count so an integer part
    /// always exists, then inserts the locale's decimal point.
    /// </summary>
    public string InsertDecimalPoint(string aNumber, int aDecimalPlaceCount, bool aPassword)
    {
      var rv = aNumber;

      // insert enough 0's into the string to make sure the right number of decimal places are present
      while (rv.Length < aDecimalPlaceCount + 1)
      {
        // Password mode pads with the password character instead of zeros, e.g. "12" with two
        // decimals gives "*.12".
        rv = rv.Insert(0, aPassword ? iPasswordCharacter : "0");
      }

      // With zero decimals the padded string is returned without a point, e.g. "" becomes "0".
      if (aDecimalPlaceCount > 0)
      {
        // put the decimal points in
        rv = rv.Insert(rv.Length - aDecimalPlaceCount, iDecimalPointCharacter);
      }

      return rv;
    }
  }
}
