/*
 * Rebuilds the table from the zones whose number, or upper-cased name, starts with the search
 * text, then sorts the matches by number or by name.
 */
using System;
using Zaltelio.Core.Text;
using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.Addresses
{
    public class ZoneLookupDataSource : TableDataSource
    {
        #region Methods
        public void Search(string aMatch)
        {
            Clear();

            // A leading digit selects number matching, where '12' matches 12, 120 and 1203 and the
            // results sort numerically. Otherwise names are matched after upper-casing both sides,
            // and empty text matches every zone, sorted by name.
            bool lSearchOnNumber = aMatch.Length > 0 && char.IsDigit(aMatch[0]);

            string lMatch = aMatch.ToUpper();

            Zones.ZoneDataSource lZones = TaxiDataSource.Current.ZoneInformation;

            for (int lZoneIndex = 0; lZoneIndex < lZones.Count; lZoneIndex++)
            {
                Zones.ZoneDataRow lZone = lZones[lZoneIndex];

                string lItem = lSearchOnNumber ? lZone.Number.ToString() : lZone.Name.ToUpper();

                if (lItem.StartsWith(lMatch))
                {
                    Add(new ZoneLookupDataRow(lZone.Number, lZone.Name));
                }
            }
            iData.Sort(lSearchOnNumber ? new Comparison<TableDataRow>(CompareNumbers) : new Comparison<TableDataRow>(CompareNames));
        }
        private int CompareNames(TableDataRow aX, TableDataRow aY)
        {
            return Utility.CompareAlphaNumeric(((ZoneLookupDataRow)aX).Name, ((ZoneLookupDataRow)aY).Name);
        }
        private int CompareNumbers(TableDataRow aX, TableDataRow aY)
        {
            return ((ZoneLookupDataRow)aX).Number.CompareTo(((ZoneLookupDataRow)aY).Number);
        }
        #endregion
    }
}
