/*
 * Table of three calibration rows, created as pulse count 0, distance 1 and the default distance
 * units index; each setter changes a row and refreshes through Update. In viewing mode the pulse
 * count is not typed in but derived from pulses per metre, distance and the unit's metre
 * multiplier. It is recalculated whenever one of those changes.
 */
using Zaltelio.Locales;
using Zaltelio.Taxi.Data.DistanceUnits;

namespace Zaltelio.Taxi.Data.PulseCalibration
{
	public class PulseCalibrationDataSource : Zaltelio.Data.TableDataSource
	{
		public enum PulseDataIdentifier
		{
			PulseCount = 0,
			Distance,
			DistanceUnits
		};

		private bool iViewingMode = false;
		/// <summary>
		/// Stays negative until a value is set, which keeps the derived pulse count at 0.
		/// </summary>
		private double iViewPulsesPerMetre = -1.0;


		public PulseCalibrationDataSource()
		{
			this.Create();
		}

		public bool ViewingMode
		{
			get
			{
				return this.iViewingMode;
			}
			set
			{
				this.iViewingMode = value;
			}
		}

		public double ViewPulsesPerMetre
		{
			set
			{
				this.iViewPulsesPerMetre = value;
				this.CalculatePulses();
			}
		}

		/// <summary>
		/// Text that is not a valid unsigned number, including negative or oversized values, is
		/// ignored and leaves the row unchanged.
		/// </summary>
		public void  SetPulseCount(string aPulseCount)
		{
			try
			{
				ulong pulseCount = ulong.Parse(aPulseCount);
				this.SetPulseCount(pulseCount);
			}
			catch
			{
			}
		}

		public void  SetPulseCount(ulong aPulseCount)
		{
			PulseCalibrationDataRow dataRow = this.GetData(PulseCalibrationDataSource.PulseDataIdentifier.PulseCount);
			if (dataRow != null)
			{
				dataRow.Value = aPulseCount;
				this.Update();
			}
		}

		public void  SetDistance(string aDistance)
		{
			try
			{
				ulong distance = ulong.Parse(aDistance);
				this.SetDistance(distance);
			}
			catch
			{
			}
		}

		/// <summary>
		/// In viewing mode the pulse count is recalculated before the refresh, so both new values
		/// show.
		/// </summary>
		public void  SetDistance(ulong aDistance)
		{
			PulseCalibrationDataRow dataRow = this.GetData(PulseCalibrationDataSource.PulseDataIdentifier.Distance);
			if (dataRow != null)
			{
				dataRow.Value = aDistance;
				this.CalculatePulses();
				this.Update();
			}
		}

		public void  SetDistanceUnits(int aDistanceUnitsListPos)
		{
			PulseCalibrationDataRow dataRow = this.GetData(PulseCalibrationDataSource.PulseDataIdentifier.DistanceUnits);
			if (dataRow != null)
			{
				// Stores the list position, not the unit itself.
				dataRow.Value = (ulong)aDistanceUnitsListPos;
				this.CalculatePulses();
				this.Update();
			}
		}

		public ulong GetPulseCount()
		{
			PulseCalibrationDataRow dataRow = this.GetData(PulseCalibrationDataSource.PulseDataIdentifier.PulseCount);
			if (dataRow != null)
			{
				return dataRow.Value;
			}
			else
			{
				return 0;
			}
		}

		public ulong GetDistance()
		{
			PulseCalibrationDataRow dataRow = this.GetData(PulseCalibrationDataSource.PulseDataIdentifier.Distance);
			if (dataRow != null)
			{
				return dataRow.Value;
			}
			else
			{
				return 0;
			}
		}

		public Zaltelio.Taxi.Data.DistanceUnits.DistanceUnitsDataRow GetDistanceUnits()
		{
			PulseCalibrationDataRow dataRow = this.GetData(PulseCalibrationDataSource.PulseDataIdentifier.DistanceUnits);
			if (dataRow != null)
			{
				return TaxiDataSource.Current.DistanceUnits[(int)dataRow.Value];
			}
			else
			{
				return null;
			}
		}

		private void  Create()
		{
			ulong defaultDistanceUnitsIndex = (ulong)TaxiDataSource.Current.DistanceUnits.GetDefaultIndex();

			this.Add(new PulseCalibrationDataRow(PulseCalibrationDataSource.PulseDataIdentifier.PulseCount, "PulseCalibration.Pulses", 0));
			this.Add(new PulseCalibrationDataRow(PulseCalibrationDataSource.PulseDataIdentifier.Distance, "PulseCalibration.Distance", 1));
			this.Add(new PulseCalibrationDataRow(PulseCalibrationDataSource.PulseDataIdentifier.DistanceUnits, "PulseCalibration.DistanceUnits", defaultDistanceUnitsIndex));
		}

		/// <summary>
		/// Linear search by identifier; null when absent, which the getters turn into 0 or null.
		/// </summary>
		private PulseCalibrationDataRow GetData(PulseCalibrationDataSource.PulseDataIdentifier aId)
		{
			for (int i = 0; i < Count; i++)
			{
				PulseCalibrationDataRow old = (PulseCalibrationDataRow)this[i];
				if (old.Id == aId)
				{
					return old;
				}
			}

			return null;
		}

		/// <summary>
		/// Example: 1.5 pulses per metre, distance 100 and a multiplier of 1000 give 150000 after
		/// truncation. A non-positive rate, a zero distance or a missing unit gives 0, and outside
		/// viewing mode nothing changes.
		/// </summary>
		private void CalculatePulses()
		{
			if (this.iViewingMode)
			{
				ulong pulseCount = 0;

				double distance = this.GetDistance();
				Zaltelio.Taxi.Data.DistanceUnits.DistanceUnitsDataRow distanceUnit = this.GetDistanceUnits();

				if ((this.iViewPulsesPerMetre > 0.0) && (distance > 0.0) && (distanceUnit != null))
				{
					pulseCount = (ulong)(this.iViewPulsesPerMetre * distance * distanceUnit.ConvertToMetresMultiplier);
				}

				this.SetPulseCount(pulseCount);
			}
		}

		/// <summary>
		/// Hides the base members so callers get typed rows; the casts depend on every row being a
		/// PulseCalibrationDataRow.
		/// </summary>
		public new PulseCalibrationDataRow this[int pos]
		{
			get
			{
				return (PulseCalibrationDataRow)base[pos];
			}
		}

		public new PulseCalibrationDataRow SelectedItem
		{
			get
			{
				return (PulseCalibrationDataRow)base.SelectedItem;
			}
		}

		public new PulseCalibrationDataRow MoveSelectedTop()
		{
			return (PulseCalibrationDataRow)base.MoveSelectedTop();
		}

		public new PulseCalibrationDataRow MoveSelectedUp()
		{
			return (PulseCalibrationDataRow)base.MoveSelectedUp();
		}

		public new PulseCalibrationDataRow MoveSelectedDown()
		{
			return (PulseCalibrationDataRow)base.MoveSelectedDown();
		}

		public new PulseCalibrationDataRow MoveSelectedBottom()
		{
			return (PulseCalibrationDataRow)base.MoveSelectedBottom();
		}
	}
}
