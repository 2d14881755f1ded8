/*
 * A table row for one communications mode; its single column is a translated label chosen by the
 * mode.
 */
using System;
using Zaltelio.Parameters;
using Zaltelio.Locales;
using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.User {
    class CommsModeDataRow : TableDataRow {
        private Globals.CommsMode iCommsMode;
        public CommsModeDataRow(Globals.CommsMode aCommsMode) {
            iCommsMode = aCommsMode;
        }

        public Globals.CommsMode CommsMode {
            get { return iCommsMode; }
        }

        public override TableDataRowColumnCollection GetTableData() {
            TableDataRowColumnCollection data = new TableDataRowColumnCollection();

            // Starts empty, so the None mode, and any mode without a case, produce a blank column
            // rather than a translation.
            String name = String.Empty;
            switch (iCommsMode) {
                case Globals.CommsMode.Gprs:
                    name = Locale.Current.Translations["CommsModeScreen.Row.Gprs"];
                    break;
                case Globals.CommsMode.Dcp:
                    name = Locale.Current.Translations["CommsModeScreen.Row.Radio"];
                    break;
                // Raydio is shown under the "CommsModeScreen.Row.RadioGprs" key, not under a key
                // named after the enum value.
                case Globals.CommsMode.Raydio:
                    name = Locale.Current.Translations["CommsModeScreen.Row.RadioGprs"];
                    break;
                case Globals.CommsMode.None:
                    break;
            }

            data.Add(new TableDataRowColumn(name, TableDataRowColumn.TableDataType.String));

            return data;
        }
    }
}
