using System;
using System.Threading;

namespace Zaltelio.OperatingSystems
{
    /// <summary>
    /// A timer made by OpSystem; it is created stopped.
    /// </summary>
    public abstract class ZaltelioTimer : IDisposable
    {
        protected object iLock = new object();
        protected Timer iTimer;
        protected int iInterval;
        protected bool iEnabled;

        public virtual bool Enabled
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

        public virtual void SetInterval(int aMilliseconds)
        {
            lock (iLock)
            {
                iInterval = aMilliseconds;
                Arm();
            }
        }

        public virtual void Dispose()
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

        /// <summary>
        /// Sets the underlying timer from iEnabled and iInterval (called under iLock).
        /// </summary>
        protected abstract void Arm();
    }
}
