/*
 * Keeps the user's map display options as checkable rows and persists them. Each row has a
 * committed IsSet value and a Checked value edited in the UI. Save copies Checked into IsSet and
 * raises MapConfigChanged, while Restore discards edits by copying IsSet back. Write stores the
 * committed values in a small binary block, except that the shortest-route choice goes into the
 * device parameters instead. Read applies such a block to the rows the constructor already built,
 * and the boolean properties return a row's committed value, or false when the row is absent.
 */
using System.IO;

using Zaltelio.Data;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.MapConfig
{
    public class MapConfigDataSource : TableDataSource
    {
        public delegate void MapConfigChangedDelegate();
        public event MapConfigChangedDelegate MapConfigChanged = null;

        /// <summary>
        /// A plain flag, not a row, so it is neither listed nor written by Write.
        /// </summary>
        private bool iLockToVehicle = true;
        public bool LockToVehicle
        {
            get { return this.iLockToVehicle; }
            set { this.iLockToVehicle = value; }
        }
        
        public bool OrientNorth
        {
            get
            {
                MapConfigDataRow row = FindById(MapConfigDataRow.MapConfig.OrientNorth);
                return (row != null) ? row.IsSet : false;
            }
        }

        public bool View3d
        {
            get
            {
                MapConfigDataRow row = FindById(MapConfigDataRow.MapConfig.View3D);
                return (row != null) ? row.IsSet : false;
            }
        }

        public bool ShowEta
        {
            get
            {
                MapConfigDataRow row = FindById(MapConfigDataRow.MapConfig.ShowEta);
                return (row != null) ? row.IsSet : false;
            }
        }

        public bool ShowNextTurn
        {
            get
            {
                MapConfigDataRow row = FindById(MapConfigDataRow.MapConfig.ShowNextTurn);
                return (row != null) ? row.IsSet : false;
            }
        }

        /// <summary>
        /// Returns false when there is no Demo row, and CreateMapConfig does not create one.
        /// </summary>
        public bool DemoSelected
        {
            get
            {
                MapConfigDataRow row = FindById(MapConfigDataRow.MapConfig.Demo);
                return (row != null) ? row.IsSet : false;
            }
        }

        public MapConfigDataSource()
        {
            CreateMapConfig();
        }

        /// <summary>
        /// Rebuilding drops any stored or edited values and returns every row to its default. It
        /// also checks again whether the objective row should appear.
        /// </summary>
        public void UpdateMapConfig()
        {
            Clear();
            CreateMapConfig();
        }

        private void CreateMapConfig()
        {
            this.Add(new MapConfigDataRow(MapConfigDataRow.MapConfig.OrientNorth, "ConfigMapScreen.OrientNorth", false));
            this.Add(new MapConfigDataRow(MapConfigDataRow.MapConfig.View3D, "ConfigMapScreen.View3D", true));
            this.Add(new MapConfigDataRow(MapConfigDataRow.MapConfig.ShowEta, "ConfigMapScreen.ShowEta", true));
            this.Add(new MapConfigDataRow(MapConfigDataRow.MapConfig.ShowNextTurn, "ConfigMapScreen.ShowNextTurn", true));

            // The route objective row is offered only when the parameters leave the choice to the
            // driver. Its default mirrors whether the current objective is Shortest.
            if (!this.ObjectiveFixedInMdtParameters())
            {
                bool objectiveShortest = Configuration.Current.Map.NavigationObjective == MapParameters.NavObjective.Shortest;
                this.Add(new MapConfigDataRow(MapConfigDataRow.MapConfig.ObjectiveShortest,  "ConfigMapScreen.ObjectiveShortest", objectiveShortest));
            }
        }

        private bool ObjectiveFixedInMdtParameters()
        {
            return (Configuration.Current.Map.NavigationObjective == MapParameters.NavObjective.FastestFixed ||
                    Configuration.Current.Map.NavigationObjective == MapParameters.NavObjective.ShortestWhenNotBusy);
        }

        public new MapConfigDataRow this[int pos]
        {
            get { return (MapConfigDataRow)base[pos]; }
        }

        public new MapConfigDataRow SelectedItem
        {
            get { return (MapConfigDataRow)base.SelectedItem; }
        }

        public new MapConfigDataRow MoveSelectedTop()
        {
            return (MapConfigDataRow)base.MoveSelectedTop();
        }

        public new MapConfigDataRow MoveSelectedUp()
        {
            return (MapConfigDataRow)base.MoveSelectedUp();
        }

        public new MapConfigDataRow MoveSelectedDown()
        {
            return (MapConfigDataRow)base.MoveSelectedDown();
        }

        public new MapConfigDataRow MoveSelectedBottom()
        {
            return (MapConfigDataRow)base.MoveSelectedBottom();
        }

        public void Save()
        {
            for (int i = 0; i < Count; ++i)
            {
                MapConfigDataRow mapConfig = this[i];
                // Commits the UI state of every row before listeners are told of the change.
                mapConfig.IsSet = mapConfig.Checked;
            }

            if (this.MapConfigChanged != null)
            {
                this.MapConfigChanged();
            }
        }

        public void Restore()
        {
            for (int i = 0; i < this.Count; ++i)
            {
                MapConfigDataRow mapConfig = this[i];
                mapConfig.Checked = mapConfig.IsSet;
            }
        }

        public void Read(BinaryReader aReader)
        {
            // The first byte must be 1; any other value leaves every row unchanged.
            byte nrRows = aReader.ReadByte();
            if (nrRows == 1)
            {
                // Reads pairs of an id byte and a flag byte until the end of the underlying
                // stream, so this block must be last in the stream. Ids with no matching row are
                // skipped, and a truncated pair makes ReadBoolean throw EndOfStreamException.
                while (aReader.BaseStream.Position < aReader.BaseStream.Length)
                {
                    MapConfigDataRow.MapConfig id = (MapConfigDataRow.MapConfig)aReader.ReadByte();
                    bool set = aReader.ReadBoolean();

                    MapConfigDataRow row = FindById(id);
                    if (row != null)
                    {
                        row.IsSet = set;
                    }
                }
            }
        }

        public void Write(BinaryWriter aWriter)
        {
            // With the default rows the block is 1, then 2,1 and 3,1 and 4,1: seven bytes covering
            // View3D, ShowEta and ShowNextTurn.
            aWriter.Write((byte)1);

            for (int i = 0; i < Count; ++i)
            {
                MapConfigDataRow row = this[i];

                switch (row.MapConfigId)
                {
                    case MapConfigDataRow.MapConfig.LockToVehicle:
                    case MapConfigDataRow.MapConfig.OrientNorth:
                    case MapConfigDataRow.MapConfig.Demo:
                        {
                            break;
                        }

                    case MapConfigDataRow.MapConfig.ObjectiveShortest:
                        {
                            MapParameters.NavObjective oldObjective = Configuration.Current.Map.NavigationObjective;
                            // The device parameters are rewritten at once, and only when the
                            // objective differs. With Shortest configured and this row unset, the
                            // objective becomes Fastest and the parameters are saved.
                            MapParameters.NavObjective newObjective = row.IsSet ? MapParameters.NavObjective.Shortest : MapParameters.NavObjective.Fastest;
                            if (oldObjective != newObjective)
                            {
                                Configuration.Current.Map.NavigationObjective = newObjective;
                                TaxiDataSource.Current.SaveParameters(Configuration.Current);
                            }
                            break;
                        }

                    default:
                        {
                            aWriter.Write((byte)row.MapConfigId);
                            aWriter.Write(row.IsSet);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// A linear search that returns the first row with the id, or null.
        /// </summary>
        private MapConfigDataRow FindById(MapConfigDataRow.MapConfig aId)
        {
            for (int i = 0; i < this.Count; ++i)
            {
                MapConfigDataRow row = this[i];
                if (row.MapConfigId == aId)
                {
                    return row;
                }
            }

            return null;
        }

        /// <summary>
        /// The same search, matched on the translation key.
        /// </summary>
        private MapConfigDataRow FindByName(string aName)
        {
            for (int i = 0; i < this.Count; ++i)
            {
                MapConfigDataRow row = this[i];
                if (row.Name == aName)
                {
                    return row;
                }
            }

            return null;
        }
    }
}
