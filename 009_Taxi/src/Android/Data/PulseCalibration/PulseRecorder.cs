using Zaltelio.Devices;

namespace Zaltelio.Taxi.Data.PulseCalibration
{
	/// <summary>
	/// Counts the device's pulses from when recording starts, for calibrating the pulse meter.
	/// </summary>
	public class PulseRecorder
	{
		private ulong iStartCount;
		private PulseCount iLastPulseCount;
		private ulong iPulseCount;

		/// <summary>
		/// Pulses counted since recording started.
		/// </summary>
		public ulong PulseCount
		{
			get { return iPulseCount; }
		}

		/// <summary>
		/// Pulses per second between the last two readings.
		/// </summary>
		public float Frequency
		{
			get { return (iLastPulseCount != null) ? iLastPulseCount.Frequency : 0.0f; }
		}

		public void Start()
		{
			Device.Current.Pulse.Start();
			iStartCount = Device.Current.Pulse.Count();
			iLastPulseCount = new PulseCount(iStartCount, null);
		}

		public void Stop()
		{
			Device.Current.Pulse.Stop();
		}

		public void Reset()
		{
			iPulseCount = 0;
			iLastPulseCount = null;
		}

		/// <summary>
		/// Reads the pulse counter; returns true when the count or the frequency changed.
		/// </summary>
		public bool Record()
		{
			ulong lCount = Device.Current.Pulse.Count();
			float lOldFrequency = Frequency;
			ulong lOldPulseCount = iPulseCount;

			iLastPulseCount = new PulseCount(lCount, iLastPulseCount);
			iPulseCount = lCount - iStartCount;

			return (iPulseCount != lOldPulseCount) || (Frequency != lOldFrequency);
		}
	}
}
