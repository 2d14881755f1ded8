/*
 * Wraps GPS tuning values (dilution limit, minimum speed, persist time, wait before GSM power-on,
 * location mode) and three switches for appending a GPS position to outgoing commands, plots and
 * fares. Each is a typed parameter with a default, added to the base row's Parameters list; the
 * properties read the stored values each time, with no caching. LocationMode is the only value the
 * system settings can replace.
 */
using System;

using Zaltelio.Data;
using Zaltelio.Core.Gps;



namespace Zaltelio.Parameters
{
	public class GpsParameters : ParameterTypesDataRow
	{
		private UInt16Parameter iMaximumDop;
		private UInt16Parameter iMinimum2DSpeed;
		private UInt16Parameter iGpsPersistTime;
		private ByteParameter iAppendGpsToCommand;
		private ByteParameter iAppendGpsToPlot;
		private ByteParameter iAppendGpsToFare;
		private UInt16Parameter iWaitFixBeforeGsmPowerOn;
		private ByteParameter iLocationMode;

		#region Properties

		public ushort MaximumDop
		{
			get { return iMaximumDop.Value; }
		}

		public ushort Minimum2DSpeed
		{
			get { return iMinimum2DSpeed.Value; }
		}

		public ushort GpsPersistTime
		{
			get { return iGpsPersistTime.Value; }
		}

		public bool AppendGpsToCommand
		{
			// The three append switches treat any nonzero byte as on; all default to 1, so GPS is
			// appended unless turned off.
			get { return (iAppendGpsToCommand.Value != 0); }
		}

		public bool AppendGpsToPlot
		{
			get { return (iAppendGpsToPlot.Value != 0); }
		}

		public bool AppendGpsToFare
		{
			get { return (iAppendGpsToFare.Value != 0); }
		}

		public UInt16 WaitFixBeforeGsmPowerOn
		{
			get { return (iWaitFixBeforeGsmPowerOn.Value); }
		}

		public LocationMode LocationMode
		{
			get 
			{
				// This override needs Version above 5, a higher bar than the emergency and job
				// overrides, so settings at Version 3 to 5 still take the mode from the parameter.
				if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters && DeviceSecurity.Current.SystemSettings.Version > 5)
					return DeviceSecurity.Current.SystemSettings.LocationMode;
				else
					return (LocationMode)iLocationMode.Value; 
			}
		}

		#endregion

		public GpsParameters()
			: base(ParametersType.Gps)
		{
			iMaximumDop = new UInt16Parameter(ParameterIds.Gps_MaximumDop, "Parameter.Gps.MaximumDop", 999);
			iMinimum2DSpeed = new UInt16Parameter(ParameterIds.Gps_Minimum2DSpeed, "Parameter.Gps.Minimum2DSpeed", 200);
			iGpsPersistTime = new UInt16Parameter(ParameterIds.Gps_PersistTime, "Parameter.Gps.PersistTime", 60);
			iAppendGpsToCommand = new ByteParameter(ParameterIds.Gps_AppendGpsCommand, "Parameter.Gps.AppendGpsCommand", 1);
			iAppendGpsToPlot = new ByteParameter(ParameterIds.Gps_AppendGpsPlot, "Parameter.Gps.AppendGpsPlot", 1);
			iAppendGpsToFare = new ByteParameter(ParameterIds.Gps_AppendGpsFare, "Parameter.Gps.AppendGpsFare", 1);
			iWaitFixBeforeGsmPowerOn = new UInt16Parameter(ParameterIds.Gps_WaitFixBeforeGsmPowerOn, "Parameter.Gps.WaitFixBeforeGsmPowerOn", 0);
			iLocationMode = new ByteParameter(ParameterIds.Gps_LocationMode, "Parameter.Gps.LocationMode", 0);

			Parameters.Add(iMaximumDop);
			Parameters.Add(iMinimum2DSpeed);
			Parameters.Add(iGpsPersistTime);
			Parameters.Add(iAppendGpsToCommand);
			Parameters.Add(iAppendGpsToPlot);
			Parameters.Add(iAppendGpsToFare);
			Parameters.Add(iWaitFixBeforeGsmPowerOn);
			Parameters.Add(iLocationMode);
		}

	}
}
