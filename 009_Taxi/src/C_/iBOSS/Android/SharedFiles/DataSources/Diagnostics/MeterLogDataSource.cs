using Zaltelio.Data;
using Zaltelio.Metrology;

namespace Zaltelio.Taxi.Data.Diagnostics
{
	/// <summary>
	/// Take meter log entries and display in a list
	/// </summary>
	class MeterLogDataSource : TableDataSource
	{
		/// <summary>
		/// Populate from downloaded log data
		/// </summary>
		public	void	Populate()
		{
			// Appends one row per entry in the order the library returns them. Rows already in the
			// list are not cleared.
			foreach (var entry in MetrologyLib.GetLogEntries())
			{
				Add(new MeterLogDataRow(entry));
			}
		}
	}
}
