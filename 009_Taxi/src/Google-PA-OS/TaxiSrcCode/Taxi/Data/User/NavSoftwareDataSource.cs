/*
 * Lists six navigation application choices in a fixed order and exposes the current selection as a
 * NavSoftware value.
 */
using System;
using Zaltelio.UI.Settings;
using Zaltelio.UI.Theming;
using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.User {
    class NavSoftwareDataSource : TableDataSource {
        public NavSoftwareDataSource() {
            Add(new NavSoftwareDataRow(NavSoftware.NoMap, "NavigationSoftware.NoMap"));
            Add(new NavSoftwareDataRow(NavSoftware.Zaltelio, "NavigationSoftware.Zaltelio"));
            Add(new NavSoftwareDataRow(NavSoftware.GoogleNavigation, "NavigationSoftware.GoogleNavigation"));
            Add(new NavSoftwareDataRow(NavSoftware.GoogleMaps, "NavigationSoftware.GoogleMaps"));
            Add(new NavSoftwareDataRow(NavSoftware.NDrive, "NavigationSoftware.NDrive"));
            Add(new NavSoftwareDataRow(NavSoftware.Osmand, "NavigationSoftware.Osmand"));
        }

        /// <summary>
        /// Reading with no selected row gives NoMap. Setting highlights the first row with that
        /// value; if no row matches, it falls back to row 0, which is the NoMap row added first in
        /// the constructor.
        /// </summary>
        public NavSoftware SelectedNavSoftware {
            get {
                NavSoftwareDataRow row = SelectedItem as NavSoftwareDataRow;
                if (row == null) {
                    return NavSoftware.NoMap;
                }
                return row.NavSoftware;
            }
            set {
                for (Int32 i = 0; i < Count; i++) {
                    // Every row added by the constructor is a NavSoftwareDataRow, so each cast
                    // here finds one.
                    NavSoftwareDataRow row = this[i] as NavSoftwareDataRow;
                    if (row.NavSoftware == value) {
                        SetSelectedItemPos(i);
                        return;
                    }
                }
                SetSelectedItemPos(0);
            }
        }
    }
}
