using Zaltelio.Devices;

namespace Zaltelio.Taxi.Data.PulseCalibration
{
	// Counts the device's pulses from Start, for the pulse calibration screen
	public class PulseRecorder
	{
		private ulong iStartCount;
		private ulong iPulseCount;
		private PulseCount iLastPulseCount;
		private bool iRecording;

		public ulong PulseCount
		{
			get
			{
				return iPulseCount;
			}
		}

		public float Frequency
		{
			get
			{
				return (iLastPulseCount != null) ? iLastPulseCount.Frequency : 0.0f;
			}
		}

		public void Start()
		{
			Device.Current.Pulse.Start();
			iStartCount = Device.Current.Pulse.Count() - iPulseCount;
			iLastPulseCount = null;
			iRecording = true;
		}

		// Keeps the count (the device goes on counting for the meter)
		public void Stop()
		{
			iRecording = false;
		}

		public void Reset()
		{
			iStartCount = Device.Current.Pulse.Count();
			iPulseCount = 0;
			iLastPulseCount = null;
		}

		// Reads the count; true if it changed since the last reading
		public bool Record()
		{
			if (!iRecording)
			{
				return false;
			}
			ulong count = Device.Current.Pulse.Count() - iStartCount;
			iLastPulseCount = new PulseCount(count, iLastPulseCount);
			if (count != iPulseCount)
			{
				iPulseCount = count;
				return true;
			}
			return false;
		}
	}
}
