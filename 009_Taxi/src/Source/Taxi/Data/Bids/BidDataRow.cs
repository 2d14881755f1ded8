/*
 * Shows one zone in the bids table, reading its number, name and job count from the wrapped
 * ZoneDataRow each time the row is drawn.
 */
using Zaltelio.Data;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data.Zones;

namespace Zaltelio.Taxi.Data.Bids
{
	public class BidDataRow : TableDataRow
	{
		private ZoneDataRow iZone;

		public short ZoneNumber
		{
			get { return iZone.Number; }
		}

		public BidDataRow(ZoneDataRow aZone)
		{
			iZone = aZone;
		}

		public override TableDataRowColumnCollection GetTableData()
		{
			TableDataRowColumnCollection data = new TableDataRowColumnCollection();

			// The page is read when the row is drawn, so the job count column follows the
			// currently selected jobs page.
			int page = TaxiDataSource.Current.ZoneInformation.CurrentJobsPage;

			data.Add(new TableDataRowColumn(
				iZone.Number.ToString(),
				TableDataRowColumn.TableDataType.Text));

			data.Add(new TableDataRowColumn(
				iZone.Name,
				TableDataRowColumn.TableDataType.Text));

			data.Add(new TableDataRowColumn(
				iZone.JobCount.Format(page, false),
				TableDataRowColumn.TableDataType.Text));

			return data;
		}
	}
}
