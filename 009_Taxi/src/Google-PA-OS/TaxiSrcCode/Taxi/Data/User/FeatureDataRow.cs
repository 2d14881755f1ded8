/*
 * A table row for one feature: a translation key shown as text and an icon key shown as an image,
 * with the Feature value kept for lookup.
 */
using System;
using Zaltelio.Parameters;
using Zaltelio.Data;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.Data.User {
    public class FeatureDataRow : TableDataRow {
        private Feature iFeature;
        private string iName;
        private string iIcon;

        public Feature Feature {
            get { return iFeature; }
        }

        public FeatureDataRow(Feature aFeature, string aName, string aIcon) {
            iFeature = aFeature;
            iName = aName;
            iIcon = aIcon;
        }

        public override TableDataRowColumnCollection GetTableData() {
            TableDataRowColumnCollection data = new TableDataRowColumnCollection();

            // The text column comes before the icon, the reverse of ThemesDataRow's order. The
            // name key is translated on every call.
            data.Add(new TableDataRowColumn(Locale.Current.Translations[iName], TableDataRowColumn.TableDataType.String));
            data.Add(new TableDataRowColumn(iIcon, TableDataRowColumn.TableDataType.Image));

            return data;
        }
    }
}
