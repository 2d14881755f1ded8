using System;
using System.Collections.Generic;
using Zaltelio.Core;
using Zaltelio.Core.Gps;
using Zaltelio.Metrology;
using Zaltelio.Metrology.SpeedDistance;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.SpeedDistance
{
	/// <summary>
	/// Turns GPS fixes into distance. Fixes are filtered for jumps and jitter. When the fix is lost
	/// during a pickup, it falls back to an estimated speed.
	/// </summary>
	public class GpsSpeedometer : Speedometer
	{
		private const int MaxGpsSamples = 3;
		private const int MaxValidGpsSamples = 2;
		/// <summary>
		/// Limits in milli-arc-seconds per second between fixes. Anything at or above them counts
		/// as a jump.
		/// </summary>
		private const int MaximumLatitudeMillArcSecDiff = 1450;
		private const int MaximumLongitudeMillArcSecDiff = 2400;
		/// <summary>
		/// Movement must exceed one of these before a segment is counted, so small position jitter
		/// is not added to the distance.
		/// </summary>
		private const int MinimumLatitudeMillArcSecDiff = 100;
		private const int MinimumLongitudeMillArcSecDiff = 170;
		private const int MaxOdometerSamples = 11;
		private const int KAverageSpeedCheckInterval = 30000;
		private const int KInvalidGpsCheckInterval = 1000;
		private const int KMaximumGpsLossInterval = 10000;

		private IMetrologyClient iMetrologyClient;
		private IGpsEstimatedDistance iEstimatedDistance;

		// GPS samples are taken every second but sometimes duplicated.
		// Three samples are reguired for a valid speed
		// By removing any samples that were taken during the same second
		// we avoid unecessary processing
		private List<GpsSample> iGpsSamples;
		// iValidGpsSamples is used as a buffer such that only a maximum of two
		// samples are stored
		private List<GpsSample> iValidGpsSamples;
		// Computational power varies on different platforms. To ensure that all
		// platforms can calculate the odometer with the same precision we use
		// a static increment for the odometer
		private ulong iOddometer;

		// Used as a backup for real speed and distance samples from gps
		private ulong iAverageSpeed;
		// A list to calculate the average distance between samples
		private List<ulong> iOddometerSamples;
		// used to compare the time of the last sample of data
		private int iAverageSpeedCheckTime;
		// used to ensure that samples are taken at regular intervals (every second)
		// It is not known if a sample is not received or if a DatabaseUpdateObserver
		// event was sent without a gps sample
		private int iInvalidGpsCheckTime;

		/// <summary>
		/// Time of the last accepted fix. The 10-second GPS-loss check measures from here.
		/// </summary>
		private int iLastValidGpsTime;

		private bool iAverageSpeedCheckEnabled;
		private bool iInvalidGpsCheckEnabled;

		public GpsSpeedometer(IMetrologyClient aMetrologyClient, IGpsEstimatedDistance aEstimatedDistance)
		{

			iMetrologyClient = aMetrologyClient;
			iEstimatedDistance = aEstimatedDistance;

			iGpsSamples = new List<GpsSample>(GpsSpeedometer.MaxGpsSamples);
			iValidGpsSamples = new List<GpsSample>(GpsSpeedometer.MaxValidGpsSamples);
			iOddometer = 0;

			iOddometerSamples = new List<ulong>(MaxOdometerSamples);

			int now = Environment.TickCount;

			iAverageSpeedCheckTime = now;
			iInvalidGpsCheckTime = now;
			iLastValidGpsTime = now;
		}

		private void OnInvalidGpsTimerTick()
		{
			if (iEstimatedDistance.IsEnabled())
			{
				ulong speed = iEstimatedDistance.NoGpsSpeed();

				// Use the lowest speed
				if (iAverageSpeed < speed)
				{
					speed = iAverageSpeed;
				}

				iSpeed = speed;
				base.TravelledDistanceEstimate(speed);
			}
			else
			{
				iInvalidGpsCheckEnabled = false;
				iAverageSpeed = 0;
				iOddometerSamples.Clear();
			}
		}

		private void OnAverageSpeedTimerTick()
		{
			if (iEstimatedDistance.IsEnabled())
			{
				int noOfsamples = iOddometerSamples.Count;
				// Keeps at most 11 odometer snapshots, one taken per 30-second tick. The oldest is
				// dropped first.
				if (noOfsamples >= MaxOdometerSamples)
				{
					iOddometerSamples.RemoveAt(0);
				}

				iOddometerSamples.Add(iOddometer);

				noOfsamples = iOddometerSamples.Count;
				iAverageSpeed =	(iOddometerSamples[noOfsamples - 1] -
					iOddometerSamples[0]) / (uint)(noOfsamples * KAverageSpeedCheckInterval / 1000);
			}
			else
			{
				iAverageSpeedCheckEnabled = false;
				iAverageSpeed = 0;
				iOddometerSamples.Clear();
			}
		}

		private bool IsNewSample(GpsSample aSample)
		{
			if (iGpsSamples.Count > 1)
			{
				// Duplicated samples will carry the same date/time
				// Check only the seconds as an indication of a new sample
				if (iGpsSamples[iGpsSamples.Count - 1].Time.Second == aSample.Time.Second)
				{
					return false;
				}
			}

			return true;
		}

		private void AddGpsSample(GpsSample aSample)
		{
			if (iGpsSamples.Count == GpsSpeedometer.MaxGpsSamples)
			{
				iGpsSamples.RemoveAt(0);
			}

			iGpsSamples.Add(aSample);
		}

		private void AddValidGpsSample(GpsSample aSample)
		{
			// The first sample is always kept. The second is kept only when its reported speed is
			// at least 200. Otherwise the next fix is tried.
			if ((iValidGpsSamples.Count < 1) ||
					((iValidGpsSamples.Count < MaxValidGpsSamples) && (aSample.Speed >= 200)))
			{
				iValidGpsSamples.Add(aSample);
			}
		}

		private void RemoveOldestValidGpsSample()
		{
			if (iValidGpsSamples.Count == MaxValidGpsSamples)
			{
				iValidGpsSamples.RemoveAt(0);
			}
		}

		private void RemoveNewestValidGpsSample()
		{
			// Drops the newer end so the older point stays as the start. Small moves then build up
			// until they pass the minimum.
			if (iValidGpsSamples.Count == MaxValidGpsSamples)
			{
				iValidGpsSamples.RemoveAt(1);
			}
		}

		// This function will scrutinise the current sample and compare it
		// against the previous two samples
		// When a duplicate sample is taken during the same second our comparison
		// is delayed until the next second.
		// Sufficient samples are stored such that any out of sync samples can be ignored
		private bool ValidateMaximumDifference(GpsSample aSample1, GpsSample aSample2)
		{
			long seconds = CalculateSecondsDifference(aSample1, aSample2);
			long latitude = CalculateLatitudeDifference(aSample1, aSample2);
			long longitude = CalculateLongitudeDifference(aSample1, aSample2);

			// Samples with the same whole second give seconds = 0, so they always fail this check.
			// For example, at 2 seconds apart the latitude must change by less than 2900.
			if ((latitude < seconds * MaximumLatitudeMillArcSecDiff) &&
					(longitude < seconds * MaximumLongitudeMillArcSecDiff))
			{
				return true;
			}

			return false;
		}

		// Samples are again checked to reject when they are within defined limits
		// Again samples are delayed to avoid saturating the inputs with
		// duplicated samples
		private bool ValidateGreatCircleParams(GpsSample aSample1, GpsSample aSample2)
		{
			long latitude = CalculateLatitudeDifference(aSample1, aSample2);
			if (latitude > MinimumLatitudeMillArcSecDiff)
			{
				return true;
			}

			long longitude = CalculateLongitudeDifference(aSample1, aSample2);
			if (longitude > MinimumLongitudeMillArcSecDiff)
			{
				return true;
			}

			return false;
		}

		// Store the new sample - discarding duplicates
		private void ProcessSpeedometer(GpsSample gpsSample)
		{
			AddGpsSample(gpsSample);

			//Speed is proportional to the distance, so just check the distance.
			// Only wait for three measurements.
			if (iGpsSamples.Count == MaxGpsSamples)
			{
				//Check if the most recent measurement has proportional paths.
				// Validate the last sample
				bool distanceValid = ValidateMaximumDifference(gpsSample, iGpsSamples[1]);
				// Continue validation by comparing to the previous sample
				if (!distanceValid)
				{
					// execute the comparison on the previous sample
					distanceValid = ValidateMaximumDifference(gpsSample, iGpsSamples[0]);
				}

				// We are only interested in keeping the most recent samples
				if (distanceValid)
				{

					AddValidGpsSample(gpsSample);

					if (iValidGpsSamples.Count == MaxValidGpsSamples)
					{
						// Check if we waited long enough for a good GPS signal...
						if (ValidateGreatCircleParams(iValidGpsSamples[1],
								iValidGpsSamples[0]))
						{
							// Calculate the optimised distance using the curve of the Earth
							ulong distance = GlobalPositioning.GreatCircleDistance(
									iValidGpsSamples[0].Latitude,
									iValidGpsSamples[0].Longitude,
									iValidGpsSamples[1].Latitude,
									iValidGpsSamples[1].Longitude);

							// Increment the oddometer
							iOddometer += distance;

							// The newer end becomes the start of the next segment, so each stretch
							// of road is counted once.
							RemoveOldestValidGpsSample();

							// Pass the distance onto the speedometer algorithm
							base.TravelledDistance(distance);
						}
						// Discard the more recent of the paths by deleting the newest sample
						else
						{
							RemoveNewestValidGpsSample();
						}
					}
				}
			}
		}

		private void ProcessSpeedometerInvalid(int aNow)
		{
			if (!iEstimatedDistance.IsEnabled())
			{
				iInvalidGpsCheckEnabled = false;
			}

			// After more than 10 seconds without a valid fix, the stored samples are discarded.
			// Old and new fixes are never paired across the gap.
			if ((aNow - iLastValidGpsTime) > KMaximumGpsLossInterval)
			{
				// If we have lost Gps then drop the samples sets - these are
				// not guaranteed to be valid.
				iGpsSamples.Clear();
				iValidGpsSamples.Clear();

				// As we have lost GPS signal, set the speed to 0.
				if (iEstimatedDistance.IsEnabled() && !iInvalidGpsCheckEnabled && (iEstimatedDistance.NoGpsSpeed() > 0))
				{
					iInvalidGpsCheckTime = Environment.TickCount;
					iInvalidGpsCheckEnabled = true;
					iOddometerSamples.Clear();
					iMetrologyClient.Log("Using estimated distance from " +		TaxiDataSource.Current.MeterData.DistanceDisplay);
				}

				if (!iInvalidGpsCheckEnabled)
				{
					iSpeed = 0;
				}
			}
		}

		// Calculate the time difference between the samples
		private long CalculateSecondsDifference(GpsSample aSample1, GpsSample aSample2)
		{
			// Truncated to whole seconds.
			long seconds = Math.Abs((long)(aSample1.Time - aSample2.Time).TotalSeconds);
			return seconds;
		}

		// Calculate the latitudinal arc-second distance between the samples
		private long CalculateLatitudeDifference(GpsSample aSample1, GpsSample aSample2)
		{
			long latitude =
					GlobalPositioning.DegreesToMilliArcSeconds(
					Math.Abs(aSample1.Latitude - aSample2.Latitude));
			return latitude;
		}

		// Calculate the lognitudinal arc-second distance between the samples
		private long CalculateLongitudeDifference(GpsSample aSample1, GpsSample aSample2)
		{
			long longitude = GlobalPositioning.DegreesToMilliArcSeconds(
				Math.Abs(aSample1.Longitude - aSample2.Longitude));
			return longitude;
		}

		protected override void CalculateSpeedAndDistance()
		{
			int now = Environment.TickCount;
			if (iAverageSpeedCheckEnabled && ((now - iAverageSpeedCheckTime) > KAverageSpeedCheckInterval))
			{
				// Moves forward by the interval rather than jumping to now, so checks stay on a
				// fixed 30-second grid. A late call runs only one check.
				iAverageSpeedCheckTime += KAverageSpeedCheckInterval;
				OnAverageSpeedTimerTick();
			}
			
			if (iInvalidGpsCheckEnabled && ((now - iInvalidGpsCheckTime ) > KInvalidGpsCheckInterval))
			{
				iInvalidGpsCheckTime += KInvalidGpsCheckInterval;
				OnInvalidGpsTimerTick();
			}

			GpsSample gpsSample = iMetrologyClient.GetGpsSample();

			//...If we know that we won't get sample, don't wait for it. 
			if (gpsSample != null && gpsSample.ValidFix)
			{
				if (IsNewSample(gpsSample))
				{
					if (iEstimatedDistance.IsEnabled())
					{
						if (!iAverageSpeedCheckEnabled)
						{
							iAverageSpeedCheckTime = Environment.TickCount;
							iAverageSpeedCheckEnabled = true;
							iAverageSpeed = 0;
							iOddometerSamples.Clear();
						}
					}
					else
					{
						if (iAverageSpeedCheckEnabled)
						{
							iAverageSpeedCheckEnabled = false;
							iAverageSpeed = 0;
							iOddometerSamples.Clear();
						}
					}
					
					if (iInvalidGpsCheckEnabled)
					{
						iInvalidGpsCheckEnabled = false;
						iMetrologyClient.Log("Using real distance from " + TaxiDataSource.Current.MeterData.DistanceDisplay);
					}

					iLastValidGpsTime = now;
					
					iSpeed = gpsSample.Speed;
					
					ProcessSpeedometer(gpsSample);
				}
			}
			else
			{
				// Any missing or invalid fix stops the average-speed snapshots. They restart from
				// empty with the next new valid fix.
				iAverageSpeedCheckEnabled = false;
				ProcessSpeedometerInvalid(now);
			}
		}
	}
}
