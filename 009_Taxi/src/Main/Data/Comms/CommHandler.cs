/*
 * Runs a dedicated comms thread that sends queued outgoing messages one at a time over a list of
 * GPRS and/or radio connections. For each message it waits for an acknowledgement, retries after a
 * random back-off or a channel change, and finally reports ack or nak to TaxiDataSource on the UI
 * thread. Sending is gated by the activation state: while activation is pending, an Activate
 * message is sent in place of the queued one. The class is also the observer for its connections,
 * so it reassembles multi-packet data, sends acks and forwards received packets to the main
 * thread. The expected call order is constructor, InitGprs and/or InitRadio, Start, then Stop and
 * WaitUntilStopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Zaltelio.Debug;
using Zaltelio.Core.Threading;
using Zaltelio.Parameters;
using Zaltelio.Parameters.Registration;
using Zaltelio.UI.Controls;
using Comms;

using EndPointRequester = Comms.EndPointRequester;
using BaseConnection    = Comms.BaseConnection;
using AckDelegate       = System.Action<Comms.TransmitMessage, int>;

namespace Zaltelio.Taxi.Data.Comms
{
    /// <summary>
    /// The send state machine lives in iAwaitingAck, iAckReceived, iWaitingToRetry and iRetryCount,
    /// and is driven only by CommThreadProc. Callers on other threads reach it through the locked
    /// queue, the locked ConnectionIndex and flags such as iAbortTransmission.
    /// </summary>
    internal class CommHandler : IBaseConnectionObserver
    {
        /// <summary>
        /// Lower bound for the random number of retry slots. With NumRetrySlots = 4, Random.Next(1,
        /// 4) yields 1, 2 or 3, because the upper bound is exclusive.
        /// </summary>
        private const int RetryDelayMultiplier_Min = 1;

        /// <summary>
        /// The lock is needed because the comms thread, connection callbacks and main-thread
        /// ChangeChannel calls all read or write the index.
        /// </summary>
        public int ConnectionIndex
        {
            get
            {
                lock ( iConnectionIndexLock )
                {
                    return iConnectionIndex;
                }
            }
            set
            {
                lock ( iConnectionIndexLock )
                {
                    iConnectionIndex = value;
                }
            }
        }

        public bool Paused
        {
            get { return iPaused; }
            set { iPaused = value; }
        }

        /// <summary>
        /// Returns false when the index is past the end of the list, for example before any
        /// connection has been added.
        /// </summary>
        public bool Busy
        {
            get { return ( ConnectionIndex < iConnectionList.Count && iConnectionList[ConnectionIndex].IsChannelBusy() ); }
        }

        public ActivationState ActivationState
        {
            get { return iActivation.State; }
        }

        public byte BestGprsChannel
        {
            get { return iBestGprsDataChannel; }
            set { iBestGprsDataChannel = value; }
        }

        /// <summary>
        /// iCurrentChannel starts at 255 and iBestGprsDataChannel at 250, so this is true until a
        /// channel change to the best channel succeeds.
        /// </summary>
        public bool NotOnBestGprsChannel
        {
            get { return ( iCurrentChannel != iBestGprsDataChannel ); }
        }

        /// <summary>
        /// iConnectionIndex protected by iConnectionIndexLock
        /// </summary>
        private object                          iConnectionIndexLock   = new object();
        private List<BaseConnection>            iConnectionList        = null;
        private int                             iConnectionIndex       = 0;
        private EndPointRequester               iEndPointRequester     = null; 
        private Random                          iRandom                = new Random();

        private bool                            iStop                  = false;
        private bool                            iPaused                = false;
        /// <summary>
        /// Set when a message is taken for sending. It is cleared on ack, on final nak or on abort,
        /// and while it is set no new message is dequeued.
        /// </summary>
        private bool                            iAwaitingAck           = false;
        /// <summary>
        /// Set from a connection's thread by OnAckReceived and consumed on the next pass of
        /// CommThreadProc.
        /// </summary>
        private bool                            iAckReceived           = false;
        private int                             iRetryCount            = 0;
        private List<TransmitMessage>           iTransmitQueue         = null;
        /// <summary>
        /// Owned by the comms thread. It may be an internally built Activate message rather than a
        /// queued one.
        /// </summary>
        private TransmitMessage                 iCurrentMessage        = null;
        private ZaltelioThread                   iCommThread            = null;
        /// <summary>
        /// True while a deferred first attempt or a retry back-off is running. HandleRetries then
        /// resends once the connection's timer expires.
        /// </summary>
        private bool                            iWaitingToRetry        = false;
        private Activation                      iActivation            = new Activation();
        private MultiPacketReceiver             iMultiPacketReceiver   = new MultiPacketReceiver();

        private bool                            iAbortTransmission     = false;
        private object                          iTransmitQueueLockObject = new object();

        /// <summary>
        /// Channel defaults. InitGprs overwrites the best data and GSM voice channels with 251 when
        /// an external diagnostics connection is present.
        /// </summary>
        private byte                            iInitialChannel        = 255;
        private byte                            iCurrentChannel        = 255;
        private byte                            iBestGprsDataChannel   = 250;
        private byte                            iGsmVoiceChannel       = 250;
        private byte                            iRadioVoiceChannel     = 255;
        /// <summary>
        /// Environment.TickCount of the last send attempt. It is used for the ack timeout and for
        /// the latency logged with each ack.
        /// </summary>
        private int                             iTransmissionTime      = 0;
        /// <summary>
        /// Stays 0 when a send fails or there is no connection, so CheckNak declares a timeout as
        /// soon as any time has elapsed.
        /// </summary>
        private int                             iAckTimeout            = 0;
        /// <summary>
        /// Number of channels in the channel-change list. In list mode it bounds the retries
        /// allowed by AllowRetry.
        /// </summary>
        private int                             iChannelListCount      = 0;
        private DebugLogger                     iLogger                = new DebugLogger();

        /// <summary>
        /// Creates the thread without starting it. Connections are added afterwards by InitGprs and
        /// InitRadio, and all must be added before Start.
        /// </summary>
        public CommHandler( byte aInitialChannel )
        {
            iLogger.Open(VirtualFileSystem.FileSystem.Current.CommLogFile);
            iInitialChannel = aInitialChannel;
            iConnectionList  = new List<BaseConnection>();
            iTransmitQueue   = new List<TransmitMessage>();
            iCommThread      = new ZaltelioThread("Comms", CommThreadProc );
            iEndPointRequester = new EndPointRequester(this, iLogger);
        }

        /// <summary>
        /// With external diagnostics, two GPRS connections are added, on channels 251 (internal)
        /// and 252 (external), and 251 becomes both the best data and the GSM voice channel.
        /// Otherwise a single connection on channel 250 is added. List order decides which
        /// connection ChangeChannel tries first.
        /// </summary>
        public void InitGprs(Zaltelio.Comms.Ping.LocationCache aLocationCache, Zaltelio.Comms.Protocol.IGprsDiagnostics aInternalDiagnostics, Zaltelio.Comms.Protocol.IGprsDiagnostics aExternalDiagnostics)
        {
            Zaltelio.Devices.Device.Current.InitModem();
            // Runs after the modem is initialised, so the download mode is applied to the
            // initialised modem.
            SetDownloadMode();

            UInt16 GprsResponseTimeout = Configuration.Current.AckRetry.GprsAckResponseTimeout;
            if(aExternalDiagnostics != null)
            {
                iBestGprsDataChannel = 251;
                iGsmVoiceChannel = 251;
                iConnectionList.Add(new GprsBaseConnection(aLocationCache, GprsResponseTimeout, this, iEndPointRequester, new Zaltelio.Comms.Protocol.GprsContext(aInternalDiagnostics, 251)));
                iConnectionList.Add(new GprsBaseConnection(aLocationCache, GprsResponseTimeout, this, iEndPointRequester, new Zaltelio.Comms.Protocol.GprsContext(aExternalDiagnostics, 252)));
            }
            else
                iConnectionList.Add(new GprsBaseConnection(aLocationCache, GprsResponseTimeout, this, iEndPointRequester, new Zaltelio.Comms.Protocol.GprsContext(aInternalDiagnostics, 250)));
        }

        public void InitRadio(byte aInitialChannel)
        {
            // Keeps the radio's serial port out of GPS port handling before the radio connection
            // opens it.
            Devices.Device.Current.AddSerialPortToIgnoreForGps( Configuration.Current.Radio.ComPort );
            iConnectionList.Add( new RadioBaseConnection( aInitialChannel, Configuration.Current.AckRetry.RadioAckResponseTimeout, this ) );
        }

        /// <summary>
        /// Connections are started before the thread, so the ChangeChannel call at the top of
        /// CommThreadProc finds them running.
        /// </summary>
        public void Start()
        {
            for ( int i = 0; i < iConnectionList.Count; i++ )
            {
                iConnectionList[i].Start();
            }
            Zaltelio.Comms.Cradle.CradleController.Start();
            iCommThread.Start();
        }

        /// <summary>
        /// Only requests the stop. The thread finishes its current pass, leaves the loop and then
        /// stops each connection with the voice channel stored here.
        /// </summary>
        public void Stop(byte aRadioVoiceChannel)
        {
            Zaltelio.Comms.EventLog.EventLogger.Instance.Close();
            iRadioVoiceChannel  = aRadioVoiceChannel;
            iStop               = true;
        }

        /// <summary>
        /// Must follow Stop: the thread loop only ends once iStop is set, so Join would not return
        /// without it. Connections are disposed only after the thread has exited.
        /// </summary>
        public void WaitUntilStopped()
        {
            Zaltelio.Comms.EventLog.EventLogger.Instance.WaitUntilStopped();
            iCommThread.Join();

            for ( int i = 0; i < iConnectionList.Count; i++ )
            {
                ( ( IDisposable ) iConnectionList[i] ).Dispose();
            }
            iConnectionList.Clear();
        }

        /// <summary>
        /// Safe to call from any thread. Messages are taken from the front of the queue in the
        /// order added.
        /// </summary>
        public void Send( TransmitMessage aMessage )
        {
            iLogger.Log("Enqueue Message ( {0:X} )", (Byte)aMessage.MessageId);

            lock ( iTransmitQueueLockObject )
            {
                iTransmitQueue.Add( aMessage );
            }
        }

        /// <summary>
        /// Call when switching from taxi to taxi busy mode.
        /// </summary>
        public void CancelTransmit()
        {
            // Only sets a flag. The comms thread naks the current and all queued messages on its
            // next pass.
            iAbortTransmission = true;
        }

        /// <summary>
        /// Packets with fewer than two data bytes are ignored.
        /// </summary>
        public void HandleActivationResponse( Packet aPacket )
        {
            /// data[0] is the order in which the Ack was sent
            /// data[1] is the activation state
            if ( aPacket.data.Length > 1 )
            {
                Byte lMessage = aPacket.data[1];
                
                iActivation.HandleResponse(lMessage);
            }
        }

        /// <summary>
        /// Change to specified channel and set voice and data channels 
        /// according to the modem type. If the function can not change to
        /// the specified channel it will stay on the current channel.
        /// 
        /// Acks and data will be sent on the data channel unless the voice 
        /// channel is specified.
        /// </summary>
        /// <param name="aChannel">    Channel to change to </param>
        public void ChangeChannel( byte aChannel )
        {
            // Delegates with no flags and an empty phone number.
            ChangeChannel( aChannel, 0, string.Empty );
        }

        /// <summary>
        /// Tries connections round-robin starting at the current index. With three connections and
        /// the current index at 1, the order is 1, 2, 0. If none accepts, the index and
        /// iCurrentChannel stay unchanged, and with no connections the loop body never runs.
        /// </summary>
        public void ChangeChannel( byte aChannel, Globals.ChannelChangeFlags aFlags, string aPhoneNumber )
        {
            if ( 250 == aChannel )
            {
                // Channel 250 is mapped to the GSM voice channel when the Voice flag is set, else
                // to the best data channel. With a single GPRS connection both are 250, so the
                // channel passes through unchanged.
                aChannel = ( aFlags & Globals.ChannelChangeFlags.Voice ) != 0 ? iGsmVoiceChannel : iBestGprsDataChannel;
            }

            iLogger.Log( "Changing to channel {0}, flags = {1}", aChannel, ( int ) ( aFlags ) );

            /// Find connection that can change to the specified channel
            /// starting on the current connection.
            int i = 0;
            int lIndex = ConnectionIndex;
            while ( i++ < iConnectionList.Count )
            {
                if ( iConnectionList[lIndex].ChangeChannel( aChannel, aFlags, aPhoneNumber ) )
                {
                    iCurrentChannel = aChannel;
                    ConnectionIndex = lIndex;
                    break;
                }
                // Wraps back to the first connection after the last one.
                lIndex = ( lIndex + 1 ) % iConnectionList.Count;
            }
        }

        public void RadioVoiceVolumeChanged( int aLevel )
        {
            for ( int i = 0; i < iConnectionList.Count; i++ )
            {
                iConnectionList[i].RadioVoiceVolumeChanged( aLevel );
            }
        }

        public void SetPreventNetDisconnect( bool aPrevent )
        {
            iLogger.Log( "PreventNetDisconnect = {0}", aPrevent );
            for ( int i = 0; i < iConnectionList.Count; i++ )
            {
                iConnectionList[i].PreventNetDisconnect = aPrevent;
            }
        }

        /// <summary>
        /// Maps the configured mode to the value passed to the device. Settings 1, 3, 4 and 5 have
        /// explicit values, and any other setting, including 2, keeps the default 4096.
        /// </summary>
        private void SetDownloadMode()
        {
            int lDownloadMode = 4096;
            switch ( Configuration.Current.Comm.DownloadMode )
            {
                case 1:
                    lDownloadMode = 2048;
                    break;
                case 3:
                    lDownloadMode = 6144;
                    break;
                case 4:
                    lDownloadMode = 8192;
                    break;
                case 5:
                    lDownloadMode = 0;
                    break;
            }

            Devices.Device.Current.SetDownloadMode(lDownloadMode);
        }

        private void SendCurrentMessage()
        {
            int lIndex = ConnectionIndex;
            // Reset first so that a failed send, or a missing connection, leaves a zero timeout
            // and CheckNak moves straight to the retry/nak path.
            iAckTimeout = 0;
            if ( lIndex < iConnectionList.Count )
            {
                if ( iConnectionList[lIndex].Send( iCurrentMessage ) )
                    iAckTimeout = iConnectionList[lIndex].AckResponseTimeout;
                else
                    iLogger.Log( "SendCurrentMessage failed" );
            }
            iTransmissionTime = Environment.TickCount;
            // Logs the attempt number as iRetryCount + 1 even when the send failed.
            Zaltelio.Comms.EventLog.EventLogger.Instance.Log(new Zaltelio.Comms.EventLog.SystemTxEvent(iCurrentChannel, (Byte)(iRetryCount + 1), (UInt16)iCurrentMessage.Packet.Length, Zaltelio.Comms.EventLog.CategoryMap.FromTx(iCurrentMessage)));
        }
        
        /// <summary>
        /// Called on every pass, even while paused, so connection pinging continues during a pause.
        /// </summary>
        private void HandlePings( int aTickCount )
        {
            for ( int i = 0; i < iConnectionList.Count; i++ )
            {
                iConnectionList[i].HandlePinging(aTickCount);
            }
        }

        /// <summary>
        /// Naks the current message first, unless it is an internally built Activate, then every
        /// queued message in queue order. The queue is copied and cleared under the lock, and the
        /// naks are raised after it is released.
        /// </summary>
        private void AbortTransmission()
        {
            List<TransmitMessage> lFailedMessages = new List<TransmitMessage>();

            if ( iCurrentMessage != null )
            {
                if ( iCurrentMessage.MessageId != Globals.MobileToBaseMessage.Activate )
                {
                    lFailedMessages.Add( iCurrentMessage );
                }
                iCurrentMessage = null;
            }

            lock ( iTransmitQueueLockObject )
            {
                lFailedMessages.AddRange( iTransmitQueue );
                iTransmitQueue.Clear();
            }

            foreach ( TransmitMessage lTxMessage in lFailedMessages )
            {
                OnNak( lTxMessage );
            }
            // Note: Need to call OnNak outside the lock scope otherwise we can 
            // run into a deadlock situation with the main thread.

            iAwaitingAck = false;
        }

        /// <summary>
        /// Consumes at most one queued message per call. When activation is Pending the original
        /// stays queued and an Activate is sent in its place. In AwaitingResponse without a
        /// timeout, nothing is taken and iCurrentMessage stays null, so the loop polls again on the
        /// next pass.
        /// </summary>
        private void GetNextTxMessage()
        {
            TransmitMessage lFailedMessage = null;
            iCurrentMessage = null;
            lock ( iTransmitQueueLockObject )
            {
                if ( iTransmitQueue.Count > 0 )
                {
                    switch ( iActivation.State )
                    {
                        case ActivationState.Authorised:
                            /// just get next message
                            iCurrentMessage = iTransmitQueue[0];
                            iTransmitQueue.RemoveAt(0);
                            break;
                        case ActivationState.Pending:
                            /// Change current message to Activate message
                            iCurrentMessage = new TransmitMessage(Globals.MobileToBaseMessage.Activate,
                                                                  Configuration.Current.AckRetry.MessageRetries,
                                                                 (Byte)( TaxiDataSource.Current.BuildControlByte( true , false) ),
                                                                 Activation.BuildRequestMessage(),
                                                                 MessageSource.LTE_MNO
                                                                 );
                            break;
                        case ActivationState.AwaitingResponse:
                            if ( iActivation.ResponseTimedOut )
                            {
                                /// Not going to get a response so can not send the original message.
                                lFailedMessage = iTransmitQueue[0];
                                iTransmitQueue.RemoveAt(0);
                            }
                            break;
                        case ActivationState.NotAuthorised:
                        default:
                            /// Not going to get an activation response so can not send the original message.
                            lFailedMessage = iTransmitQueue[0];
                            iTransmitQueue.RemoveAt(0);
                            break;
                    }
                }
            }
            // Note: Need to call OnNak outside the lock scope otherwise we can 
            // run into a deadlock situation with the main thread.
            if ( lFailedMessage != null )
            {
                OnNak( lFailedMessage );
            }
        }

        private void HandleTransmissions()
        {
            // iCurrentMessage is null after this when the queue is empty or activation is still
            // awaiting a response.
            GetNextTxMessage();

            /// if no messages are on the queue, do nothing
            if ( null != iCurrentMessage )
            {
                iAwaitingAck    = true;
                iAckReceived    = false;
                iRetryCount     = 0;

                // The list count is rebuilt for each new message because AllowRetry uses it as the
                // attempt limit.
                if (Configuration.Current.ChannelChange.UsingList)
                {
                    iChannelListCount = TaxiDataSource.Current.BuildChannelChangeList();
                }

                // Change Channels if necessary and to send data if the data connection
                if (!TaxiDataSource.Current.ChangeChannelBeforeSend(iRetryCount) &&
                        Configuration.Current.Radio.ChannelBusyModeGated &&
                            (ConnectionIndex < iConnectionList.Count && iConnectionList[ConnectionIndex].StartFirstAttemptTimer()))
                {
                    iWaitingToRetry = true;
                    return;
                }
                iLogger.Log( "Send Message ( {0:X} )", (Byte)iCurrentMessage.MessageId );
                SendCurrentMessage();
            }
        }

        /// <summary>
        /// With no valid connection the message is sent immediately, and SendCurrentMessage then
        /// sets no ack timeout.
        /// </summary>
        private void HandleRetries(int aTickCount)
        {
            int lIndex = ConnectionIndex;
            if ( lIndex >= iConnectionList.Count || iConnectionList[lIndex].RetryTimerExpired(aTickCount) )
            {
                iWaitingToRetry = false;
                iLogger.Log( "Retry Send Message ( {0:X} )", (Byte)iCurrentMessage.MessageId );
                SendCurrentMessage();
            }
        }
        
        private void CheckNak( int aTickCount )
        {
            // The int subtraction wraps in the default unchecked context, so the elapsed time
            // stays correct across a TickCount wrap. For example, a message sent at tick 1000 with
            // a 5000 ms timeout is treated as timed out once the tick passes 6000.
            int lTimeElapse = aTickCount - iTransmissionTime;
            if ( lTimeElapse > iAckTimeout )
            {
                Zaltelio.Comms.EventLog.EventLogger.Instance.Log(new Zaltelio.Comms.EventLog.SystemNakEvent(iCurrentChannel, (Byte)(iRetryCount + 1), (UInt16)iCurrentMessage.Packet.Length));
                if ( !AllowRetry() )
                {
                    /// no more retries left - abort transmission
                    TransmitMessage lFailedMessage = iCurrentMessage;
                    // The queue is only inspected under the lock, and OnNak is raised after the
                    // lock is released.
                    lock ( iTransmitQueueLockObject )
                    {
                        /// Activation messages leave the original message on the queue, so fail that one
                        if ( iCurrentMessage.MessageId == Globals.MobileToBaseMessage.Activate && 
                             iTransmitQueue.Count > 0 )
                        {
                            lFailedMessage = iTransmitQueue[0];
                            iTransmitQueue.RemoveAt(0);
                        }
                    }
                    iAwaitingAck = false;
                    // Note: Need to call OnNak outside the lock scope otherwise we can 
                    // run into a deadlock situation with the main thread.
                    /// Trigger OnNak event
                    OnNak(lFailedMessage);
                }
                else
                {
                    /// Retry message - init retry and let waiting thread resend
                    iRetryCount++;
                    /// Backoff delay not required if changing channels
                    int lDelayMs = 0;
                    // ChangeChannelBeforeSend is asked with the new retry count. When it reports a
                    // channel change the delay stays 0.
                    if (!TaxiDataSource.Current.ChangeChannelBeforeSend(iRetryCount))
                        lDelayMs = GenerateRandomDelay();

                    // The index is valid here because AllowRetry returns true only when the index
                    // is inside the list.
                    iConnectionList[ConnectionIndex].StartRetryTimeout(lDelayMs);
                    iWaitingToRetry = true;
                }
            }
        }

        /// <summary>
        /// In list mode the limit comes from the channel list: with 3 channels, retries are allowed
        /// at counts 0 and 1, giving 3 attempts. Otherwise the smaller of the message's and the
        /// connection's limits applies: with 3 and 2, it allows 2 retries, so 3 sends.
        /// </summary>
        private bool AllowRetry()
        {
            int lIndex = ConnectionIndex;
            if ( lIndex < iConnectionList.Count )
            {
                if ( Configuration.Current.ChannelChange.UsingList )
                {
                    return iRetryCount < iChannelListCount - 1;
                }
                else
                {
                    return iRetryCount < iCurrentMessage.RetryAttempts && 
                           iRetryCount < iConnectionList[lIndex].MaxSendRetries();
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Delay = MinRetryDelay × slots. With MinRetryDelay 500 and 2 slots drawn, the delay is
        /// 1000 ms. A slot setting of 1 or less always gives one slot.
        /// </summary>
        private int GenerateRandomDelay()
        {
            int lMaxSlots    = Configuration.Current.AckRetry.NumRetrySlots;
            int lRandomSlots = (RetryDelayMultiplier_Min < lMaxSlots) ? 
                                iRandom.Next(RetryDelayMultiplier_Min, lMaxSlots) : 
                                RetryDelayMultiplier_Min;

            return Configuration.Current.AckRetry.MinRetryDelay * lRandomSlots;
        }

        /// <summary>
        /// Flag set on a non-broadcast packet starts auto plotting. Flag set on a broadcast packet
        /// changes nothing. Flag clear stops it, even on a broadcast packet.
        /// </summary>
        private void DetermineAutoplotState(Packet aPacket)
        {
            if ( (aPacket.header.control & (Byte)BaseToMobileControlFlags.ExpectAutoAck ) > 0 )
            {
                if (!aPacket.IsBroadcast())
                {
                    TaxiDataSource.Current.StartAutoPlotting();
                }
            }            
            else
            {
                TaxiDataSource.Current.StopAutoPlotting();
            }
        }

        /// <summary>
        /// Forces a channel change only for non-broadcast packets carrying the SendCommsOn flag.
        /// </summary>
        private void DetermineForceChannelChange(Packet aPacket)
        {
            if ((aPacket.header.control & (Byte)BaseToMobileControlFlags.SendCommsOn) > 0 && !aPacket.IsBroadcast())
            {
                TaxiDataSource.Current.ForceChannelChange();
            }
        }

        /// <summary>
        /// May be called on any thread
        /// </summary>
        /// <param name="aMessage"></param>
        /// <param name="aRetryCount"></param>
        private void OnAck( TransmitMessage aMessage , int aRetryCount )
        {
            // Invoke blocks the comms thread until the main thread has run the call. The call
            // re-enters this method on the main thread, where InvokeRequired is false.
            if ( Window.Synchroniser.InvokeRequired )
            {
                /// need to invoke onto main thread as this event writes to CommsData
                Window.Synchroniser.Invoke( ( AckDelegate ) OnAck, aMessage, aRetryCount );
            }
            else
            {
                iLogger.Log( "Received Ack ( {0:X} )", ( byte ) ( aMessage.MessageId ) );
                TaxiDataSource.Current.OnRxAckOrNak(aMessage.Source, true, aRetryCount);
            }
        }

        private void OnNak( TransmitMessage aMessage )
        {
            // Same marshalling as OnAck. Because the caller waits, callers raise this outside the
            // queue lock.
            if ( Window.Synchroniser.InvokeRequired )
            {
                /// need to invoke onto main thread as this event writes to CommsData
                Window.Synchroniser.Invoke( ( Action<TransmitMessage> ) OnNak, aMessage );
            }
            else
            {
                iLogger.Log( "Received Nak ( {0:X} )", (Byte)aMessage.MessageId );
                TaxiDataSource.Current.OnRxAckOrNak(aMessage.Source, false, 0);
            }
        }

        #region IBaseConnectionObserver Callbacks
        void IBaseConnectionObserver.OnAckReceived( BaseConnection aConnection )
        {
            // Acks from any connection other than the current one are ignored. The comms thread
            // sees the flag on its next pass.
            if ( object.ReferenceEquals( aConnection, iConnectionList[ConnectionIndex] ) )
            {
                iAckReceived = true;
            }
        }

        /// <summary>
        /// May be called on any thread
        /// </summary>
        /// <param name="aPacket"></param>
        void IBaseConnectionObserver.OnDataReceived( Packet aPacket )
        {
            // BeginInvoke does not wait, so the connection's receive thread is not held up by
            // main-thread work.
            if ( Window.Synchroniser.InvokeRequired )
            {
                /// need to invoke onto main thread as this event writes to CommsData
                Window.Synchroniser.BeginInvoke( ( Action<Packet> ) ( ( this as IBaseConnectionObserver ).OnDataReceived ), aPacket );
            }
            else
            {
                // The logged size is the data length plus 8.
                Zaltelio.Comms.EventLog.EventLogger.Instance.Log(new Zaltelio.Comms.EventLog.SystemRxEvent(iCurrentChannel, (UInt16)(aPacket.data.Length + 8), Zaltelio.Comms.EventLog.CategoryMap.FromRx(aPacket)));
                if ( aPacket.data.Length > 0 )
                {
                    iLogger.Log( "Received Data ( {0:X}, Len: {1} )", aPacket.data[0], aPacket.data.Length );
                }
                // The control-flag checks run before the packet is handed to TaxiDataSource.
                DetermineAutoplotState(aPacket);
                DetermineForceChannelChange(aPacket);
                TaxiDataSource.Current.OnRxMessage( aPacket );
            }
        }

        void IBaseConnectionObserver.OnPingSent()
        {
            iLogger.Log("PING: Sent");
        }

        /// <summary>
        /// A ping ack counts as contact with the base for the end-point requester.
        /// </summary>
        void IBaseConnectionObserver.OnPingAckReceived()
        {
            iLogger.Log("PING: Received Ack");

            iEndPointRequester.OnBaseContact();
        }
        
        void IBaseConnectionObserver.OnConnectionStateChanged(byte aChannel, GprsConnectionState aState)
        {
            iLogger.Log("Channel {0} Modem State: {1}", aChannel, aState);

            if (aState == GprsConnectionState.Connected)
            {
                iEndPointRequester.OnConnectionEstablished();
            }
        }


        /// <summary>
        /// May be called on any thread
        /// </summary>
        void IBaseConnectionObserver.OnSystemDataReceived(Globals.CommsChannelType aChannelType)
        {
            // Not marshalled to the main thread.
            TaxiDataSource.Current.DataReceived(aChannelType);
            iEndPointRequester.OnBaseContact();
        }

        /// <summary>
        /// The packet is passed by ref, so a reassembled message replaces the caller's data and
        /// length. Returns true for an invalid fragment (with no ack sent), for an incomplete
        /// multi-packet message, or for a repeated job message.
        /// </summary>
        bool IBaseConnectionObserver.BuildAndSendAck( ref Packet aPacket, BaseConnection aConnection )
        {
            bool lIsRepeatedMessage = false;

            // Check for multi-packet messages
            if ( 0xED == aPacket.data[0] )
            {
                //Ensure this is a valid packet
                if ( !iMultiPacketReceiver.IsValidPacket( aPacket.data ) )
                {
                    return true;
                }
                
                // Returns the whole message only when the final fragment arrives, otherwise null.
                byte[] lReassembledMessage = iMultiPacketReceiver.ProcessPacket( aPacket.data );
                
                // If reassembled message ready, assign to packet
                if ( lReassembledMessage != null )
                {
                    aPacket.header.length = ( ushort ) lReassembledMessage.Length;
                    aPacket.data = lReassembledMessage;
                }
                else
                {
                    // Fragment received, but multipacket message incomplete.
                    lIsRepeatedMessage = true;
                }
            }
            
            // This is a job message. Job messages only contain job sequence number
            // we don't have to consider which message source it has come
            // from.
            if ( 1 == aPacket.data[0] )
            {
                // Also applies when a reassembled multi-packet message starts with byte 1.
                lIsRepeatedMessage = TaxiDataSource.Current.IsJobMessageRepeated( aPacket );
            }

            byte lControlByte = TaxiDataSource.Current.BuildControlByte(false, false);
            // Every packet that reaches here is acked, including repeats and incomplete fragments,
            // so the base can move on to the next fragment.
            aConnection.SendAck( lControlByte );

            return lIsRepeatedMessage;
        }

        void IBaseConnectionObserver.UpdateChannelEndPoints(ChannelEndPoints aEndPoints)
        {
            // Invoke waits for the main thread, so the configuration is updated before this call
            // returns.
            if (Window.Synchroniser.InvokeRequired)
            {
                /// need to invoke onto main thread as this event writes to CommsData inside TaxiDataSource.OnRemoteHostChanged
                Window.Synchroniser.Invoke((Action<ChannelEndPoints>)((IBaseConnectionObserver)this).UpdateChannelEndPoints, aEndPoints);
            }
            else
            {
                // Connections are notified only when the configuration reports a change.
                if (Configuration.Current.Comm.UpdateChannelEndPoints(aEndPoints))
                {
                    TaxiDataSource.Current.OnRemoteHostChanged();

                    for (int i = 0; i < iConnectionList.Count; i++)
                    {
                        iConnectionList[i].OnChannelEndPointsUpdated();
                    }
                }
            }
        }
        #endregion IBaseConnectionObserver Callbacks
        
        /// <summary>
        /// Each pass does pings, then any pending abort, then exactly one of these: dequeue and
        /// send, handle an ack, wait out a retry, or check for a timeout. Then it sleeps 10 ms.
        /// Pausing stops only this send state machine.
        /// </summary>
        private void CommThreadProc()
        {
            // Selects the initial channel on this thread before the loop starts.
            ChangeChannel(iInitialChannel);

            while ( !iStop )
            {
                int lCurrentTicks = Environment.TickCount;
                
                HandlePings( lCurrentTicks );

                if ( iAbortTransmission )
                {
                    // Runs before the ack check, so a message aborted in this pass is never acked.
                    AbortTransmission();
                    iAbortTransmission = false;
                }

                if ( !Paused )
                {
                    if ( !iAwaitingAck )
                    {
                        /// Check for data to send.
                        HandleTransmissions();
                    }
                    else if ( iAckReceived )
                    {
                        // Logged latency is the current tick minus the time of the last send.
                        Zaltelio.Comms.EventLog.EventLogger.Instance.Log(new Zaltelio.Comms.EventLog.SystemAckEvent(iCurrentChannel, (Byte)(iRetryCount + 1), (UInt16)iCurrentMessage.Packet.Length, lCurrentTicks - iTransmissionTime));
                        /// Check if we got an activation response message.
                        if ( iCurrentMessage.MessageId == Globals.MobileToBaseMessage.Activate )
                        {
                            // Activation is updated before OnAck, so its state is already changed
                            // when the main thread handles the ack.
                            iActivation.OnAck();
                        }
                        /// Got Ack
                        OnAck( iCurrentMessage, iRetryCount );
                        iAwaitingAck = false;
                    }
                    else if ( iWaitingToRetry )
                    {
                        /// Check waiting period elapsed.
                        HandleRetries( lCurrentTicks );
                    }
                    else
                    {
                        /// Check for Timeout.
                        CheckNak( lCurrentTicks );
                    }
                }

                Thread.Sleep( 10 );
            }

            // Runs after the loop exits, so the connections are stopped before WaitUntilStopped's
            // Join returns.
            for ( int i = 0; i < iConnectionList.Count; i++ )
            {
                iConnectionList[i].Stop(iRadioVoiceChannel);
            }

            Zaltelio.Comms.Cradle.CradleController.Stop(true);
        }
    }
}
