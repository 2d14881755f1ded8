/*
 * A selectable distance unit row holding a translation key and the factor that turns one of its
 * units into metres. Its single table column is the translated name.
 */
using System;

using Zaltelio.Data;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.Data.DistanceUnits
{
	public class DistanceUnitsDataRow : TableDataRow
	{
		private string iName;
		private double iConvertToMetresMultiplier;

		public string Name
		{
			get { return iName; }
			set { iName = value; }
		}

		public double ConvertToMetresMultiplier
		{
			get { return iConvertToMetresMultiplier; }
			set { iConvertToMetresMultiplier = value; }
		}

		public DistanceUnitsDataRow()
		{
			iName = String.Empty;
			// A multiplier of 1.0 makes an unnamed row convert as metres.
			iConvertToMetresMultiplier = 1.0;
		}

		/// <summary>
		/// Construct from raw variables
		/// </summary>
		/// <param name="aName">The string name</param>
		/// <param name="aConvertToMetresMultiplier">How to convert to metres</param>
		/// <param name="aSelected">Selected</param>
		public	DistanceUnitsDataRow(string aName, double aConvertToMetresMultiplier, bool aSelected)
		{
			iName = aName;
			iConvertToMetresMultiplier = aConvertToMetresMultiplier;
			// The selection flag is kept by the base row, not in a field of this class.
			base.Selected = aSelected;
		}

		public override TableDataRowColumnCollection GetTableData()
		{
			var columns = new TableDataRowColumnCollection();
			// Only the name is shown, and the multiplier never appears in the table.
			string name = Locale.Current.Translations[iName];

			columns.Add(new TableDataRowColumn(name, TableDataRowColumn.TableDataType.String));
			
			return columns;
		}
	}
}
