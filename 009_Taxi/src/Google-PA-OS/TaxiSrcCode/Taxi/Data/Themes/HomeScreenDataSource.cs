/*
 * Offers the two home screen layouts as a selectable table and ties the selection to
 * UserInterfaceSettings.HomeScreen. The constructor adds the rows and only then calls
 * SelectCurrent, so the stored layout starts highlighted. SaveSelection writes a changed choice
 * back and saves the settings. HomeScreenDataRow pairs a layout value with a translation key that
 * is shown through the current locale.
 */
using System;
using Zaltelio.UI.Settings;
using Zaltelio.UI.Theming;
using Zaltelio.Data;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.Data.Themes {
    class HomeScreenDataSource : TableDataSource {
        public HomeScreenDataSource() {
            Add(new HomeScreenDataRow(HomeScreenTheme.MenuOnly, "HomeScreenTheme.MenuOnly"));
            Add(new HomeScreenDataRow(HomeScreenTheme.MenuAndStatus, "HomeScreenTheme.MenuAndStatus"));
            SelectCurrent();
        }

        /// <summary>
        /// Highlights the first row whose layout equals the stored setting. If no row matches, the
        /// selection is left as it was.
        /// </summary>
        public void SelectCurrent() {
            HomeScreenTheme current = UserInterfaceSettings.HomeScreen;

            for (int i = 0; i < Count; i++) {
                HomeScreenDataRow row = this[i] as HomeScreenDataRow;
                if (row != null && row.HomeScreen == current) {
                    SetSelectedItemPos(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns true only when a row is selected and its layout differs from the stored one; in
        /// that case the setting is updated and saved. Otherwise nothing is written and the method
        /// returns false.
        /// </summary>
        public Boolean SaveSelection() {
            HomeScreenDataRow row = SelectedItem as HomeScreenDataRow;
            if (row != null) {
                if (UserInterfaceSettings.HomeScreen != row.HomeScreen) {
                    UserInterfaceSettings.HomeScreen = row.HomeScreen;
                    UserInterfaceSettings.Save();
                    return true; ;
                }
            }
            return false;
        }
    }

    class HomeScreenDataRow : TableDataRow {
        private HomeScreenTheme iHomeScreen;
        private string iName;
        public HomeScreenDataRow(HomeScreenTheme aHomeScreen, string aName) {
            iHomeScreen = aHomeScreen;
            iName = aName;
        }

        public HomeScreenTheme HomeScreen {
            get { return iHomeScreen; }
        }

        public override TableDataRowColumnCollection GetTableData() {

            TableDataRowColumnCollection data = new TableDataRowColumnCollection();
            // The key is looked up on every call, so the shown text follows the current locale.
            String name = Locale.Current.Translations[iName];
            data.Add(new TableDataRowColumn(name, TableDataRowColumn.TableDataType.String));

            return data;
        }
    }
}
