using System;
using System.IO;
using Zaltelio.Locales;
using Zaltelio.OperatingSystems;
using Zaltelio.Taxi.Data.Themes;
using Zaltelio.UI.Settings;
using Zaltelio.UI.Theming;
using Zaltelio.VirtualFileSystem;
using Xunit;

namespace Zaltelio.Tests
{
    // Locale.Current and the settings file are shared by the whole program: run alone.
    [CollectionDefinition("Locale.Current", DisableParallelization = true)]
    public class LocaleCurrentCollection { }

    [Collection("Locale.Current")]
    public class LocaleTests
    {
        public LocaleTests()
        {
            TestAndroid.Start();
        }

        [Theory]
        [InlineData(CountryCode.UK, "£12.50", "1.0", "25/12/2026")]
        [InlineData(CountryCode.Germany, "€12,50", "1,7", "25.12.2026")]
        [InlineData(CountryCode.Hungary, "Ft1250", "1,7", "25.12.2026")]
        [InlineData(CountryCode.Canada, "$12.50", "1.7", "25/12/2026")]
        public void FormatsMoneyDistanceAndDateTheCountrysWay(CountryCode aCountry, string aMoney, string aDistance, string aDate)
        {
            Locale lLocale = Locale.FromCountryCode(aCountry);

            Assert.Equal(aMoney, lLocale.ToMoneyString("1250"));
            Assert.Equal(aDistance, lLocale.ToDistanceString(170000));
            Assert.Equal(aDate, lLocale.ToDateString(new DateTime(2026, 12, 25)));
        }

        [Theory]
        [InlineData(59, "0:59")]
        [InlineData(3725, "1:02:05")]
        public void WritesTimeRemaining(int aSeconds, string aText)
        {
            Assert.Equal(aText, Locale.FromCountryCode(CountryCode.UK).ToTimeString(aSeconds));
        }

        [Fact]
        public void LoadSetsTheSavedCountrysLocaleWithItsLanguagesTextsAndTheSavedTheme()
        {
            UserInterfaceSettings.Save(CountryCode.Germany, CountryCode.France);
            File.WriteAllLines(Path.Combine(FileSystem.Current.SettingsDirectory, "Translations_33.txt"), new[] { "Yes=Oui", "Penalty={0} min" });

            UserInterfaceSettings.Load();

            Assert.IsType<GermanLocale>(Locale.Current);
            Assert.Equal(CountryCode.France, Locale.Current.Translations.LanguageCode);
            Assert.Equal("Oui", Locale.Current.ToYesNo(true));
            Assert.Equal("5 min", Locale.Current.Translations.Format("Penalty", 5));
            Assert.Equal("Meter.FixedPrice", Locale.Current.Translations["Meter.FixedPrice"]);

            // The theme chosen on the themes screen is saved with them, and set again when they are loaded at a restart.
            Theme lTheme = Theme.Current;
            Theme.Current = Theme.FromThemeId(Theme.ThemeIdentifier.DefaultDay);
            ThemesDataSource lThemes = new ThemesDataSource();
            lThemes.SelectItem(1, true);
            lThemes.ChangeThemeToSelected();
            Theme.Current = null;
            UserInterfaceSettings.Load();
            Assert.Equal(Theme.ThemeIdentifier.DefaultNight, Theme.Current.ThemeId);
            Theme.Current = lTheme;

            UserInterfaceSettings.Save(CountryCode.UK, CountryCode.UK);
            UserInterfaceSettings.Load();
        }
    }
}
