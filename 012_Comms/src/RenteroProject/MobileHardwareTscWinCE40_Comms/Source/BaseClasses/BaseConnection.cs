using System;
using System.Threading;
using Zaltelio.Parameters;
using CommsPacket = global::Comms.Packet;
using Zaltelio.Comms.EventLog;

namespace Comms
{
    /// <summary>
    /// Allows us to listen to what's going on with a connection. Plays the observer pattern.
    /// </summary>
    public interface IBaseConnectionObserver
    {
        /// <summary>
        /// Called when an application level acknowledge is received from the connection.
        /// </summary>
        void OnAckReceived(BaseConnection aConnection);

        /// <summary>
        /// Called when we have application level data from the connection.
        /// </summary>
        void OnDataReceived(CommsPacket aPacket);

        /// <summary>
        /// Called just when a ping has been sent.
        /// </summary>
        void OnPingSent();

        /// <summary>
        /// Called when a ping ack has been received.
        /// </summary>
        void OnPingAckReceived();

        /// <summary>
        /// Called when a connection state changes.
        /// </summary>
        void OnConnectionStateChanged(byte aChannel, Zaltelio.Parameters.GprsConnectionState aState);

        /// <summary>
        /// All system messages are sent via (broadcast) to the observer
        /// </summary>
        void OnSystemDataReceived(Zaltelio.Parameters.Globals.CommsChannelType aChannelType);

        /// <summary>
        /// Called whenever the state engine needs to send an ack.
        /// All implementers of this interface need to be able to send 
        /// STACK/HACK etc form here.
        /// </summary>
        bool BuildAndSendAck(ref CommsPacket aPacket, BaseConnection aConnection);

        void UpdateChannelEndPoints(Zaltelio.Parameters.Registration.ChannelEndPoints aEndPoints);
    }

    /// <summary>
    /// Intended to broadcast information regarding data transmissions to interested 
    /// parties eg: Display components.
    /// </summary>
    public interface IChannelBusyObserver
    {
        /// <summary>
        /// Called when there is a state change with regard to whether we're busy or not.
        /// </summary>
        void OnChannelBusyStateChange(bool aBusy);
    }

    /// <summary>
    /// A link to the base: sends packets, sends acks, times retries (frozen while the channel is busy)
    /// and hands received packets to the observer.
    /// </summary>
    public abstract class BaseConnection : IChannelBusyObserver, IDisposable
    {
        protected IBaseConnectionObserver iObserver;
        protected RxPacketHandler iRxPacketHandler;
        protected int iChannelChangeDelayTime;
        protected bool iPreventNetDisconnect;

        private UInt16 iAckResponseTimeout;
        private FreezableTimer iRetryTimer = new FreezableTimer();
        private bool iChannelBusy;
        private int iLastTransmissionTime;
        private TransmitMessage iLastMessage;
        private byte iAttempt;

        protected BaseConnection(Globals.CommsChannelType aType, UInt16 aAckResponseTimeout, IBaseConnectionObserver aObserver)
        {
            iObserver = aObserver;
            iAckResponseTimeout = aAckResponseTimeout;
            iRxPacketHandler = new RxPacketHandler(aType, Configuration.Current.Identity.SystemId,
                Configuration.Current.Identity.MdtId, this, aObserver);
        }

        public bool PreventNetDisconnect
        {
            get { return iPreventNetDisconnect; }
            set { iPreventNetDisconnect = value; }
        }

        public int AckResponseTimeout
        {
            get { return iAckResponseTimeout; }
        }

        public abstract bool Start();
        public abstract void Stop(byte aRadioVoiceChannel);
        public abstract bool ChangeChannel(byte aChannel, Globals.ChannelChangeFlags aFlags, string aPhoneNumber);
        public abstract void HandlePinging(int aTickCount);
        protected abstract bool SendMessage(byte[] aMsg);

        public virtual void RadioVoiceVolumeChanged(int aLevel)
        {
        }

