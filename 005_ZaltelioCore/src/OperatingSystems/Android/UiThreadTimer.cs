/*
 * Drives a handler from a System.Threading.Timer whose callbacks run off the UI thread. Each
 * callback posts Tick to the UI thread unless one is already waiting, and Tick clears that flag
 * before calling the handler. Arm restarts or stops the timer from iEnabled and iInterval.
 */
using System;
using System.Threading;

namespace Zaltelio.OperatingSystems
{
    /// <summary>
    /// A repeating timer whose ticks run on the UI thread; a tick still waiting there is not queued again.
    /// </summary>
    internal class UiThreadTimer : ZaltelioTimer
    {
        private EventHandler iHandler;
        private int iTickQueued;

        public UiThreadTimer(EventHandler aHandler, int aInterval)
        {
            iHandler = aHandler;
            iInterval = aInterval;
            iTimer = new Timer(OnElapsed);
        }

        protected override void Arm()
        {
            if (iTimer != null)
            {
                // A disabled timer or a non-positive interval gives Infinite for both the due time
                // and the period, which stops the timer.
                int lDue = (iEnabled && iInterval > 0) ? iInterval : Timeout.Infinite;
                iTimer.Change(lDue, lDue);
            }
        }

        private void OnElapsed(object aState)
        {
            if (Interlocked.Exchange(ref iTickQueued, 1) == 0)
            {
                AndroidAppContext.RunOnUiThread(Tick);
            }
        }

        private void Tick()
        {
            // Cleared before the handler runs, so a tick that elapses during a slow handler can
            // queue the next one.
            iTickQueued = 0;

            if (iEnabled)
            {
                iHandler(this, EventArgs.Empty);
            }
        }
    }
}
