/*
 * Holds the selectable communications modes and highlights the mode in the current configuration.
 * Load adds Dcp, Gprs and Raydio rows. RefreshSelection must run after Load, because it only
 * searches rows that have already been added.
 */
using Zaltelio.Parameters;
using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.User {
    public class CommsModeDataSource : TableDataSource {
        public void Load() {
            Add(new CommsModeDataRow(Globals.CommsMode.Dcp));
            Add(new CommsModeDataRow(Globals.CommsMode.Gprs));
            Add(new CommsModeDataRow(Globals.CommsMode.Raydio));
        }

        public void RefreshSelection() {
            Globals.CommsMode selectedMode = Configuration.Current.Comm.CommsMode;
            
            // A configured mode of None has no row of its own, so it is treated as Raydio and that
            // row is highlighted.
            if (selectedMode == Globals.CommsMode.None) {
                selectedMode = Globals.CommsMode.Raydio;
            }

            for (int i = 0; i < Count; i++) {
                CommsModeDataRow row = (CommsModeDataRow)GetAt(i);
                if (row.CommsMode == selectedMode) {
                    SetSelectedItemPos(i);
                    break;
                }
            }

        }
    }
}
