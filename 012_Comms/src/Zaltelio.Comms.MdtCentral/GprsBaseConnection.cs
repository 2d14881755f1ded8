/*
 * Runs a base link over GPRS: packets go out as UDP through a UdpTransceiver while a modem
 * connection reports its state, and ping round trips decide whether the central can still be
 * reached. The base class calls HandlePinging with a tick count, and PingState decides the next
 * step: send a ping when due, or, if an ack is outstanding, retry, drop back to NACK_0, or switch
 * to another central endpoint. Incoming UDP is tested as a ping ack first and otherwise decoded
 * and passed on. Ping acks, and in some ping modes message acks or received data, all end in
 * PingAckReceived, which resets PingState and sets ACK_1. Setting the connection-state property
 * recomputes iModemConnected and notifies the logger, the context and the observer.
 */
using Zaltelio.Comms.EventLog;
using Zaltelio.Comms.Ping;
using Zaltelio.Comms.Protocol;
using Zaltelio.Devices.Modem;
using Zaltelio.Parameters;
using System;

namespace Comms
{
    public class GprsBaseConnection : BaseConnection, IModemConnectionObserver
    {
        private GprsContext iContext;
        private EndPointRequester iEndPointRequester;
        private PingBuilder iPingBuilder;
        private PingState iPingState = new PingState();
        private ModemConnection iModemConnection;

        // Connection status
        private object iConnectionStatusLock = new object();
        private GprsConnectionState iGprsConnectionStatus;
        private bool iInVoiceMode;
        /// <summary>
        /// Derived only in the GprsConnectionStatus setter; it is true for NACK_0 and ACK_1 and
        /// gates both sending and pinging.
        /// </summary>
        private bool iModemConnected;
        private CommsSecurity iTxSecurity;
        private CommsSecurity iRxSecurity;

        // Endpoints
        private UdpTransceiver iUdpTransceiver;
        /// <summary>
        /// Tick count from the last entry into NACK_0, later reported to the endpoint requester
        /// when the base is judged unreachable.
        /// </summary>
        private int iConnectionEstablishedTime;

        private GprsConnectionState GprsConnectionStatus
        {
            get
            {
                lock (iConnectionStatusLock)
                {
                    return iGprsConnectionStatus;
                }
            }
            set
            {
                lock (iConnectionStatusLock)
                {
                    // Repeated sets return early, so no duplicate event or notification is raised
                    // and the established time is not restamped.
                    if (value == iGprsConnectionStatus)
                        return;

                    iGprsConnectionStatus = value;

                    // We consider the modem to be connected whenever it's in auto mode (whether data mode or not since we're
                    // able to send data packets) and when it's in ping mode (since there are high signal periods without there
                    // being any traffic over UDP). PPP mode also generates high signals which are used to send UDP pings and 
                    // keep the GPRS connection open.
                    iModemConnected =
                        value == GprsConnectionState.NACK_0 ||
                        value == GprsConnectionState.ACK_1;

                    // Only a change into NACK_0 stamps the time; moving to ACK_1 keeps the earlier
                    // stamp.
                    if (value == GprsConnectionState.NACK_0)
                    {
                        iConnectionEstablishedTime = System.Environment.TickCount;
                    }
                }

                // These calls are made after the lock is released, so observers run without
                // holding iConnectionStatusLock.
                EventLogger.Instance.Log(new ModemStateChangeEvent(iContext.Channel, (byte)value));
                iContext.OnConnectionStateChanged(value);
                iObserver.OnConnectionStateChanged(iContext.Channel, value);
            }
        }

        private int ConnectionEstablishedTime
        {
            get
            {
                lock (iConnectionStatusLock)
                {
                    return iConnectionEstablishedTime;
                }
            }
        }

        public GprsBaseConnection(
            LocationCache aLocationCache,
            ushort aAckResponseTimeout,
            IBaseConnectionObserver aObserver,
            EndPointRequester aEndPointRequester,
            GprsContext aContext) : base(Globals.CommsChannelType.Gprs, aAckResponseTimeout, aObserver)
        {
            iContext = aContext;
            iEndPointRequester = aEndPointRequester;
            iUdpTransceiver = new UdpTransceiver();

            iTxSecurity = CommsSecurity.Create(Configuration.Current.Comm.SecurityLevel);
            iRxSecurity = CommsSecurity.Create(Configuration.Current.Comm.SecurityLevel);

            iUdpTransceiver.MessageReceived += MessageReceived;

            // The channel-change delay is the ack timeout plus 2000, so a 3000 ms timeout gives
            // 5000.
            iChannelChangeDelayTime = aAckResponseTimeout + 2000;

            iPingBuilder = new PingBuilder(aLocationCache);
            iModemConnection = ModemConnectionFactory.Create(this);
            iModemConnection.Initialise(aContext);
        }

