/*
 * One entry in a list of map view choices, showing only its translated name.
 */
using Zaltelio.Data;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.Data.MapViews
{
    public class MapViewDataRow : TableDataRow
    {
        /// <summary>
        /// The first value, Unlocked, is also the default for a row built without arguments.
        /// </summary>
        public enum MapView
        {
            Unlocked
            , LockToVehicle
            , Pickup
            , Destination
            , Emergency
            , Passenger
        }

        private string iName;
        public string Name
        {
            get { return iName; }
            set { iName = value; }
        }

        private MapView iMapViewId;
        public MapView MapViewId
        {
            get { return iMapViewId; }
            set { iMapViewId = value; }
        }

        public MapViewDataRow()
        {
            iName = string.Empty;
            iMapViewId = MapView.Unlocked;
        }

        public MapViewDataRow(MapView aMapViewId, string aName)
        {
            iName = aName;
            iMapViewId = aMapViewId;
        }

        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection data = new TableDataRowColumnCollection();
            // The name is a translation key looked up at display time, and the row yields a single
            // text column.
            string text = Locale.Current.Translations[iName];

            data.Add(new TableDataRowColumn(text, TableDataRowColumn.TableDataType.Text));

            return data;
        }
    }
}
