using System.Collections.Generic;
using System.IO;
using Zaltelio.OperatingSystems;
using Zaltelio.VirtualFileSystem;

namespace Zaltelio.Locales
{
  /// <summary>
  /// The texts of one language, read from "Translations_[language code].txt" in the settings folder,
  /// one "Key=Text" a line. A key with no text stands for itself.
  /// </summary>
  public class Translations
  {
    private CountryCode iLanguageCode;
    private Dictionary<string, string> iTexts = new Dictionary<string, string>();

    public CountryCode LanguageCode
    {
      get
      {
        return iLanguageCode;
      }
    }

    public Translations(CountryCode aLanguageCode)
    {
      iLanguageCode = aLanguageCode;

      var fileName = Path.Combine(FileSystem.Current.SettingsDirectory, "Translations_" + (ushort)aLanguageCode + ".txt");
      if (File.Exists(fileName))
      {
        foreach (var line in File.ReadAllLines(fileName))
        {
          var separator = line.IndexOf('=');
          if (separator > 0)
          {
            iTexts[line.Substring(0, separator)] = line.Substring(separator + 1);
          }
        }
      }
    }

    public string this[string aKey]
    {
      get
      {
        string text;
        if (aKey != null && iTexts.TryGetValue(aKey, out text))
        {
          return text;
        }

        return aKey;
      }
    }

    public string Format(string aKey, params object[] aArgs)
    {
      return string.Format(this[aKey], aArgs);
    }
  }
}