        public override bool Start()
        {
            // If UDP fails to start, the base is reported unreachable at once, but the modem is
            // still started and the central address still published before false is returned.
            bool started = iUdpTransceiver.Start();
            if (!started)
            {
                iEndPointRequester.OnBaseUnreachable(System.Environment.TickCount);
            }

            iModemConnection.Start();
            iContext.OnCentralAddressChanged(iUdpTransceiver.CentralAddress);

            return started;
        }

        public override void Stop(byte aRadioVoiceChannel)
        {
            iModemConnection.Stop();
            iUdpTransceiver.Stop();
        }

        public override int MaxSendRetries()
        {
            return Configuration.Current.AckRetry.GprsMaxRetries;
        }

        public override bool ChangeChannel(byte aChannel, Globals.ChannelChangeFlags aFlags, String aPhoneNumber)
        {
            // A change succeeds only when the request is for this context's own channel.
            bool changed = aChannel == iContext.Channel;

            bool voiceMode =
                (aFlags & Globals.ChannelChangeFlags.Volume1) != 0;

            // A voice call starts only with the Volume1 flag on this channel; any other request
            // made while in voice mode ends the call.
            if (changed && voiceMode == true)
            {
                iModemConnection.StartVoiceCall(aPhoneNumber);
                iInVoiceMode = true;
            }
            else if (iInVoiceMode)
            {
                iModemConnection.EndVoiceCall();
                iInVoiceMode = false;
            }

            return changed;
        }

        /// <summary>
        /// While in voice mode every call marks the connection lost. Otherwise it branches on
        /// whether a ping ack is outstanding.
        /// </summary>
        public override void HandlePinging(int aTickCount)
        {
            // If we're in voice mode, always think the connection is lost.
            // This packet queuing will behave as if we are in TETRA mid-vocal.

            if (iInVoiceMode)
            {
                iPingState.LostConnection();
            }
            else if (iPingState.WaitingForPingAck)
            {
                HandleWaitingForPingAck(aTickCount);
            }
            else
            {
                HandleWaitingToSendPing(aTickCount);
            }
        }

        protected override bool SendMessage(byte[] aMsg)
        {
            // Messages are refused (false) unless the status is NACK_0 or ACK_1. Each one is
            // encoded with the transmit security and then prefixed with the four-byte system and
            // MDT id header.
            if (iModemConnected)
            {
                aMsg = PacketCoder.Encode(aMsg, iTxSecurity);
                return iUdpTransceiver.Send(iPingBuilder.AddBasicGprsHeader(aMsg));
            }
            return false;
        }

        protected void MessageReceived(byte[] aMsg)
        {
            // Ping acks are matched on the raw bytes and consumed here; only other messages go
            // through receive-side decoding.
            if (iPingBuilder.IsPingAck(aMsg))
            {
                PingAckReceived();
                return;
            }

            byte[] packet = PacketCoder.Decode(aMsg, iRxSecurity);
            iRxPacketHandler.Handle(packet);
        }

        /// <summary>
        /// In both transmit-ping-as-packet modes, an ack to a sent message counts as a ping ack,
        /// and the last-ping time is restamped so the next interval runs from now.
        /// </summary>
        public override void AckReceived()
        {
            // If we are in non-pushing GPRS mode we use the MDT sent ack signal to
            // indicate the connection has been restored.
            if (Configuration.Current.Ping.PingMode == Globals.PingMode.TransmitPingAsFirstPacket ||
                Configuration.Current.Ping.PingMode == Globals.PingMode.TransmitPingAsLastPacket)
            {
                PingAckReceived();
                iPingState.LastPingSendTime = System.Environment.TickCount;
            }

            base.AckReceived();
        }

        /// <summary>
        /// Only TransmitPingAsLastPacket treats incoming data as proof of a live link.
        /// </summary>
        public override void ReceivedData(Packet aPacket)
        {
            // If we are in complex GPRS mode we can use the MDT sent data signal to
            // indicate the connection has been restored.
            if (Configuration.Current.Ping.PingMode == Globals.PingMode.TransmitPingAsLastPacket)
            {
                PingAckReceived();
                iPingState.LastPingSendTime = System.Environment.TickCount;
            }

            base.ReceivedData(aPacket);
        }

