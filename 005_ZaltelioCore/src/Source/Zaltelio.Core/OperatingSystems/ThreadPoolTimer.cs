using System.Threading;

namespace Zaltelio.OperatingSystems
{
    /// <summary>
    /// A one-shot timer that calls back on a thread-pool thread each time it is enabled
    /// (Timeout.Infinite as interval: it does not run).
    /// </summary>
    internal class ThreadPoolTimer : ZaltelioTimer
    {
        private TimerCallback iCallback;

        public ThreadPoolTimer(TimerCallback aCallback, int aInterval)
        {
            iCallback = aCallback;
            iInterval = aInterval;
            iTimer = new Timer(OnElapsed);
        }

        protected override void Arm()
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
