using System.IO;
using Zaltelio.Core.Data;
using Zaltelio.Locales;
using Zaltelio.OperatingSystems;
using Zaltelio.UI.Theming;
using Zaltelio.VirtualFileSystem;

namespace Zaltelio.UI.Settings;

/// <summary>
/// The user interface's settings: the country and language, the base's locale overrides, the navigation software,
/// the list text size, the screen orientation, the home screen and the theme; kept in the settings folder.
/// </summary>
public static class UserInterfaceSettings
{
    private const string KFileName = "UserInterface.dat";

    public static CoreSettings Core = new CoreSettings();
    public static NavSoftware NavigationSoftware;
    public static double ListTextSize = 12;
    public static ScreenOrientationMode Orientation;
    public static HomeScreenTheme HomeScreen;

    /// <summary>
    /// Reads the settings and sets the current locale and its translations, and the current theme, from them.
    /// </summary>
    public static void Load()
    {
        var country = CountryCode.UK;
        var language = CountryCode.UK;

        var fileName = Path.Combine(FileSystem.Current.SettingsDirectory, KFileName);
        if (File.Exists(fileName))
        {
            using (var reader = new BinaryReader(File.OpenRead(fileName)))
            {
                country = (CountryCode)reader.ReadUInt16();
                language = (CountryCode)reader.ReadUInt16();
                NavigationSoftware = (NavSoftware)reader.ReadByte();
                ListTextSize = reader.ReadDouble();
                Orientation = (ScreenOrientationMode)reader.ReadByte();
                HomeScreen = (HomeScreenTheme)reader.ReadByte();
                Theme.Current = Theme.FromThemeId((Theme.ThemeIdentifier)reader.ReadByte());
                Core = new CoreSettings();
                Core.Read(reader);
            }
        }

        Locale.Current = Locale.FromCountryCode(country);
        Locale.Current.LoadTranslations(language);
    }

    public static void Save()
    {
        Save(Locale.Current.CountryCodeId, Locale.Current.Translations.LanguageCode);
    }

    /// <summary>
    /// Writes the settings with the given country and language; they take effect at the next Load.
    /// </summary>
    public static void Save(CountryCode aCountry, CountryCode aLanguage)
    {
        Directory.CreateDirectory(FileSystem.Current.SettingsDirectory);
        using (var writer = new BinaryWriter(File.Create(Path.Combine(FileSystem.Current.SettingsDirectory, KFileName))))
        {
            writer.Write((ushort)aCountry);
            writer.Write((ushort)aLanguage);
            writer.Write((byte)NavigationSoftware);
            writer.Write(ListTextSize);
            writer.Write((byte)Orientation);
            writer.Write((byte)HomeScreen);
            writer.Write((byte)(Theme.Current?.ThemeId ?? Theme.ThemeIdentifier.DefaultDay));
            Core.Write(writer);
        }
    }
}
