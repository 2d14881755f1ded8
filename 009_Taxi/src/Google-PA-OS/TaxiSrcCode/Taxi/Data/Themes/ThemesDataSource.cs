/*
 * Lists the day and night themes and applies the highlighted one. Construction adds the two rows.
 * ChangeThemeToSelected sets Theme.Current from the selected row's identifier and then saves the
 * user interface settings. The indexer, SelectedItem and the move methods hide the base members so
 * that they return ThemesDataRow; any item of another type comes back as null.
 */
using Zaltelio.UI.Settings;
using Zaltelio.UI.Theming;
using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.Themes {
    public class ThemesDataSource : TableDataSource {
        public ThemesDataSource() {
            CreateThemes();
        }

        public void ChangeThemeToSelected() {
            ThemesDataRow row = SelectedItem as ThemesDataRow;
            // Nothing is replaced or saved when no row is selected or when the selected theme is
            // already the current one.
            if (row != null && row.ThemeId != Theme.Current.ThemeId) {
                Theme.Current = Theme.FromThemeId(row.ThemeId);
                UserInterfaceSettings.Save();
            }
        }

        private void CreateThemes() {
            // Each row pairs an image key, a text key that is translated at display time, and the
            // theme identifier that ChangeThemeToSelected applies.
            Add(new ThemesDataRow("Theme.DefaultDay.Image", "Theme.DefaultDay", Theme.ThemeIdentifier.DefaultDay));
            Add(new ThemesDataRow("Theme.DefaultNight.Image", "Theme.DefaultNight", Theme.ThemeIdentifier.DefaultNight));
        }

        public new ThemesDataRow this[int pos] {
            get { return base[pos] as ThemesDataRow; }
        }

        public new ThemesDataRow SelectedItem {
            get { return base.SelectedItem as ThemesDataRow; }
        }

        public new ThemesDataRow MoveSelectedTop() {
            return base.MoveSelectedTop() as ThemesDataRow;
        }

        public new ThemesDataRow MoveSelectedUp() {
            return base.MoveSelectedUp() as ThemesDataRow;
        }

        public new ThemesDataRow MoveSelectedDown() {
            return base.MoveSelectedDown() as ThemesDataRow;
        }

        public new ThemesDataRow MoveSelectedBottom() {
            return base.MoveSelectedBottom() as ThemesDataRow;
        }
    }
}