        /// <summary>
        /// The attempt number travels in the low bits of the attempts byte.
        /// </summary>
        public virtual int MaxSendRetries()
        {
            // The limit equals the mask, so the number of attempts never exceeds what the header
            // field can carry.
            return Globals.AttemptsMask;
        }

        public virtual void OnChannelEndPointsUpdated()
        {
        }

        public virtual void AckReceived()
        {
            iObserver.OnAckReceived(this);
        }

        public virtual void ReceivedData(Packet aPacket)
        {
            iObserver.OnDataReceived(aPacket);
        }

        /// <summary>
        /// Sends a message; a repeat of the last message carries its attempt number.
        /// </summary>
        public bool Send(TransmitMessage aMessage)
        {
            // A retry is decided by reference identity, not content. A new TransmitMessage with
            // identical bytes restarts the attempt count at 0.
            if (object.ReferenceEquals(aMessage, iLastMessage))
            {
                // iAttempt is a byte, but only the bits under AttemptsMask reach the packet, so
                // the header value wraps. For example, with a mask of 0x07, attempt 9 is written
                // as 1.
                iAttempt++;
            }
            else
            {
                iLastMessage = aMessage;
                iAttempt = 0;
            }

            byte[] packet = aMessage.Packet;
            // Only the AttemptsMask bits of byte 4 are replaced and the rest of that byte is kept.
            // The message's own buffer is changed in place, so it keeps the last attempt number.
            // The packet must be at least 5 bytes long.
            packet[4] = (byte)((packet[4] & ~Globals.AttemptsMask) | (iAttempt & Globals.AttemptsMask));

            // This is taken before sending, so ChannelChangeDelay measures from this send even
            // when SendMessage fails.
            iLastTransmissionTime = Environment.TickCount;
            return SendMessage(packet);
        }

        /// <summary>
        /// Sends an ack: a header with no data.
        /// </summary>
        public void SendAck(byte aControl)
        {
            CommsPacket ack = new CommsPacket();
            ack.header.sysId = Configuration.Current.Identity.SystemId;
            ack.header.mdtId = Configuration.Current.Identity.MdtId;
            ack.header.control = aControl;

            // The result is discarded. Acks leave iLastMessage and iAttempt untouched, so sending
            // an ack never restarts retry numbering.
            SendMessage(ack.ToByteArray());
        }

        public bool IsChannelBusy()
        {
            return iChannelBusy;
        }

        /// <summary>
        /// This is an explicit implementation, reachable only through an IChannelBusyObserver
        /// reference.
        /// </summary>
        void IChannelBusyObserver.OnChannelBusyStateChange(bool aBusy)
        {
            iChannelBusy = aBusy;
            // The busy flag and the freeze are set together, so time spent waiting for the channel
            // does not use up the retry timeout.
            iRetryTimer.Freeze(aBusy);
        }

        public void StartRetryTimeout(int aTimeout)
        {
            iRetryTimer.Start(aTimeout);
        }

        public bool RetryTimerExpired(int aTickCount)
        {
            return iRetryTimer.Expired(aTickCount);
        }

        /// <summary>
        /// While the channel is busy the first attempt waits for it to become free.
        /// </summary>
        /// <returns>true when a wait was started</returns>
        public bool StartFirstAttemptTimer()
        {
            if (iChannelBusy)
            {
                // This is started with zero, so the only delay is whatever the busy freeze adds.
                iRetryTimer.Start(0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Waits until the channel change delay has passed since the last transmission.
        /// </summary>
        protected void ChannelChangeDelay()
        {
            // Nothing has been sent yet, so there is nothing to wait for.
            if (iLastMessage != null)
            {
                // For example, a delay of 2000 with the last send 500 ticks ago sleeps 1500. The
                // int subtraction also stays correct when TickCount wraps past int.MaxValue.
                int wait = iChannelChangeDelayTime - (Environment.TickCount - iLastTransmissionTime);
                if (wait > 0)
                {
                    // This blocks the calling thread for the whole wait.
                    Thread.Sleep(wait);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Subclasses release their resources by overriding this.
        /// </summary>
        protected virtual void Dispose(bool aDisposing)
        {
        }
    }
}
