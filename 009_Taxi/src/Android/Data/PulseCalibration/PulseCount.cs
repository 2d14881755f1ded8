/*
 * Snapshot of a running pulse counter stamped with the system tick count; Frequency is the rate
 * since the previous snapshot given to the constructor, or 0 without one.
 */
using System;

namespace Zaltelio.Taxi.Data.PulseCalibration
{
	public class PulseCount
	{
		private ulong iPulse;
		private int iTimeStamp;
		private float iFrequency;

		public float Frequency
		{
			get
			{
				return iFrequency;
			}
		}

		public PulseCount(ulong aPulse, PulseCount aPreviousPulseCount)
		{
			iPulse = aPulse;
			iTimeStamp = Environment.TickCount;
			if (aPreviousPulseCount != null)
			{
				iFrequency = CalculateFrequency(aPreviousPulseCount, this);
			}
			else
			{
				iFrequency = 0.0f;
			}
		}

		/// <summary>
		/// Example: 50 pulses between readings 250 ms apart give 0.2 per millisecond, which is 200
		/// per second; readings in the same tick give 0.
		/// </summary>
		private static float CalculateFrequency(PulseCount aFirst, PulseCount aSecond)
		{
			// frequency = pulses (or targets) per second, based on the change in targets between the two readings

			int timeChange = aSecond.iTimeStamp - aFirst.iTimeStamp;
			ulong pulseChange = aSecond.iPulse - aFirst.iPulse;
			if (timeChange != 0)
			{
				double pulsesPerMillisecond = (double)pulseChange / (double)timeChange;
				double pulsesPerSecond = pulsesPerMillisecond * 1000.0;
				return (float)pulsesPerSecond;
			}
			else
			{
				return 0.0f;
			}
		}
	}
}