        /// <summary>
        /// The new central address is republished, and the ping counters are cleared so retries
        /// start over against the new endpoints.
        /// </summary>
        public override void OnChannelEndPointsUpdated()
        {
            iUdpTransceiver.UpdateCentralConnections();
            iContext.OnCentralAddressChanged(iUdpTransceiver.CentralAddress);
            iPingState.Reset();
        }

        void IModemConnectionObserver.OnSimIndexChanged(int aSimIndex)
        {
            iUdpTransceiver.OnSimIndexChanged(aSimIndex);
            iContext.OnSimIndexChanged(aSimIndex);
        }

        void IModemConnectionObserver.OnConnectionStateChanged(GprsConnectionState aState)
        {
            GprsConnectionStatus = aState;
        }

        /// <summary>
        /// A ping is sent when no ack has come since the connection was lost, when the local
        /// endpoint changed, or when the time since the last ping reaches the smaller of two
        /// intervals. One is the builder's interval in ms, int.MaxValue until an ack supplies one;
        /// the other is SuccessPingInterval in seconds. For example, a last send at tick 10000 and
        /// a current tick of 70000 with SuccessPingInterval 60 gives 60000 &gt;= 60000, so a ping
        /// is sent.
        /// </summary>
        private void HandleWaitingToSendPing(int aTickCount)
        {
            if (iModemConnected)
            {
                bool noPingAckReceived = iPingState.WaitingForConnection;
                bool timeToSendPing =
                    aTickCount - iPingState.LastPingSendTime >= iPingBuilder.PingInterval ||
                    aTickCount - iPingState.LastPingSendTime >= Configuration.Current.Ping.SuccessPingInterval * 1000;

                bool localEndPointChanged = iUdpTransceiver.LocalEndPointChanged;

                if (noPingAckReceived || localEndPointChanged || timeToSendPing)
                {
                    if (noPingAckReceived)
                    {
                        // Flush the UDP response queue, we don't want to remember any messages received when using modem.
                        // E.g. incorrect/no simInfo and change profile sent by old base, that causes hangs after wake up.
                        iUdpTransceiver.OnModemConnected();
                    }

                    SendPingPacket(aTickCount);
                }
            }
            else
            {
                // Marking the connection lost makes the first tick after reconnection ping at once
                // and flush the UDP queue.
                iPingState.LostConnection();
            }
        }

        private void HandleWaitingForPingAck(int aTickCount)
        {
            // While an ack is outstanding, the action depends on the modem status; any state other
            // than NACK_0 or ACK_1 marks the connection lost.
            switch (GprsConnectionStatus)
            {
                case GprsConnectionState.NACK_0:
                    int pppTimeElapsed = aTickCount - iPingState.LastPingSendTime;

                    // In NACK_0 the wait is FailurePingInterval seconds. Then the code pings again
                    // while ReattemptToEnterDataMode allows it (two extra tries), or every time
                    // when iPreventNetDisconnect is set. Otherwise it recovers the connection and
                    // marks it lost.
                    if (pppTimeElapsed >= Configuration.Current.Ping.FailurePingInterval * 1000)
                    {
                        EventLogger.Instance.Log(new PingNakEvent(iContext.Channel));

                        // Did we fail to enter ACK_1 mode to push data over Internet?
                        if (iPingState.ReattemptToEnterDataMode() ||
                            iPreventNetDisconnect == true)
                        {
                            SendPingPacket(aTickCount);
                        }
                        else
                        {
                            RecoverConnection();
                            iPingState.LostConnection();
                        }
                    }
                    break;

                case GprsConnectionState.ACK_1:
                    int pingTimeElapsed = aTickCount - iPingState.LastPingSendTime;

                    // PingAckTimeout is compared directly against the tick difference, in ms.
                    // PingCount rises with each send, so with MaxPingRetries 3 the pings at counts
                    // 1, 2 and 3 are each followed by another. At count 4 the status drops to
                    // NACK_0, and later ticks take the failure-interval path above.
                    if (pingTimeElapsed > Configuration.Current.Ping.PingAckTimeout)
                    {
                        EventLogger.Instance.Log(new PingNakEvent(iContext.Channel));

                        if (iPingState.PingCount > Configuration.Current.Ping.MaxPingRetries)
                        {
                            GprsConnectionStatus = GprsConnectionState.NACK_0;
                        }
                        else
                        {
                            SendPingPacket(aTickCount);
                        }
                    }
                    break;

                default:
                    iPingState.LostConnection();
                    break;
            }
        }

