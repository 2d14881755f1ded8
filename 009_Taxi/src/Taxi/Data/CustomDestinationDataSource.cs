/*
 * Keeps the driver's list of named custom destinations, each with a numeric id and a map location,
 * and serializes it to and from a binary stream. The data source finds rows by id with linear
 * scans, gives new rows the lowest unused positive id, and checks names for uniqueness while
 * ignoring the row being edited.
 */
using System;
using System.IO;
using Zaltelio.Core.Gps;
using Zaltelio.Data;
using Zaltelio.Storage;
using Zaltelio.UI.Controls;
using Zaltelio.Core;

namespace Zaltelio.Taxi.Data.CustomDestinations
{
    /// <summary>
    /// Shown in a table by name only; the id and location are not among the displayed columns.
    /// </summary>
    public class CustomDestinationDataRow : TableDataRow
    {
        private int iId;
        private string iName;
        private MapPoint iLocation;

        public int Id { get { return iId; } set { iId = value; } }
        public string Name { get { return iName; } set { iName = value; } }
        public MapPoint Location { get { return iLocation; } set { iLocation = value; } }

        /// <summary>
        /// A new row starts with id 0, which AddDestination treats as not yet stored and replaces
        /// with a free id.
        /// </summary>
        public CustomDestinationDataRow()
        {
            this.iId = 0;
            this.iName = string.Empty;
            this.iLocation = MapPoint.Invalid;
        }

        /// <summary>
        /// Reads the field order Write produces: Int32 id, string name, then latitude and longitude
        /// as Int32 milliarcseconds.
        /// </summary>
        public CustomDestinationDataRow(BinaryReader aReader)
        {
            this.iId = aReader.ReadInt32();
            this.iName = aReader.ReadString();
            int latMilli = aReader.ReadInt32();
            int lonMilli = aReader.ReadInt32();
            this.iLocation = new MapPoint(latMilli, lonMilli);
        }

        public void Write(BinaryWriter aWriter)
        {
            aWriter.Write(iId);
            aWriter.Write(iName);
            aWriter.Write(iLocation.LatitudeMilliArcSeconds);
            aWriter.Write(iLocation.LongitudeMilliArcSeconds);
        }

        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection columns = new TableDataRowColumnCollection();
            columns.Add(new TableDataRowColumn(iName, TableDataRowColumn.TableDataType.String));
            return columns;
        }
    }


    public class CustomDestinationDataSource : TableDataSource
    {
        public const int MaxNameLength = 30;

        public CustomDestinationDataSource()
        {
        }

        public new CustomDestinationDataRow this[int pos]
        {
            get
            {
                return (CustomDestinationDataRow)base[pos];
            }
        }

        public new CustomDestinationDataRow SelectedItem
        {
            get
            {
                return (CustomDestinationDataRow)base.SelectedItem;
            }
        }

        public new CustomDestinationDataRow MoveSelectedTop()
        {
            return (CustomDestinationDataRow)base.MoveSelectedTop();
        }

        public new CustomDestinationDataRow MoveSelectedUp()
        {
            return (CustomDestinationDataRow)base.MoveSelectedUp();
        }

        public new CustomDestinationDataRow MoveSelectedDown()
        {
            return (CustomDestinationDataRow)base.MoveSelectedDown();
        }

        public new CustomDestinationDataRow MoveSelectedBottom()
        {
            return (CustomDestinationDataRow)base.MoveSelectedBottom();
        }

        /// <summary>
        /// Returns MapPoint.Invalid when no row has the id, the same value a new row starts with.
        /// </summary>
        public MapPoint GetLocation(int aId)
        {
            CustomDestinationDataRow destination = GetDestination(aId);
            if (destination != null)
            {
                return destination.Location;
            }
            return MapPoint.Invalid;
        }

        /// <summary>
        /// Removes only the first row with the id and does nothing if none matches.
        /// </summary>
        public void RemoveDestination(int aId)
        {
            for (int i = 0; i < Count; i++)
            {
                CustomDestinationDataRow dest = this[i];
                if (dest != null && dest.Id == aId)
                {
                    RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// A name passes when it is non-empty and no other row uses it; passing the row's own id
        /// lets an edit keep its current name. The comparison is case sensitive.
        /// </summary>
        public bool ValidateName(int aId, string aName)
        {
            if (aName.Length > 0 && !CheckNameExists(aId, aName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A positive id updates the stored row in place and returns that row, or returns null when
        /// no row has the id. An id of zero or below gets the next free id, and the passed row
        /// itself is added and returned.
        /// </summary>
        public CustomDestinationDataRow AddDestination(CustomDestinationDataRow aDestination)
        {
            if (aDestination.Id > 0)
            {
                CustomDestinationDataRow destination = GetDestination(aDestination.Id);
                if (destination != null)
                {
                    destination.Name = aDestination.Name;
                    destination.Location = aDestination.Location;
                    return destination;
                }
            }
            else
            {
                aDestination.Id = GetNextAvailableId();
                Add(aDestination);
                return aDestination;
            }
            return null;
        }

        /// <summary>
        /// Rows are appended to those already present; the list is not cleared first.
        /// </summary>
        public void Read(BinaryReader aReader)
        {
            Int16 records = aReader.ReadInt16();
            for (Int16 i = 0; i < records; i++)
            {
                Add(new CustomDestinationDataRow(aReader));
            }
        }

        public void Write(BinaryWriter aWriter)
        {
            aWriter.Write((Int16)Count);
            for (Int16 i = 0; i < Count; i++)
            {
                this[i].Write(aWriter);
            }
        }

        private CustomDestinationDataRow GetDestination(int aId)
        {
            for (int i = 0; i < Count; i++)
            {
                CustomDestinationDataRow dest = this[i];
                if ((dest != null) && (dest.Id == aId))
                {
                    return dest;
                }
            }
            return null;
        }

        private bool CheckNameExists(int aExcludeId, string aName)
        {
            for (int i = 0; i < Count; i++)
            {
                CustomDestinationDataRow dest = this[i];
                if ((dest != null) && (dest.Id != aExcludeId) && (dest.Name == aName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scans upward from 1, calling GetDestination for each candidate. Example: with stored ids
        /// 1, 2 and 4, the result is 3.
        /// </summary>
        private int GetNextAvailableId()
        {
            int id = 1;
            while (GetDestination(id) != null)
            {
                id++;
            }
            return id;
        }
    }
}
