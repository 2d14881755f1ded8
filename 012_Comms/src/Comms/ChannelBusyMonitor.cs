/*
 * Combines radio activity inputs (busy signal, carrier detect, received-data activity and a
 * reply-ack bit from system headers) into one Channel Busy flag, then tells an observer whenever
 * that flag flips. Each input change runs MonitorChannelBusy, which applies the configured
 * ChannelBusyLevel and drives a four-state machine (Idle, RxData, AckWindow, IgnoreBusy) under
 * iStateLock. Two timers bound how long the machine stays in a state: the busy timer limits
 * RxData, and the ack-window timer holds the flag busy after activity stops. State changes happen
 * inside the lock, while the observer is called after the lock is released.
 */
using System;
using System.Threading;
using Zaltelio.Debug;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;

namespace Comms
{
    internal class ChannelBusyMonitor : IDisposable
    {
        /// <summary>
        /// Headers of this length or shorter are ignored, because CheckSystemHeader needs a byte at
        /// this index.
        /// </summary>
        private const int ControlByteOffset = 5;

        /// <summary>
        /// Guards iState, iChannelBusy, iReplyAckPending and the timers. All three notification
        /// sites call the observer only after the lock is released.
        /// </summary>
        private readonly Object iStateLock = new Object();
        private readonly DebugLogger iLogger = new DebugLogger();

        /// <summary>
        /// True in RxData and AckWindow, false in Idle and IgnoreBusy. Only ChangeState sets it.
        /// </summary>
        private bool iChannelBusy;
        private bool iBusySignal;
        private bool iCarrierDetect;
        private bool iRxDataActive;
        /// <summary>
        /// Set by CheckSystemHeader and cleared whenever activity stops. It feeds ChannelActive at
        /// level 4 and decides the ack-window length in intelligent mode.
        /// </summary>
        private bool iReplyAckPending;
        private ZaltelioTimer iAckWindowTimer;
        private ZaltelioTimer iBusyTimer;
        private IChannelBusyObserver iObserver;
        private State iState;

        /// <summary>
        /// RxData and AckWindow report busy. IgnoreBusy is entered when the busy timer expires
        /// while activity continues, and it reports free until activity stops or ResetBusyTimeout
        /// is called.
        /// </summary>
        private enum State
        {
            Idle,
            RxData,
            AckWindow,
            IgnoreBusy
        }

        public ChannelBusyMonitor(IChannelBusyObserver aObserver)
        {
            iObserver = aObserver;
            // Both timers start with Timeout.Infinite and are armed only through ChangeState.
            iAckWindowTimer = OpSystem.Current.CreateThreadSafeTimer(AckWindowTimerExpired, Timeout.Infinite);
            iBusyTimer = OpSystem.Current.CreateThreadSafeTimer(BusyTimerExpired, Timeout.Infinite);
        }

        public Boolean ChannelBusy
        {
            get { return iChannelBusy; }
        }

        /// <summary>
        /// The input setters are write-only. Each stores the level and re-runs MonitorChannelBusy,
        /// so every change is evaluated at once.
        /// </summary>
        public Boolean BusySignal
        {
            set
            {
                iBusySignal = value;
                MonitorChannelBusy();
            }
        }

        public Boolean CarrierDetect
        {
            set
            {
                iCarrierDetect = value;
                MonitorChannelBusy();
            }
        }

        public Boolean RxDataActive
        {
            set
            {
                iRxDataActive = value;
                MonitorChannelBusy();
            }
        }

        /// <summary>
        /// Pass in the system-level header, used to monitor the Ack Request status which forms part
        /// of the Intelligent Channel Busy detection.
        /// </summary>
        public void CheckSystemHeader(Byte[] aMsg)
        {
            // Only a set bit 0 raises the flag. A clear bit leaves an earlier pending flag in
            // place until activity ends.
            if (aMsg.Length > ControlByteOffset && ((aMsg[ControlByteOffset] & 0x01) != 0))
            {
                iLogger.Log("ReplyAckPending");
                iReplyAckPending = true;
                MonitorChannelBusy();
            }
        }

        public void ResetBusyTimeout()
        {
            // Acts only in IgnoreBusy: moving back to RxData restarts the busy timer and reports
            // busy again. In every other state nothing changes.
            Boolean busyState = false;
            lock (iStateLock)
            {
                if (iState == State.IgnoreBusy)
                {
                    iLogger.Log("Reset busy timeout");
                    busyState = ChangeState(State.RxData);
                }
            }
            if (busyState)
            {
                NotifyChannelBusyStateChange();
            }
        }

        void IDisposable.Dispose()
        {
            DisposeUtils.DisposeIfNotNull(ref iAckWindowTimer);
            DisposeUtils.DisposeIfNotNull(ref iBusyTimer);
        }

        private Boolean ChannelActive()
        {
            // Chooses which inputs count as activity. Values outside 0 to 4 fall back to the busy
            // signal alone.
            switch (Configuration.Current.Radio.ChannelBusyLevel)
            {
                default:
                case 0: // Busy Signal
                    return iBusySignal;

                case 1: // Data Detect
                    return iRxDataActive;

                case 2: // Busy Signal & Data Detect
                    return iBusySignal || iRxDataActive;

                case 3: // Carrier Detect
                    return iCarrierDetect;

                case 4: // Intelligent
                    return iReplyAckPending && iRxDataActive;
            }
        }