        private void SendPingPacket(int aTickCount)
        {
            // The time is stamped before sending so timeouts measure from this ping. Clearing
            // LocalEndPointChanged stops the next tick from sending again at once.
            iPingState.LastPingSendTime = aTickCount;
            iUdpTransceiver.LocalEndPointChanged = false;

            byte[] msg = iPingBuilder.BuildPingPacket(iModemConnection.GetSubscriberIdentity());
            iUdpTransceiver.Send(msg);
            
            // Increment the ping counter and flag that we're waiting for a disconnect (if we don't get a ping ack)
            iPingState.IncrementPingCount();
            EventLogger.Instance.Log(new PingTxEvent(iContext.Channel));
            iObserver.OnPingSent();
        }
        
        private void PingAckReceived()
        {
            // Read before Reset clears it, so the ack time is logged only when a ping was
            // outstanding. Reset leaves LastPingSendTime unchanged, so the difference is measured
            // from the last send.
            bool wasWaitingForReply = iPingState.WaitingForPingAck;
            iPingState.Reset();
            iModemConnection.ResetConnectionFailCount();    // Reset after the connection has been proven to have good coverage
            iUdpTransceiver.SetGoodCentralConnection();

            if (wasWaitingForReply)
            {
                int pingAckTime = System.Environment.TickCount - iPingState.LastPingSendTime;
                EventLogger.Instance.Log(new PingAckEvent(iContext.Channel, pingAckTime));
            }
            
            // Setting ACK_1 also marks the modem connected, which lets SendMessage transmit.
            GprsConnectionStatus = GprsConnectionState.ACK_1;
            iObserver.OnPingAckReceived();
        }

        private void RecoverConnection()
        {
            if (iModemConnected)
            {
                // Switching the central address is always published, but the modem is reset and
                // the base reported unreachable only when a new connection should be tried and the
                // requester allows a disconnect.
                bool tryNewConnection = iUdpTransceiver.SwitchCentralConnection();

                iContext.OnCentralAddressChanged(iUdpTransceiver.CentralAddress);

                if (tryNewConnection && iEndPointRequester.CanDisconnect)
                {
                    iModemConnection.ResetConnection();
                    iEndPointRequester.OnBaseUnreachable(ConnectionEstablishedTime);
                }
            }
        }

        /// <summary>
        /// Per-sequence ping bookkeeping guarded by its own lock. IncrementPingCount moves it from
        /// waiting-for-connection to waiting-for-ack, LostConnection moves it back, and Reset
        /// clears the ack wait and counters but leaves the connection flag and last send time.
        /// </summary>
        private class PingState
        {
            // Sometimes MDTs are unable to enter data mode, this causes ping ACKs not to be sent.
            // Disconnecting an re-dialling causes the MDT to be less fussy, so limit attempts.
            private const int MaxAttemptsToEnterDataMode = 3;

            private bool iWaitingForPingAck;
            /// <summary>
            /// Starts true so that the first tick with the modem connected pings immediately and
            /// flushes the UDP queue.
            /// </summary>
            private bool iWaitingForConnection = true;
            private int iLastPingSendTime;
            private int iPingCounter;
            private int iAttemptsToEnterDataMode;
            private object iLock = new object();

            public bool WaitingForPingAck { get { return iWaitingForPingAck; } }

            public bool WaitingForConnection { get { return iWaitingForConnection; } }

            public int LastPingSendTime
            {
                get
                {
                    lock (iLock)
                    {
                        return iLastPingSendTime;
                    }
                }

                set
                {
                    lock (iLock)
                    {
                        iLastPingSendTime = value;
                    }
                }
            }

            public int PingCount
            {
                get
                {
                    lock (iLock)
                    {
                        return iPingCounter;
                    }
                }
            }

            public void IncrementPingCount()
            {
                lock (iLock)
                {
                    iPingCounter++;
                    iWaitingForPingAck = true;
                    iWaitingForConnection = false;
                }
            }

            public void Reset()
            {
                lock (iLock)
                {
                    // Clear ready for next ping sequence
                    iPingCounter = 0;
                    iAttemptsToEnterDataMode = 0;
                    iWaitingForPingAck = false;
                }
            }

            public bool ReattemptToEnterDataMode()
            {
                lock (iLock)
                {
                    // The first two calls after a Reset or LostConnection return true; the third
                    // and later calls return false.
                    if (++iAttemptsToEnterDataMode < 3)
                    {
                        return true;
                    }
                }

                return false;
            }

            public void LostConnection()
            {
                lock (iLock)
                {
                    iWaitingForConnection = true;
                    iWaitingForPingAck = false;
                    iAttemptsToEnterDataMode = 0;
                }
            }
        }
    }
}
