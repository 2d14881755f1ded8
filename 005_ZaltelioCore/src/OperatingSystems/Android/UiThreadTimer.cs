using System;
using System.Threading;

namespace Zaltelio.OperatingSystems
{
    /// <summary>
    /// A repeating timer whose ticks run on the UI thread; a tick still waiting there is not queued again.
    /// </summary>
    internal class UiThreadTimer : ZaltelioTimer
    {
        private object iLock = new object();
        private Timer iTimer;
        private EventHandler iHandler;
        private int iInterval;
        private bool iEnabled;
        private int iTickQueued;

        public UiThreadTimer(EventHandler aHandler, int aInterval)
        {
            iHandler = aHandler;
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
            iTickQueued = 0;

            if (iEnabled)
            {
                iHandler(this, EventArgs.Empty);
            }
        }
    }
}