        /// <summary>
        /// Assembles the 'Channel Active' state, and adjusts the Channel Busy flag & timers.
        /// </summary>
        /// <remarks>
        /// The Channel Busy flag is an 'early warning' value - it is adjusted early enough to 
        /// stop any further transmissions, so that data transfers can complete and subsequent 
        /// data packets can be prepared.
        /// </remarks>
        private void MonitorChannelBusy()
        {
            Boolean busyState = false;
            Boolean channelActive;

            lock (iStateLock)
            {
                channelActive = ChannelActive();
                // Only an activity edge moves the machine. Activity seen in Idle or AckWindow
                // starts RxData, and loss of activity in RxData or IgnoreBusy opens the ack
                // window.
                switch (iState)
                {
                    case State.Idle:
                    case State.AckWindow:
                        if (channelActive)
                        {
                            busyState = ChangeState(State.RxData);
                        }
                        break;

                    case State.RxData:
                    case State.IgnoreBusy:
                        if (!channelActive)
                        {
                            busyState = ChangeState(State.AckWindow);
                            // Cleared after ChangeState so that StartAckWindowTimer still sees the
                            // pending flag when it sizes the window. Clearing it first would give
                            // intelligent mode a zero interval.
                            iReplyAckPending = false;
                        }
                        break;
                }
            }

            if (busyState)
            {
                NotifyChannelBusyStateChange();
            }
        }

        private Boolean ChangeState(State aNewState)
        {
            // Returns true only when iChannelBusy flips. For example, RxData to AckWindow keeps
            // busy true and returns false, so no notification goes out. Re-entering the current
            // state changes nothing.
            Boolean oldBusyState = iChannelBusy;
            if (iState != aNewState)
            {
                switch (aNewState)
                {
                    case State.RxData:
                        StopAckWindowTimer();
                        StartBusyTimer();
                        iChannelBusy = true;
                        break;

                    case State.AckWindow:
                        StopBusyTimer();
                        StartAckWindowTimer();
                        iChannelBusy = true;
                        break;

                    default:
                        StopBusyTimer();
                        StopAckWindowTimer();
                        iChannelBusy = false;
                        break;
                }
                iState = aNewState;
                iLogger.Log("State = {0}", iState);
            }
            return (oldBusyState != iChannelBusy);
        }

        private void NotifyChannelBusyStateChange()
        {
            iLogger.Log("Busy = {0}", iChannelBusy);
            if (iObserver != null)
            {
                iObserver.OnChannelBusyStateChange(iChannelBusy);
            }
        }

        private void StartBusyTimer()
        {
            // The timer is disabled before re-arming, so it always measures from the latest entry
            // into RxData.
            iBusyTimer.Enabled = false;
            iBusyTimer.SetInterval((Int32) Configuration.Current.Radio.ChannelBusyTimeout);
            iBusyTimer.Enabled = true;
        }

        private void StartAckWindowTimer()
        {
            iAckWindowTimer.Enabled = false;
            // The interval stays 0 when no free-after-busy delay is configured, or in intelligent
            // mode without a pending reply ack. For example, a delay of 300 with intelligent mode
            // and the flag clear gives 0.
            Int32 interval = 0;
            if (Configuration.Current.Radio.ChannelFreeAfterBusyDelay > 0)
            {
                // If Intelligent Busy mode is selected then we only wait if Reply Ack Request bit is set...
                if (iReplyAckPending || !Configuration.Current.Radio.ChannelBusyModeIntelligent)
                {
                    interval = Configuration.Current.Radio.ChannelFreeAfterBusyDelay;
                }
            }
            iAckWindowTimer.SetInterval(interval);
            iAckWindowTimer.Enabled = true;
        }

        private void StopBusyTimer()
        {
            iBusyTimer.Enabled = false;
        }

        private void StopAckWindowTimer()
        {
            iAckWindowTimer.Enabled = false;
        }

        private void BusyTimerExpired(Object aState)
        {
            // After ChannelBusyTimeout in RxData, moving to IgnoreBusy clears busy even though
            // activity may continue. An expiry arriving in any other state is ignored.
            Boolean busyState = false;
            lock (iStateLock)
            {
                if (iState == State.RxData)
                {
                    iLogger.Log("Channel busy timeout");
                    busyState = ChangeState(State.IgnoreBusy);
                }
            }

            if (busyState)
            {
                NotifyChannelBusyStateChange();
            }
        }

        private void AckWindowTimerExpired(Object aState)
        {
            // Closes the ack window: AckWindow goes to Idle and busy clears. In any other state,
            // activity has resumed and the expiry is ignored.
            Boolean busyState = false;
            lock (iStateLock)
            {
                if (iState == State.AckWindow)
                {
                    busyState = ChangeState(State.Idle);
                }
            }

            if (busyState)
            {
                NotifyChannelBusyStateChange();
            }
        }
    }
}
