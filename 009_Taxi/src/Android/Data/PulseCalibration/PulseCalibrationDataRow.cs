/*
 * One pulse calibration row holds an identifier, a translation key used as its label and an
 * unsigned value. GetTableData turns it into two string columns, the translated label and the
 * value. For a distance units row the value is an index, shown as that unit's translated name.
 */
using System;

using Zaltelio.Locales;
using Zaltelio.Taxi.Data.DistanceUnits;

namespace Zaltelio.Taxi.Data.PulseCalibration
{
	public class PulseCalibrationDataRow : Zaltelio.Data.TableDataRow
	{
		private PulseCalibrationDataSource.PulseDataIdentifier iId;
		private string iName;
		private ulong iValue;

		public PulseCalibrationDataSource.PulseDataIdentifier Id
		{
			get
			{
				return this.iId;
			}
			set
			{
				this.iId = value;
			}
		}

		public string Name
		{
			get
			{
				return this.iName;
			}
			set
			{
				this.iName = value;
			}
		}

		public ulong Value
		{
			get
			{
				return this.iValue;
			}
			set
			{
				this.iValue = value;
			}
		}

		public PulseCalibrationDataRow()
		{
			// The default row is a pulse count with an empty label and value 0.
			this.iId = PulseCalibrationDataSource.PulseDataIdentifier.PulseCount;
			this.iName = "";
			this.iValue = 0;
		}

		public PulseCalibrationDataRow(PulseCalibrationDataSource.PulseDataIdentifier aId, string aName, ulong aValue)
		{
			this.iId = aId;
			this.iName = aName;
			this.iValue = aValue;
		}

		public override Zaltelio.Data.TableDataRowColumnCollection GetTableData()
		{
			Zaltelio.Data.TableDataRowColumnCollection resultList = new Zaltelio.Data.TableDataRowColumnCollection();

			string value = Locale.Current.Translations[iName];
			resultList.Add(new Zaltelio.Data.TableDataRowColumn(value, Zaltelio.Data.TableDataRowColumn.TableDataType.String));

			if (iId == PulseCalibrationDataSource.PulseDataIdentifier.DistanceUnits)
			{
				// The value is used as a list position, so it must be a valid index into
				// DistanceUnits.
				DistanceUnitsDataRow distanceUnits = TaxiDataSource.Current.DistanceUnits[(int)iValue];
				value = Locale.Current.Translations[distanceUnits.Name];
				resultList.Add(new Zaltelio.Data.TableDataRowColumn(value, Zaltelio.Data.TableDataRowColumn.TableDataType.String));
			}
			else
			{
				resultList.Add(new Zaltelio.Data.TableDataRowColumn(this.iValue.ToString(), Zaltelio.Data.TableDataRowColumn.TableDataType.String));
			}

			return resultList;
		}
	}
}
