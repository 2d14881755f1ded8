/*
 * Turns a hardware pulse count, read through IMetrologyClient, into speed and distance on roughly
 * one-second samples. The constructor picks a scale factor, and without one the speedometer stays
 * idle. Each sample after the first sends the pulse difference, scaled, to the distance handlers
 * and keeps the fraction left over.
 */
using System;
using Zaltelio.Metrology.Storage;
using Zaltelio.Metrology.Calibration;

namespace Zaltelio.Metrology.SpeedDistance
{
	public class PulseSpeedometer : Speedometer
	{
		private const int TicksPerSecond = 1000;
		private const double CentimetresPerMetre = 100.0;

		private IMetrologyClient iMetrologyClient;
		private int iLastTickCount;
		private ulong iPrevPulseCount;
		private double iDistanceRemainder;
		private bool iInitialised;

		/// <summary>
		/// A negative value marks that no calibration was loaded; any positive value turns pulse
		/// counting on.
		/// </summary>
		private double iCentimetresPerPulse = -1; // Uninitialised

		public PulseSpeedometer(IMetrologyClient aMetrologyClient, double aPulsesPerMetre)
		{
			iMetrologyClient = aMetrologyClient;

			VehicleCalibration calibration = CalibrationStorage.Instance.GetCalibration();

			// Falls back to the constructor's pulses per metre when no calibration data is stored.
			// Stored data is used only if it is valid for this cradle and the log is valid;
			// otherwise the value stays -1, LoadedPulseCalibration is false and no pulses are
			// counted.
			if (calibration == null || (calibration.CradleData == null && calibration.HeadData == null)) {
				iCentimetresPerPulse = CentimetresPerMetre / aPulsesPerMetre;
			} else if (calibration.IsValid(iMetrologyClient.GetCradleId()) && MetrologyLib.IsLogValid()) {
				iCentimetresPerPulse = CentimetresPerMetre / calibration.CradleData.PulsesPerMetre;
			}

			iLoadedPulseCalibration = iCentimetresPerPulse > 0.0;
			iLastTickCount = Environment.TickCount;

			if (iLoadedPulseCalibration) {
				iMetrologyClient.StartPulseCount();
			}
		}

		protected override void CalculateSpeedAndDistance()
		{
			int fromTickCount = Environment.TickCount;
			int elapsedTicks = fromTickCount - iLastTickCount;

			// Samples at most once per elapsed second; the baseline is reset to the sample time,
			// so gaps are measured directly and not carried over.
			if (elapsedTicks > TicksPerSecond)
			{
				iLastTickCount = fromTickCount;

				if (iLoadedPulseCalibration)
				{
					// Get pulses and work out speed.

					ulong pulseCount = iMetrologyClient.GetPulseCount();

					// The first reading only sets a baseline, so any pulses counted before it are
					// never turned into distance.
					if (!iInitialised)
					{
						iPrevPulseCount = pulseCount;
						iInitialised = true;
					}
					else
					{
						ulong differenceForDistanceText = pulseCount - iPrevPulseCount;
						iPrevPulseCount = pulseCount;

						iMetrologyClient.SetVehicleMoving(differenceForDistanceText != 0);

						if (differenceForDistanceText > 0)
						{
							double centimetresTravelled = differenceForDistanceText * iCentimetresPerPulse;
							// Speed is per second from the real elapsed ticks. Example: 5 pulses
							// per metre gives 20 per pulse; 7 pulses over 1100 ms give 140, a
							// speed of about 127.3.
							iSpeed = (centimetresTravelled * TicksPerSecond) / elapsedTicks;

							// The fraction is carried between samples. Example: 0.333 per pulse
							// and 4 pulses give 1.333, so 1 is reported and 0.333 carried.
							centimetresTravelled += iDistanceRemainder;
							double metresTravelled = Math.Floor(centimetresTravelled);
							iDistanceRemainder = centimetresTravelled - metresTravelled;

							TravelledDistance((ulong)(metresTravelled));
						}
						else
						{
							iSpeed = 0;
						}
					}
				}
			}
		}
	}
}
