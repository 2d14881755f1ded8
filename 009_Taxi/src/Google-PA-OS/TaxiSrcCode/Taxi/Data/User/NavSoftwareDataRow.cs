/*
 * A table row for one navigation application choice, shown as a single translated label, that
 * keeps its NavSoftware value for lookup.
 */
using System;
using Zaltelio.UI.Settings;
using Zaltelio.UI.Theming;
using Zaltelio.Data;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.Data.User {
    class NavSoftwareDataRow : TableDataRow {
        private NavSoftware iNavSoftware;
        private string iName;

        public NavSoftwareDataRow(NavSoftware aNavSoftware, string aName) {
            iNavSoftware = aNavSoftware;
            iName = aName;
        }

        public NavSoftware NavSoftware {
            get { return iNavSoftware; }
        }

        public override TableDataRowColumnCollection GetTableData() {

            TableDataRowColumnCollection data = new TableDataRowColumnCollection();
            // The name key is translated on every call, so the label follows the current locale.
            data.Add(new TableDataRowColumn(Locale.Current.Translations[iName], TableDataRowColumn.TableDataType.String));

            return data;
        }
    }
}
