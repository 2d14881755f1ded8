/*
 * A fixed list of four feature rows: Diagnostics, Shortcuts, Airports and Flights. Each row pairs
 * a Feature value with a title translation key and an icon key, and rows are added in this order.
 */
using Zaltelio.Parameters;
using Zaltelio.UI;
using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.User {
    public class FeatureDataSource : TableDataSource {
        public FeatureDataSource() {
            Add(new FeatureDataRow(Feature.Diagnostics, "WindowHierarchy.Diagnostics", "ScreensTreeView.Icon.Diagnostics"));
            Add(new FeatureDataRow(Feature.Shortcuts, "ConfigShortcutsScreen.Title", "ScreensTreeView.Icon.Shortcuts"));
            Add(new FeatureDataRow(Feature.Airports, "WindowHierarchy.AirportSelection", "ScreensTreeView.Icon.Airports"));
            Add(new FeatureDataRow(Feature.Flights, "WindowHierarchy.Flights", "ScreensTreeView.Icon.Flights"));
        }
    }
}
