/*
 * Manages one pending request on the wait screen. It shows the screen, sends a message through a
 * caller-supplied delegate, and releases the busy state when the send fails, the wait is cancelled
 * or dismissed, or an ack or nak arrives for the stored source. The constructor stores itself in a
 * static field, so the static ReleaseAwaitResponseScreen can clear that state without a reference.
 * The timer is enabled only after a system ack that the interface reports as not final; when it
 * ticks, it reports a data timeout for the stored mode.
 */
using System;
using Zaltelio.Parameters;
using Zaltelio.OperatingSystems;

namespace Zaltelio.Taxi.Data
{
    internal class AwaitResponseManager: IDisposable
    {
        #region Fields

        /// <summary>
        /// Holds the most recently constructed instance; a later constructor overwrites it.
        /// </summary>
        private static AwaitResponseManager iInstance;

        private IUserInterface iUserInterface;
        private ZaltelioTimer iWaitTimer;
        /// <summary>
        /// Set by a successful show and cleared by a release; a second show while it is set returns
        /// false.
        /// </summary>
        private bool iInUse;
        private SendMessageDelegate iSendMessageDelegate;
        private AwaitDataMode iMode;
        private MessageSource iSource;

        #endregion

        #region Properties

        public bool InUse
        {
            get { return iInUse; }
        }

        #endregion

        #region Methods

        public AwaitResponseManager(IUserInterface aUserInterface)
        {
            iInstance = this;
            iUserInterface = aUserInterface;
            // The tick handler reports a timeout for whatever mode is stored when it fires.
            iWaitTimer = OpSystem.Current.CreateUiTimer(new EventHandler(OnWaitTimerTick), 5000);
        }

        public bool ShowAwaitResponseScreen(SendMessageDelegate aSendMessageDelegate, MessageSource aSource)
        {
            return ShowAwaitResponseScreen(aSendMessageDelegate, aSource, AwaitDataMode.None);
        }

        public bool ShowAwaitResponseScreen(SendMessageDelegate aSendMessageDelegate, MessageSource aSource, AwaitDataMode aMode)
        {
            if (iInUse)
            {
                return false;
            }

            iUserInterface.ShowAwaitResponse();
            // The state is stored before SendMessage because a failed send calls DoCancel, which
            // clears iInUse again.
            iInUse = true;
            iSendMessageDelegate = aSendMessageDelegate;
            iSource = aSource;
            iMode = aMode;
            SendMessage();

            // Returns false here when the send failed and the screen has already been released.
            return iInUse;
        }

        public void ResendMessage()
        {
            if(iInUse)
            {
                iUserInterface.ShowAwaitResponse();
                SendMessage();
            }
        }

        /// <summary>
        /// Handle Cancel AwaitResponse. Returns true if the user was able to cancel the Await.
        /// </summary>
        public bool Cancel()
        {
            if(iInUse)
            {
                DoCancel();
                return true;
            }
            return false;
        }

        public bool DismissAwaitResponseScreen(AwaitDataMode aMode)
        {
            // Closes only a wait opened with the same mode, so a dismissal for another mode leaves
            // it running.
            if(iInUse && iMode == aMode)
            {
                DoCancel();
                return true;
            }
            return false;            
        }

        public void HandleAckOrNak(bool aAck, MessageSource aSource)
        {
            // An ack or nak for a different source is ignored.
            if(iInUse && iSource == aSource)
            {
                if (aAck)
                {
                    if (iUserInterface.OnSystemAck(iMode, aSource))
                    {
                        // Actual Ack still missing -> wait for actual Ack
                        iWaitTimer.Enabled = true;
                    }
                    else
                    {
                        ReleaseAwaitResponseScreen();
                    }
                }
                else if(iUserInterface.OnSystemNak(TaxiDataSource.Current.GetActivationState(), aSource))
                {
                    DoCancel();
                }
            }            
        }

        void IDisposable.Dispose()
        {
            DisposeUtils.DisposeIfNotNull(ref iWaitTimer);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private

        private void SendMessage()
        {
            // With a null delegate nothing is sent and the screen stays up.
            if (iSendMessageDelegate != null && !iSendMessageDelegate(iSource))
            {
                DoCancel();
            }
        }

        private void DoCancel()
        {
            iUserInterface.HideAwaitResponse();
            ReleaseAwaitResponseScreen();
        }

        /// <summary>
        /// Unlike DoCancel, this does not hide the screen; it only clears the timer, delegate and
        /// busy flag.
        /// </summary>
        public static void ReleaseAwaitResponseScreen()
        {
            if (iInstance != null)
            {
                // Release the await response screen
                iInstance.iWaitTimer.Enabled = false;
                iInstance.iSendMessageDelegate = null;
                iInstance.iInUse = false;
            }
        }

        #endregion

        #region Events

        private void OnWaitTimerTick(object aSender, EventArgs aArgs)
        {
            // Disabled first, so each enable yields at most one timeout report.
            iWaitTimer.Enabled = false;
            iUserInterface.OnDataTimeout(iMode);
        }

        // This delegate method sends the message and returns false if failed.
        public delegate bool SendMessageDelegate(MessageSource aSource); 

        #endregion
    }
}
