/*
 * Fetches a flight list through a queued web request and rebuilds this table from the binary
 * reply. RequestFlightsInfo empties the table and enqueues an AirportRequest whose callback is
 * AirportBrowserHttpResponseDelegate. That callback parses the stream, refreshes scrolling and
 * display, then raises FlightsUpdated.
 */
using System.IO;
using Zaltelio.Data;
using Zaltelio.Data.Web;

namespace Zaltelio.Taxi.Data.AirportInformation
{
	public class FlightDataSource : TableDataSource
	{
        public delegate void FlightsUpdatedDelegate();
		public event FlightsUpdatedDelegate FlightsUpdated;

		public void RequestFlightsInfo(string aWebRequestPage)
		{
			Clear();

            ZaltelioWebRequestProcessor.Instance.EnqueueRequest(
				new AirportRequest(
					aWebRequestPage,
					AirportBrowserHttpResponseDelegate));
		}

		private void CreateData(BinaryReader aReader)
		{
 			// The stream holds an Int32 row count, then that many serialized FlightDataRow
 			// records.
 			Clear();
	
			try
			{
				int count = aReader.ReadInt32();
				for (int i = 0; i < count; ++i)
				{
					Add(new FlightDataRow(aReader));
				}
			}
			catch
			{
				// Any read failure throws away the rows already added, so a truncated reply gives
				// an empty list rather than a partial one.
				Clear();
			}
		}
		
		public new FlightDataRow this[int pos]
		{
			get { return (FlightDataRow)base[pos]; }
		}
		
		public new FlightDataRow SelectedItem
		{
			get { return (FlightDataRow)base.SelectedItem; }
		}
		
		public new FlightDataRow MoveSelectedTop()
		{
			return (FlightDataRow)base.MoveSelectedTop();
		}
		
		public new FlightDataRow MoveSelectedUp()
		{
			return (FlightDataRow)base.MoveSelectedUp();
		}
		
		public new FlightDataRow MoveSelectedDown()
		{
			return (FlightDataRow)base.MoveSelectedDown();
		}
		
		public new FlightDataRow MoveSelectedBottom()
		{
			return (FlightDataRow)base.MoveSelectedBottom();
		}

		private void AirportBrowserHttpResponseDelegate(ZaltelioWebResponse aResponse)
		{
			if (aResponse.Stream != null)
			{
				using (BinaryReader reader = new BinaryReader(aResponse.Stream))
				{
					CreateData(reader);
				}
			}
			
			// This runs even when the response has no stream, so listeners are notified with the
			// table left empty.
			CheckScrollOffsets();
			Update();
		
			if (FlightsUpdated!=null)
			{
				FlightsUpdated();
			}
		}
	}
}
