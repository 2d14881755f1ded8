/*
 * One switchable map option shown in the map settings list, holding its id, its translation key
 * and its stored on/off value.
 */
using Zaltelio.Data;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.Data.MapConfig
{
    public class MapConfigDataRow : TableDataRow
    {
        /// <summary>
        /// MapConfigDataSource writes and reads these values as single bytes, so their order is the
        /// stored id: LockToVehicle is 0 and Demo is 6. Inserting or reordering members changes the
        /// meaning of stored settings.
        /// </summary>
        public enum MapConfig
        {
            LockToVehicle
            , OrientNorth
            , View3D
            , ShowEta
            , ShowNextTurn
            , ObjectiveShortest
            , Demo
        }

        private string iName;
        public string Name
        {
            get { return iName; }
            set { iName = value; }
        }

        private MapConfig iMapConfigId;
        public MapConfig MapConfigId
        {
            get { return iMapConfigId; }
            set { iMapConfigId = value; }
        }

        /// <summary>
        /// The committed value. The checkbox state lives in Checked and is copied here only by
        /// MapConfigDataSource.Save.
        /// </summary>
        private bool iSet;
        public bool IsSet
        {
            get { return iSet; }
            set { iSet = value; }
        }

        public MapConfigDataRow()
        {
            iName = string.Empty;
            iMapConfigId = MapConfig.LockToVehicle;
        }

        public MapConfigDataRow(MapConfig aMapConfigId, string aName, bool aDefaultSetting)
        {
            iName = aName;
            iMapConfigId = aMapConfigId;
            iSet = aDefaultSetting;
        }

        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection data = new TableDataRowColumnCollection();
            string text = Locale.Current.Translations[iName];

            // The name doubles as the icon key with .Icon appended, for example
            // ConfigMapScreen.View3D.Icon.
            string imageName = string.Format("{0}.Icon", iName);

            data.Add(new TableDataRowColumn(text, TableDataRowColumn.TableDataType.Text));
            data.Add(new TableDataRowColumn(imageName, TableDataRowColumn.TableDataType.Image));

            return data;
        }
    }
}
