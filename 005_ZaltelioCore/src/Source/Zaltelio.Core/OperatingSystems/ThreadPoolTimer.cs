using System.Threading;

namespace Zaltelio.OperatingSystems
{
    /// <summary>
    /// A one-shot timer that calls back on a thread-pool thread each time it is enabled
    /// (Timeout.Infinite as interval: it does not run).
    /// </summary>
    internal class ThreadPoolTimer : ZaltelioTimer
    {
        private object iLock = new object();
        private Timer iTimer;
        private TimerCallback iCallback;
        private int iInterval;
        private bool iEnabled;

        public ThreadPoolTimer(TimerCallback aCallback, int aInterval)
        {
            iCallback = aCallback;
            iInterval = aInterval;
            iTimer = new Timer(OnElapsed);
        }

        public override bool Enabled
        {
            get { return iEnabled; }
            set
            {
                lock (iLock)
                {
                    iEnabled = value;
                    Arm();
                }
            }
        }

        public override void SetInterval(int aMilliseconds)
        {
            lock (iLock)
            {
                iInterval = aMilliseconds;
                Arm();
            }
        }

        public override void Dispose()
        {
            lock (iLock)
            {
                iEnabled = false;
                if (iTimer != null)
                {
                    iTimer.Dispose();
                    iTimer = null;
                }
            }
        }

        private void Arm()
        {
            if (iTimer != null)
            {
                iTimer.Change((iEnabled && iInterval >= 0) ? iInterval : Timeout.Infinite, Timeout.Infinite);
            }
        }

        private void OnElapsed(object aState)
        {
            lock (iLock)
            {
                if (!iEnabled)
                {
                    return;
                }
                iEnabled = false;
            }

            iCallback(null);
        }
    }
}
