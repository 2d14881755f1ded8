/*
 * Keeps a table of the zones that currently have jobs, kept in step with a ZoneDataSource.
 * UpdateBids adds a row for each zone whose job count rises above zero and removes the row once
 * the count drops to zero or below. It then sorts the rows by zone number and redraws. When the
 * configuration hides zone information while the terminal is busy, the table is emptied instead.
 */
using System;
using Zaltelio.Data;
using Zaltelio.Data.Web;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data.Zones;

namespace Zaltelio.Taxi.Data.Bids
{
	public class BidDataSource : TableDataSource
	{
		/// <summary>
		/// Linear scan by zone number that does not depend on the sort order; returns -1 when no
		/// row matches.
		/// </summary>
		public int GetBidsListPosition(short aZoneNumber)
		{
			for (int i = 0; i < Count; ++i)
			{
				BidDataRow row = this[i];
				if (row != null && row.ZoneNumber == aZoneNumber)
				{
					return i;
				}
			}

			return -1;
		}

		public void UpdateBids(ZoneDataSource aZones)
		{
			if (Configuration.Current.Misc.HideZoneInfoWhenBusy && MdtStatus.Instance.Busy)
			{
                Clear();
			}
			else
			{
				for (int i = 0; i < aZones.Count; ++i)
				{
					ZoneDataRow zone = aZones[i];
					int listPosition = GetBidsListPosition(zone.Number);

					if (listPosition >= 0)
					{
						if (zone.JobCount.Get((short)-1) <= 0)
						{
							// Removing shifts later rows down by one, but each lookup re-searches
							// by zone number, so stale indexes are never reused.
							RemoveAt(listPosition);
						}
					}
					else
					{
						if (zone.JobCount.Get((short)-1) > 0)
						{
							BidDataRow newRow = new BidDataRow(zone);
							Add(newRow);
						}
					}
				}

                // Add appends new rows at the end, so sorting restores ascending zone order, for
                // example zones 7, 2, 5 become 2, 5, 7.
                iData.Sort(CompareByZoneNumber);
			}

			CheckScrollOffsets();
			Update();
		}
		
		public new BidDataRow this[int pos]
		{
			get { return (BidDataRow)base[pos]; }
		}
		
		public new BidDataRow SelectedItem
		{
			get { return (BidDataRow)base.SelectedItem; }
		}
		
		public new BidDataRow MoveSelectedTop()
		{
			return (BidDataRow)base.MoveSelectedTop();
		}
		
		public new BidDataRow MoveSelectedUp()
		{
			return (BidDataRow)base.MoveSelectedUp();
		}
		
		public new BidDataRow MoveSelectedDown()
		{
			return (BidDataRow)base.MoveSelectedDown();
		}
		
		public new BidDataRow MoveSelectedBottom()
		{
			return (BidDataRow)base.MoveSelectedBottom();
		}
		
		private int CompareByZoneNumber(TableDataRow aRow1, TableDataRow aRow2)
		{
			BidDataRow row1 = (BidDataRow)aRow1;
			BidDataRow row2 = (BidDataRow)aRow2;
			
			return row1.ZoneNumber.CompareTo(row2.ZoneNumber);
		}
	}
}
