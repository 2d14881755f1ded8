/*
 * Selects a radio preset row by its 1-based preset number, so preset 1 selects row 0.
 */
using Zaltelio.Parameters;
using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.User {
    public class RadioTypeDataSource : TableDataSource {
        public void SelectPreset(byte aPreset) {
            SetSelectedItemPos(aPreset - 1);
        }
    }
}
