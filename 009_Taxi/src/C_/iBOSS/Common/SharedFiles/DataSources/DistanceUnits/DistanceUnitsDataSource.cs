/*
 * Builds a fixed list of four distance units in the order metres, kilometres, yards, miles. It
 * re-exposes the base list's indexer, selection and move methods, cast to the distance row type.
 */
using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.DistanceUnits
{
	/// <summary>
	/// Keep track of an ordered list of distance units.
	/// Data is locally fixed
	/// </summary>
	public class DistanceUnitsDataSource : TableDataSource
	{
		public new DistanceUnitsDataRow this[int pos]
		{
			get { return (DistanceUnitsDataRow)base[pos]; }
		}

		public new DistanceUnitsDataRow SelectedItem
		{
			get { return (DistanceUnitsDataRow)base.SelectedItem; }
		}

		public new DistanceUnitsDataRow MoveSelectedTop()
		{
			return (DistanceUnitsDataRow)base.MoveSelectedTop();
		}

		public new DistanceUnitsDataRow MoveSelectedUp()
		{
			return (DistanceUnitsDataRow)base.MoveSelectedUp();
		}

		public new DistanceUnitsDataRow MoveSelectedDown()
		{
			return (DistanceUnitsDataRow)base.MoveSelectedDown();
		}

		public new DistanceUnitsDataRow MoveSelectedBottom()
		{
			return (DistanceUnitsDataRow)base.MoveSelectedBottom();
		}

		#region Construction

		public DistanceUnitsDataSource()
		{
			Create();
		}

		#endregion

		#region Public access

		public int GetDefaultIndex()
		{
			// Index 3 is the fourth row, miles, while the constructor marks metres at index 0 as
			// selected.
			return 3;
		}
		#endregion

		#region Internal methods

		private void Create()
		{
			// Each multiplier is metres per unit, for example 2 miles times 1609.344 gives
			// 3218.688 metres.
			Add(new DistanceUnitsDataRow("DistanceUnit.Metres", 1, true));
			Add(new DistanceUnitsDataRow("DistanceUnit.Kilometres", 1000, false));
			Add(new DistanceUnitsDataRow("DistanceUnit.Yards", 0.9144, false));
			Add(new DistanceUnitsDataRow("DistanceUnit.Miles", 1609.344, false));
		}
		#endregion
	}
}
