/*
 * Offers a fixed list of languages for the user to pick from and applies the selected one. The
 * constructor fills the table with one LocalesDataRow per supported language.
 * ChangeLanguageToSelected loads the chosen language's translations and saves the user interface
 * settings. The remaining members re-expose the base selection and navigation members typed as
 * LocalesDataRow.
 */
using Zaltelio.Data;
using Zaltelio.Locales;
using Zaltelio.OperatingSystems;
using Zaltelio.UI.Settings;

namespace Zaltelio.Taxi.Data.Locales
{
    public class LocalesDataSource : TableDataSource
    {
        public LocalesDataSource()
        {
            CreateLocales();
        }

        public void ChangeLanguageToSelected()
        {
            // Nothing happens when no row is selected or the selected language is already loaded,
            // so repeated calls neither reload nor save.
            LocalesDataRow locale = this.SelectedItem;
            if (locale != null && locale.CountryCode != Locale.Current.Translations.LanguageCode)
            {
                // Loads the translations first, then saves the settings.
                Locale.Current.LoadTranslations(locale.CountryCode);
                UserInterfaceSettings.Save();
            }
        }

        private void CreateLocales()
        {
            // Seventeen rows are added in this order. Each image and text entry is a resource or
            // translation key, not display text.
            Add(
                new LocalesDataRow(
                    "Language.EnglishFlag.Image"
                    , "Language.English"
                    , CountryCode.English));

            Add(
                new LocalesDataRow(
                    "Language.AmericanFlag.Image"
                    , "Language.American"
                    , CountryCode.US));

            Add(
                new LocalesDataRow(
                    "Language.FrenchFlag.Image"
                    , "Language.French"
                    , CountryCode.France));

            Add(
                new LocalesDataRow(
                    "Language.GermanFlag.Image"
                    , "Language.German"
                    , CountryCode.Germany));

            Add(
                new LocalesDataRow(
                    "Language.SpanishFlag.Image"
                    , "Language.Spanish"
                    , CountryCode.Spain));

            Add(
                new LocalesDataRow(
                    "Language.PortugueseFlag.Image"
                    , "Language.Portuguese"
                    , CountryCode.Portugal));

            Add(
                new LocalesDataRow(
                    "Language.PolishFlag.Image"
                    , "Language.Polish"
                    , CountryCode.Poland));

            Add(
                new LocalesDataRow(
                    "Language.RussianFlag.Image"
                    , "Language.Russian"
                    , CountryCode.Russia));

            Add(
                new LocalesDataRow(
                    "Language.BulgarianFlag.Image"
                    , "Language.Bulgarian"
                    , CountryCode.Bulgaria));

            Add(
                new LocalesDataRow(
                    "Language.SerbianFlag.Image"
                    , "Language.Serbian"
                    , CountryCode.Yugoslavia));

            Add(
                new LocalesDataRow(
                    "Language.BrazilFlag.Image"
                    , "Language.Brazil"
                    , CountryCode.Brazil));

            Add(
                new LocalesDataRow(
                    "Language.ArgentineFlag.Image"
                    , "Language.Argentina"
                    , CountryCode.Argentina));

            Add(
                new LocalesDataRow(
                    "Language.ColombianFlag.Image"
                    , "Language.Colombia"
                    , CountryCode.Colombia));

            Add(
                new LocalesDataRow(
                    "Language.CostaRicanFlag.Image"
                    , "Language.CostaRica"
                    , CountryCode.CostaRica));

            Add(
                new LocalesDataRow(
                    "Language.MexicanFlag.Image"
                    , "Language.Mexican"
                    , CountryCode.Mexico));

            Add(
                new LocalesDataRow(
                    "Language.PeruvianFlag.Image"
                    , "Language.Peruvian"
                    , CountryCode.Peru));

            Add(
                new LocalesDataRow(
                    "Language.LebaneseFlag.Image"
                    , "Language.Lebanese"
                    , CountryCode.Lebanon));
        }

        /// <summary>
        /// These members hide the base ones with new, so callers must hold a LocalesDataSource
        /// reference to get the typed versions; through a TableDataSource reference the base
        /// members run. The casts throw InvalidCastException if the table holds a row of another
        /// type.
        /// </summary>
        public new LocalesDataRow this[int pos]
        {
            get { return (LocalesDataRow)base[pos]; }
        }

        public new LocalesDataRow SelectedItem
        {
            // Returns null when nothing is selected, since casting null succeeds.
            get { return (LocalesDataRow)base.SelectedItem; }
        }

        public new LocalesDataRow MoveSelectedTop()
        {
            return (LocalesDataRow)base.MoveSelectedTop();
        }

        public new LocalesDataRow MoveSelectedUp()
        {
            return (LocalesDataRow)base.MoveSelectedUp();
        }

        public new LocalesDataRow MoveSelectedDown()
        {
            return (LocalesDataRow)base.MoveSelectedDown();
        }

        public new LocalesDataRow MoveSelectedBottom()
        {
            return (LocalesDataRow)base.MoveSelectedBottom();
        }
    }
}
