using System;
using System.Collections.Generic;
using static Zaltelio.UI.Controls.Window;


namespace Zaltelio.Taxi.Data.SpeedDistance
{
    /// <summary>Average speed calculator</summary>
    internal class AverageSpeedCalculator
    {
        /// <summary>Maximum number of odometer samples to keep</summary>
        private const int KMaxSamples = 11;

        /// <summary>Sample time in milliseconds</summary>
        private const int KAverageSpeedCheckInterval = 30000;

        /// <summary>Sample of odometer readings so that average speed can be calculated</summary>
        private List<Sample> iOdometerSamples;

        /// <summary>Total distance covered while average speed calcution was active</summary>
        private ulong iTotalDistance;

        /// <summary>Current average speed</summary>
        private ulong iAverageSpeed;

        /// <summary>Time in system ticks for the next average speed check</summary>
        private int iCheckTime;

        /// <summary>Enabled flag</summary>
        private bool iEnabled;


        /// <summary>Default constructor</summary>
        public AverageSpeedCalculator()
        {
            // Holds up to 11 samples taken 30 seconds apart, so the average spans at most ten
            // intervals, or five minutes.
            iOdometerSamples = new List<Sample>(KMaxSamples);
            iTotalDistance = 0;
            iCheckTime = Environment.TickCount;
        }

        /// <summary>Get the latest average speed calculation</summary>
        public ulong AverageSpeed
        {
            get { return iAverageSpeed; }
        }

        /// <summary>Enable or disable this object</summary>
        public void Enable(bool aEnable)
        {
            if (iEnabled != aEnable)
            {
                iEnabled = aEnable;
                if (aEnable)
                {
                    // Old samples are cleared so the first average after enabling uses only
                    // distance travelled since then. iTotalDistance is kept because only
                    // differences between samples are used.
                    iCheckTime = Environment.TickCount;
                    iAverageSpeed = 0;
                    iOdometerSamples.Clear();
                }
            }
        }

        /// <summary>Acknowledge odometer was updated</summary>
        public void OnTravelledDistance(ulong aDistance)
        {
            // Running total that is never reset, since speed comes from the difference between two
            // samples of it.
            iTotalDistance += aDistance;
        }

        /// <summary>Callback on system tick</summary>
        public void OnTick(int now)
        {
            // Subtracting tick counts in unchecked int arithmetic keeps working when
            // Environment.TickCount wraps past int.MaxValue.
            if (iEnabled && now - iCheckTime > KAverageSpeedCheckInterval)
            {
                // Advances by a fixed step rather than to now, so the schedule does not drift.
                // After a long gap, several ticks in a row take samples until it catches up.
                iCheckTime += KAverageSpeedCheckInterval;
                Sample sample = new Sample(iTotalDistance);
                int sampleCount = iOdometerSamples.Count;
                // The first sample only seeds the window; a speed needs two.
                if (sampleCount > 0)
                {
                    // The oldest sample is dropped before comparing, so the new sample is measured
                    // against one at most ten intervals older.
                    if (sampleCount >= KMaxSamples)
                    {
                        iOdometerSamples.RemoveAt(0);
                    }
                    iAverageSpeed = sample.Calculate(iOdometerSamples[0]);
                }
                iOdometerSamples.Add(sample);
            }
            return;
        }

        /// <summary>Single average speed calculation sample</summary>
        private class Sample
        {
            /// <summary>Copy of odometer distance</summary>
            private ulong iDistance;

            /// <summary>Time in system ticks (milliseconds) that the speed sample was taken</summary>
            private int iTime;

            /// <summary>Default constructor</summary>
            public Sample(ulong aDistance)
            {
                iDistance = aDistance;
                iTime = Environment.TickCount;
            }

            /// <summary>Calculate the difference between this sample and another</summary>
            public ulong Calculate(Sample aOlder)
            {
                // Whole seconds only. A gap under one second gives zero, which avoids dividing by
                // zero. E.g. 600 distance units over 300000 ms gives 600 / 300 = 2 per second.
                int timeDiff = (iTime - aOlder.iTime) / 1000;
                if (timeDiff > 0)
                {
                    return (iDistance - aOlder.iDistance) / (uint)timeDiff;
                }
                return 0;
            }
        }
    }
}
