/*
 * Sequences the delays around a cradle modem channel change, holding the current
 * ChannelChangeState and one timer whose expiry runs the caller's callback. Begin starts a change,
 * choosing the received-data wait when data PTT is active and the channel-select delay otherwise.
 * DataPttOn and DataPttOff gate keying against the change in progress. Every state change goes
 * through SetState under iStateLock, which re-arms the timer for the new state.
 */
using System;
using System.Threading;
using Zaltelio.OperatingSystems;

namespace Comms
{
    internal class CradleModemChannelChanger : IDisposable
    {
        private const int ChSelectAfterPttDelay = 500;
        private const int PttAfterChSelectDelay = 500;

        private readonly Object iStateLock = new Object();

        private ChannelChangeState iState;
        private ZaltelioTimer      iTimer;
        private Boolean           iDataPtt;

        public CradleModemChannelChanger(TimerCallback aCallback)
        {
            iState = ChannelChangeState.ChannelReady;
            // No code here advances the state on expiry, so the state moves on only through State,
            // Begin, Retry or DataPttOff.
            iTimer = OpSystem.Current.CreateThreadSafeTimer(aCallback, Timeout.Infinite);
        }

        public ChannelChangeState State
        {
            get
            {
                lock (iStateLock)
                {
                    return iState;
                }
            }
            set
            {
                lock (iStateLock)
                {
                    SetState(value);
                }
            }
        }

        public void Begin()
        {
            lock (iStateLock)
            {
                SetState(iDataPtt 
                             ? ChannelChangeState.DelayBeforeRxData 
                             : ChannelChangeState.DelayBeforeChannelSelect);
            }
        }

        /// <summary>
        /// Restarts only from DelayAfterChannelSelect or ChannelReady. Begin takes the same lock
        /// again, which Monitor allows on the thread that already owns it.
        /// </summary>
        public void Retry()
        {
            lock (iStateLock)
            {
                switch (iState)
                {
                    case ChannelChangeState.DelayAfterChannelSelect:
                    case ChannelChangeState.ChannelReady:
                        Begin();
                        break;
                }
            }
        }

        /// <summary>
        /// Grants data PTT only when none is active and the channel is ready. Otherwise it returns
        /// false and leaves the flag unchanged.
        /// </summary>
        public Boolean DataPttOn()
        {
            lock (iStateLock)
            {
                if ((!iDataPtt) && (iState == ChannelChangeState.ChannelReady))
                {
                    iDataPtt = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Dropping PTT while waiting in DelayBeforeRxData switches to the channel-select delay,
        /// which re-arms the timer with ChSelectAfterPttDelay.
        /// </summary>
        public void DataPttOff()
        {
            lock (iStateLock)
            {
                if (iDataPtt)
                {
                    iDataPtt = false;
                    if (iState == ChannelChangeState.DelayBeforeRxData)
                    {
                        SetState(ChannelChangeState.DelayBeforeChannelSelect);
                    }
                }
            }
        }

        public void Dispose()
        {
            DisposeUtils.DisposeIfNotNull(ref iTimer);
        }

        private void SetState(ChannelChangeState aNewState)
        {
            // Every state change stops and re-arms the timer, replacing any pending expiry from
            // the previous state. Only the two delay states get a finite interval; the others get
            // Timeout.Infinite.
            iTimer.Enabled = false;

            Int32 interval = Timeout.Infinite;
            switch (aNewState)
            {
                case ChannelChangeState.DelayBeforeChannelSelect:
                    interval = ChSelectAfterPttDelay;
                    break;
                case ChannelChangeState.DelayAfterChannelSelect:
                    interval = PttAfterChSelectDelay;
                    break;
            }

            iState = aNewState;
            iTimer.SetInterval(interval);
            iTimer.Enabled = true;
        }
    }
}
