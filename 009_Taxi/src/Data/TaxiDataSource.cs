using System;
using System.IO;
using Comms;
using Zaltelio.Comms.EventLog;
using Zaltelio.Comms.Ping;
using Zaltelio.Core;
using Zaltelio.Core.Bluetooth;
using Zaltelio.Core.Data;
using Zaltelio.Core.Sound;
using Zaltelio.Core.Threading;
using Zaltelio.Devices;
using Zaltelio.Devices.Bluetooth;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using static Zaltelio.Parameters.Globals;
using Zaltelio.Taxi.Application;
using Zaltelio.Taxi.Data.Comms;
using Zaltelio.Taxi.Data.Voice;
using Zaltelio.Taxi.Data.Diagnostics;
using static Zaltelio.UI.Controls.Window;

namespace Zaltelio.Taxi.Data
{
    public partial class TaxiDataSource : TaxiLogic, IEventInitialiser
    {
        public event SimpleAction RemoteHostChanged;

        // Communications

        public bool ConnectedOnGprs
        {
            get { return iConnectedOnGprs; }
        }

        internal GprsDiagnosticsDataSource GprsDiagnostics
        {
            get { return iGprsDiagnostics; }
        }

        internal GprsDiagnosticsDataSource ExternalGprsDiagnostics
        {
            get { return iExternalGprsDiagnostics; }
        }

        internal RadioDiagnosticsDataSource RadioDiagnostics
        {
            get { return iRadioDiagnostics; }
        }

        // Data Received via comms handler
        /// <summary>
        /// Use this function to transmit a message to base, message will be appended with controlByte and optional GPS position.
        /// </summary>
        /// <param name="aMessage">Message to send</param>
        /// <param name="aExpectsAck">Boolean to flag whether or not the mobile will wait for an Ack/Nak for this message</param>
        /// <param name="aGpsAttached">GPS is sent with certain messages to help radio compatibility</param>
        /// <param name="aData">Parameters for the message</param>
        /// <param name="aRetryAttempts">Indicates the maximum repeat attempts for this message.  If a repeat attempt is made, this information is attached to the message so that the base station still recognises it</param>
        /// <param name="aSource">Marks the source of this message.  Used in the Ack/Nak logic</param>
        public void TransmitMessage(MobileToBaseMessage aMessage, bool aExpectsAck, bool aGpsAttached, byte[] aData, byte aRetryAttempts, MessageSource aSource)
        {
            // The control byte is rebuilt for each message, so its off-air, start-up and status
            // bits reflect the state at the time of sending. aGpsAttached must match whether aData
            // really ends with a position written by AttachGps.
            byte aControlByte = BuildControlByte(true, aGpsAttached);

            if (MdtStatus.Instance.ExternalCardPaymentTaken)
            {
                // The top bit of the retry byte flags that an external card payment was taken.
                // Retry counts must stay below 0x80, or a count of 128 or more already has this
                // bit set and the flag cannot be told apart from the count.
                aRetryAttempts |= 0x80;
            }

            TransmitMessage aTxmitMessage = new TransmitMessage(aMessage, aRetryAttempts, aControlByte, aData, aSource);
            iCommHandler.Send(aTxmitMessage);

            // The message is counted once it is handed to the comm handler, not when it is
            // acknowledged.
            TxStats_MessageSent();
        }

        public byte[] AttachGps(byte[] aData)
        {
            using (MemoryStream aStream = new MemoryStream())
            {
                using (BinaryWriter aWriter = new BinaryWriter(aStream))
                {
                    // Write the incoming data, append the GPS data
                    if (aData != null && aData.Length > 0)
                    {
                        aWriter.Write(aData, 0, aData.Length);
                    }
                    // The lock is held only while the position is written, so the position cannot
                    // be replaced partway through serialisation.
                    lock (iCurrentGpsAutoplotPosLock)
                    {
                        iCurrentGpsAutoplotPos.Write(aWriter);
                    }

                    return aStream.ToArray();
                }
            }
        }

        public byte[] AttachDeviceStamp(byte[] aData)
        {
            uint aDeviceStamp = DeviceSecurity.Current.DeviceStamp;

            byte[] aStampArray = new byte[4];
            // The stamp is written big-endian, most significant byte first. For example,
            // 0x12345678 becomes 12 34 56 78 and is always placed after any existing data.
            aStampArray[0] = (byte)(aDeviceStamp >> 24);
            aStampArray[1] = (byte)(aDeviceStamp >> 16);
            aStampArray[2] = (byte)(aDeviceStamp >> 8);
            aStampArray[3] = (byte)(aDeviceStamp >> 0);
            // Null data returns only the four stamp bytes. An empty array also gives a new
            // four-byte array, because 0 + 4 bytes are allocated and nothing is copied.
            if (aData == null)
            {
                return aStampArray;
            }
            else
            {
                byte[] aNewArray = new byte[aData.Length + 4];
                aData.CopyTo(aNewArray, 0);
                aStampArray.CopyTo(aNewArray, aData.Length);
                return aNewArray;
            }
        }

        public void ReTransmit(bool aResend)
        {
            if (aResend)
            {
                iAwaitResponseManager.ResendMessage();
            }
            else
            {
                // User cancelled the retransmit. This has reached the limit for retries so
                // we will never re-send it.
                AwaitResponseManager.ReleaseAwaitResponseScreen();

                // Clear the idle fare recalculation in progress flag.
                iFareCalculationStarting = false;
                iDownloadMeterToHire = false;
                OnTariffQueryComplete(false);
            }
        }

        public void CancelTransmit()
        {
            // Check if there's currently a message waiting for a response and the user
            // chose to cancel the resend.
            if (iAwaitResponseManager.Cancel())
            {
                // The comm handler is only cancelled when the await-response manager actually had
                // a message to cancel.
                iCommHandler.CancelTransmit();
            }
        }

        public ActivationState GetActivationState()
        {
            return iCommHandler.ActivationState;
        }

        public void OnRxMessage(Packet aPacket)
        {
            // switch statement used for optimisation
            switch ((BaseToMobileMessage)aPacket.data[0])
            {
                // The first data byte is the message type. Types not listed here are dropped
                // without any handling.
                case BaseToMobileMessage.JobMessage:
                    CommHandler_JobMessageReceived(aPacket);
                    break;

                case BaseToMobileMessage.UrgentMessage:
                    CommHandler_UrgentMessageHandler(aPacket);
                    break;

                case BaseToMobileMessage.RequestGps:
                    CommHandler_GpsRequestHandler(aPacket);
                    break;

                case BaseToMobileMessage.ZoneInfoColumn:
                    CommHandler_ZoneInfoColumnHandler(aPacket);
                    break;

                case BaseToMobileMessage.RequestVoice:
                    CommHandler_VoiceRequestHandler(aPacket);
                    break;

                case BaseToMobileMessage.LoggedOff:
                    CommHandler_LoggedOffReceived(aPacket);
                    break;

                case BaseToMobileMessage.NewStatus:
                case BaseToMobileMessage.DefinedNewStatus:
                    CommHandler_NewStatusReceived(aPacket);
                    break;

                case BaseToMobileMessage.CancelUserEnquiryCommand:
                    OnCancelUserEnquiryReceived(aPacket);
                    break;

                case BaseToMobileMessage.UserEnquiryCommand:
                    OnUserEnquiryReceived(aPacket);
                    break;

                case BaseToMobileMessage.GpsPasswordResponse:
                case BaseToMobileMessage.RrpPasswordResponse:
                    CommHandler_RrpRequestHandler(aPacket);
                    break;

                case BaseToMobileMessage.RemoteUpdateRequest:
                    CommHandler_RemoteUpdateRequestHandler(aPacket);
                    break;

                case BaseToMobileMessage.DriverMessageUpdate:
                    CommHandler_DriverMessageUpdateReceived(aPacket);
                    break;

                case BaseToMobileMessage.DriverMessageDelete:
                    CommHandler_DriverMessageDeleteReceived(aPacket);
                    break;

                case BaseToMobileMessage.LoginResponse:
                    CommHandler_LoginPinRequested(aPacket);
                    break;
                case BaseToMobileMessage.FormRequest:
                    CommHandler_FormRequestHandler(aPacket);
                    break;

                case BaseToMobileMessage.UserMessageWithHashCode:
                case BaseToMobileMessage.UserMessageNoHashCode:
                    CommHandler_UserMessageReceived(aPacket);
                    break;
                case BaseToMobileMessage.NewStatusPositionMaybe:
                case BaseToMobileMessage.NewStatusPositionYes:
                case BaseToMobileMessage.DefinedNewStatusPositionMaybe:
                case BaseToMobileMessage.DefinedNewStatusPositionYes:
                    CommHandler_StatusPositionMessageHandler(aPacket);
                    break;
                case BaseToMobileMessage.NewStatusExtended:
                case BaseToMobileMessage.NewStatusPositionExtended:
                case BaseToMobileMessage.DefinedNewStatusExtended:
                case BaseToMobileMessage.DefinedNewStatusPositionExtended:
                    CommHandler_ExtendedStatusMessageReceived(aPacket);
                    break;
                case BaseToMobileMessage.Notification:
                    OnNotificationReceived(aPacket);
                    break;

                case BaseToMobileMessage.FareUpdate:
                    OnFareUpdateReceived(aPacket);
                    break;

                case BaseToMobileMessage.InfoRequest:
                    CommHandler_PassengerInfoHandler(aPacket);
                    break;

                case BaseToMobileMessage.EmergencyIndicator:
                    CommHandler_EmergencyHandler(aPacket);
                    break;

                case BaseToMobileMessage.BidJobData:
                    CommHandler_BidJobListHandler(aPacket);
                    break;

                case BaseToMobileMessage.ShortStatusMessage:
                case BaseToMobileMessage.DefinedShortStatusMessage:
                    CommHandler_ShortStatusMessageReceived(aPacket);
                    break;

                case BaseToMobileMessage.ZonePageUpdate:
                    CommHandler_ZonePageUpdateHandler(aPacket);
                    break;

                case BaseToMobileMessage.MeterClass:
                    CommHandler_MeterClassHandler(aPacket);
                    break;

                case BaseToMobileMessage.MeterTimetable:
                    CommHandler_MeterTimetableHandler(aPacket);
                    break;

                case BaseToMobileMessage.MeterTariff:
                    CommHandler_MeterTariffHandler(aPacket);
                    break;

                case BaseToMobileMessage.ChangeTariff:
                    CommHandler_ChangeTariffHandler(aPacket);
                    break;

                case BaseToMobileMessage.ZoneUpdate:
                    CommHandler_ZoneUpdateHandler(aPacket);
                    break;

                case BaseToMobileMessage.QueuePositionUpdate:
                    CommHandler_QueuePositionUpdateHandler(aPacket);
                    break;

                case BaseToMobileMessage.EnableMeter:
                    CommHandler_EnableMeterHandler(aPacket);
                    break;

                case BaseToMobileMessage.StartUpInfo:
                    CommHandler_StartUpInfoHandler(aPacket);
                    break;

                case BaseToMobileMessage.ActivationHello:
                case BaseToMobileMessage.ActivationChallenge:
                case BaseToMobileMessage.ActivationSuccessCode:
                    // Activation traffic bypasses the application handlers and goes straight back
                    // to the comm handler.
                    iCommHandler.HandleActivationResponse(aPacket);
                    break;

                case BaseToMobileMessage.ArrivedAtPickup:
                    OnArrivedAtPickupReceived(aPacket);
                    break;
                case BaseToMobileMessage.PaymentRequired:
                    OnPaymentRequiredReceived(aPacket);
                    break;

                case BaseToMobileMessage.ChipAndPinMessage:
                    CommHandler_ChipAndPinMessageHandler(aPacket);
                    break;

                case BaseToMobileMessage.CreditCardAvailable:
                case BaseToMobileMessage.CreditCardUnavailable:
                    CommHandler_CreditCardMessageHandler(aPacket);
                    break;
            }
        }

        public void OnRxAckOrNak(MessageSource aSource, bool aAck, int aRetryCount)
        {
            // Tell the transmit counters that we received an ack or nak 
            if (aAck)
            {
                TxStats_AckReceived(aRetryCount);
            }
            else
            {
                // A NAK tells the channel changer first, which may lead to a channel change before
                // the next send. The channel changer may be null here, hence the check.
                if (iRadioChannelChanger != null)
                {
                    iRadioChannelChanger.ReceivedNak();
                }
                TxStats_NakReceived();
            }

            // All acks get handled here
            iAwaitResponseManager.HandleAckOrNak(aAck, aSource);

            // Source-specific handlers run after the await-response manager has processed the ack
            // or NAK. Sources not listed get only the shared handling.
            switch (aSource)
            {
                case MessageSource.AutoPlot:
                    iAutoPlotHandler.AckOrNakReceived();
                    break;

                case MessageSource.Command:
                    OnCommandPlotAckorNak(aSource, aAck);
                    break;

                case MessageSource.Panic:
                    OnPanicAckorNak(aAck);
                    break;

                case MessageSource.CreditCard:
                    OnCreditCardAckorNak(aAck);
                    break;

                case MessageSource.MeterState:
                    OnMeterStateAckorNak(aAck);
                    break;
                
                case MessageSource.RejectJob:
                    OnRejectJobAckorNak(aAck);
                    break;

                case MessageSource.DriverMessage:
                    OnDriverMessageAckOrNak(aAck);
                    break;
            }
        }

        public void OnRemoteHostChanged()
        {
            // Save the new configuration
            SaveParameters(Configuration.Current);

            // Force disconnect/reconnect on current channel
            if (RemoteHostChanged != null)
            {
                // The parameters are saved before listeners run, so a reconnect triggered by the
                // event reads the new host.
                RemoteHostChanged();
            }
        }

        public byte BuildControlByte(bool aExpectsAck, bool aGpsAttached)
        {
            byte aControlByte = 0;

            if (aExpectsAck)
            {
                // Expects ack
                aControlByte |= 0x01;
            }

            // The off-air bit is set while meter emulation is on or the meter is active. It is
            // also set when jobs are to be rejected without external power and the device is
            // running without it.
            if (iMeterEmulationOn || MeterActive || 
                (Configuration.Current.Job.RejectJobIfNoExternalPower && !Device.Current.OnExternalPower()))
            {
                // Off air
                aControlByte |= 0x02;
            }

            // The start-up info request bit is set on every outgoing message until start-up info
            // has been received.
            if (!iReceivedStartUpInfo)
            {
                // Start up info request
                aControlByte |= 0x10;
            }

            if (aGpsAttached)
            {
                // GPS attached
                aControlByte |= 0x04;
            }

            if (FullStatusNeeded)
            {
                // Full status needed
                aControlByte |= 0x08;
            }

            // The top three bits (0x20, 0x40, 0x80) carry the job status, and the low five bits
            // are the flags set above. Any part of JobStatus below 0x20 is dropped. For example,
            // JobStatus 0x47 with ack expected and GPS attached gives 0x40 | 0x01 | 0x04 = 0x45.
            aControlByte |= (byte)((int)JobStatus & 0xE0);

            return aControlByte;
        }

        private void CreateCommHandler()
        {
            if (DeviceSecurity.Current.CommsLoggingEnabled)
            {
                string aPath = Device.Current.GetRemovableStorageRootFolder();
                Zaltelio.Comms.EventLog.EventLogger.Instance.Open(aPath, this);
            }

            // The comm handler must exist before InitRadio and SendPowerOnMessage, because the
            // power-on message is sent through it.
            iCommHandler = new CommHandler(iRadioChannelChanger.CurrentChannel);

            if (ConfigurationValidToRead)
            {
                if (Zaltelio.Parameters.Configuration.Current.Comm.UsingRadio 
                    && Zaltelio.Parameters.Configuration.Current.Radio.Enabled)
                {
                    iCommHandler.InitRadio(iRadioChannelChanger.FirstRadioChannel);
                    SendPowerOnMessage();
                }

                if (Device.Current.GprsCapable && Zaltelio.Parameters.Configuration.Current.Comm.UsingGprs)
                {
                    if (Zaltelio.Parameters.Configuration.Current.Comm.EnableGpsTracking)
                    {
                        // The location cache is only created when tracking is enabled. Otherwise
                        // iLocationCache is passed on as it already stands.
                        iLocationCache = new LocationCache();
                    }
                    iCommHandler.InitGprs(iLocationCache, iGprsDiagnostics, iExternalGprsDiagnostics);
                }
            }

            // Update the voice speaker volumnes when creating a new comm handler, this will
            // set the initial speaker volumes when the application first starts and will reset
            // the volumne when a valid config is loaded.
            RadioVoiceVolumeChanged(Volumes.Current.GetVolumeLevel(VolumeType.RadioSpeaker));
            GsmVoiceVolumeChanged(Volumes.Current.GetVolumeLevel(VolumeType.GprsSpeaker));

            // Auto-plotting is started even when the configuration is not valid to read.
            StartAutoPlotting();
        }

        private void SendPowerOnMessage()
        {
            if (!iSentPowerOn)
            {
                // The flag is set even when SendPowerOn is off. Power-on is therefore considered
                // at most once per instance, even though CreateCommHandler can run again when a
                // valid configuration is loaded.
                iSentPowerOn = true;

                if (Zaltelio.Parameters.Configuration.Current.Misc.SendPowerOn)
                {
                    TransmitMessage(MobileToBaseMessage.PowerOn, true, false, null,
                       Zaltelio.Parameters.Configuration.Current.Command.CommandRetries, MessageSource.None);
                }
            }
        }

        /// <summary>
        /// Unlike power-on, this has no once-only guard, so every call may transmit.
        /// </summary>
        private void SendPowerOffMessage()
        {
            if (Zaltelio.Parameters.Configuration.Current.Misc.SendPowerOff)
            {
                TransmitMessage(MobileToBaseMessage.PowerOff, true, false, null, 
                    Zaltelio.Parameters.Configuration.Current.Command.CommandRetries, MessageSource.None);
            }
        }

        private void CommHandler_RemoteUpdateRequestHandler(Packet aPacket)
        {
            // A packet carrying only the type byte is ignored. Of the action values, only 0
            // triggers an update check.
            if (aPacket.header.length > 1)
            {
                byte aAction = aPacket.data[1];
                if (aAction == 0)
                {
                    iRemoteUpdateHandler.OnCheckRequested();
                }
            }
        }

        private void OnNotificationReceived(Packet aPacket)
        {
            // This checks the data array length, not the header length, before reading the
            // notification byte.
            if (aPacket.data.Length > 1)
            {
                iUserInterface.OnNotification(aPacket.data[1]);
            }
        }

        // Bluetooth

        private void Bluetooth_SearchComplete(bool aSuccess)
        {
            // Bluetooth callbacks arrive on other threads. Each one re-invokes itself through the
            // Synchroniser so the UI and handlers are only touched on its thread. The cast to a
            // concrete delegate type is needed because a method group has no implicit conversion
            // to Delegate.
            if (Synchroniser.InvokeRequired)
            {
                Synchroniser.Invoke((BluetoothHandler.OnSearchCompleteDelegate)Bluetooth_SearchComplete, aSuccess);
            }
            else
            {
                if (BluetoothScanComplete != null)
                {
                    BluetoothScanComplete();
                }
            }
        }

        private void OnBluetoothDeviceConnectionComplete(bool aSuccess, BluetoothPort.BluetoothDeviceType aType)
        {
            if (Synchroniser.InvokeRequired)
            {
                Synchroniser.Invoke((BluetoothThread.ConnectionCompleteDelegate)OnBluetoothDeviceConnectionComplete,
                    aSuccess, aType);
            }
            else
            {
                iUserInterface.OnBluetoothConnectionComplete(aSuccess, aType);

                if (aSuccess)
                {
                    // Save the devices in the database
                    SaveBluetoothDevices();
                }
                else
                {
                    KillBluetoothConnection(aType);
                }
            }
        }

        private void BluetoothHeadset_HeadsetAnswered()
        {
            if (Synchroniser.InvokeRequired)
            {
                Synchroniser.Invoke((BluetoothHeadset.OnHeadsetAnsweredDelegate)BluetoothHeadset_HeadsetAnswered);
            }
            else
            {
                HeadsetAcceptJob();

                BluetoothHeadsetTestScreen aPopUp = 
                    (BluetoothHeadsetTestScreen)iWindowManager.GetPopUpIfPoppedUp("BluetoothHeadsetTestScreen");

                // The test popup is only told about the answer when it is currently shown.
                if (aPopUp != null)
                {
                    aPopUp.Answered();
                }
            }
        }

        private void BluetoothGpsReceiver_ReceivedData(string aData)
        {
            if (Synchroniser.InvokeRequired)
            {
                Synchroniser.Invoke((BluetoothGpsReceiver.OnReceivedDataDelegate)BluetoothGpsReceiver_ReceivedData, aData);
            }
            else
            {
                iExternalGpsReader.AddBluetoothGpsData(aData);

                BluetoothGpsTestScreen aPopUp = (BluetoothGpsTestScreen)iWindowManager.GetPopUpIfPoppedUp("BluetoothGpsTestScreen");

                if (aPopUp != null)
                {
                    aPopUp.ReceivedData(aData);
                }
            }
        }

        private void BluetoothMeter_ReceivedData(byte[] aData, uint aDataLength)
        {
            if (Synchroniser.InvokeRequired)
            {
                Synchroniser.Invoke((BluetoothMeter.OnReceivedDataDelegate)BluetoothMeter_ReceivedData, aData, aDataLength);
            }
            else
            {
                if (iExternalMeterHandler != null)
                {
                    // Pass the meter data on to the meter handler
                    iExternalMeterHandler.BluetoothDataReceived(aData, aDataLength);
                }
            }
        }

        /// <summary>
        /// Data read by a Bluetooth device's thread. The GPS receiver's and the meter's reach their handlers through
        /// the threads' ReceivedData events; the card reader's thread has none, so its data is passed on here.
        /// </summary>
        public override void OnBluetoothDataReceived(BluetoothPort.BluetoothDeviceType aType, byte[] aData, int aDataLength)
        {
            if (aType == BluetoothPort.BluetoothDeviceType.CardReader && iExternalCardHandler != null)
            {
                // Only the first aDataLength bytes are copied, so the card handler gets an array
                // exactly as long as the data read. Array.Copy throws if aDataLength exceeds
                // aData.Length.
                byte[] lData = new byte[aDataLength];
                Array.Copy(aData, lData, aDataLength);
                iExternalCardHandler.OnBluetoothRead(lData, aDataLength);
            }
        }

        private void ConnectTimer_Tick(object sender, EventArgs e)
        {
            // Selected device
            BluetoothTypes.BluetoothTypeDataRow aSelectedDeviceType = iBluetoothTypes.SelectedItem;

            // Get the current device for that device type
            BluetoothThread aCurrentDevice = GetCurrentBluetoothDevice(aSelectedDeviceType.DeviceType);

            // The timer polls until the selected device's thread is gone or inactive, then stops
            // itself and starts the test.
            if (aCurrentDevice == null || !aCurrentDevice.Active)
            {
                // Stop the timer
                iConnectTimer.Enabled = false;
                StartBluetoothDeviceTest();
            }
        }

        /// <summary>
        /// Indicates that data has been received from any communication channel.
        /// Used to calculate the time since last communication.
        /// </summary>
        /// <param name="aChannelType"></param>
        public void DataReceived(CommsChannelType aChannelType)
        {
            iLastReceiveTime.Value = Environment.TickCount;

            // Only data on the preferred channel type restarts the no-comms timer. Data arriving
            // on any other channel still updates the last receive time, but the timer runs out and
            // keeps forcing channel changes.
            if (iRadioChannelChanger.GetPreferredChannelType() == aChannelType)
            {
                // We are on the best comms channel, so restart the timer
                RestartNoCommTimer();
            }
        }

        /// <summary>
        /// Returns true if we haven't received any data for the specified number of seconds.
        /// Used when showing the connection lost or GPRS out of range warning messages.
        /// </summary>
        /// <param name="aSeconds"></param>
        /// <returns></returns>
        public bool HaveNotReceivedDataFor(int aSeconds)
        {
            // In the default unchecked context this subtraction still gives the right elapsed
            // milliseconds after Environment.TickCount wraps past int.MaxValue, as long as the gap
            // is under about 24.9 days. aSeconds * 1000 overflows above 2,147,483 seconds. For
            // example, 30 seconds is compared as 30000 ms.
            int aTime = Environment.TickCount - iLastReceiveTime.Value;
            return aTime > (aSeconds * 1000);
        }

        /// <summary>
        /// Called from communications thread to force a channel change when
        /// not enough time has passed for a normal channel change. Used when
        /// we receive a NAK from the base station.
        /// </summary>
        public void ForceChannelChange()
        {
            if (iRadioChannelChanger != null)
            {
                iRadioChannelChanger.ForceChannelChange();
            }
        }


        public bool ChangeChannelBeforeSend(int aRetryCount)
        {
            // Remember the current channel
            byte aPrevChannel = iRadioChannelChanger.CurrentChannel;

            // Check whether we need to do a channel change before sending
            bool aCommandSent = iRadioChannelChanger.Handle(aRetryCount);

            // Read after Handle, because Handle may move the current channel. The return value is
            // true whenever the new channel is a GPRS channel, even if it did not change.
            byte aNewChannel = iRadioChannelChanger.CurrentChannel;

            // ChangeChannel runs before Reset, so the comm handler is moved onto the new channel
            // before the channel changer's state is cleared.
            if (aCommandSent || (aNewChannel == 250 && iCommHandler.NotOnBestGprsChannel))
            {
                // Switch the comm handler to the new channel
                iCommHandler.ChangeChannel(aNewChannel);
                // Reset the channel changing logic
                iRadioChannelChanger.Reset();
            }

            // Channel has changed if we send a channel change command yourself
            // or previously on a GPRS channel
            return (aPrevChannel != aNewChannel || Zaltelio.Parameters.Globals.IsGprsChannel(aNewChannel));
        }

        public void BeginEmergencyVoice()
        {
            // Pause comms and transit to the phone channel for emergency voice channel
            iCommHandler.Paused = true;

            iUserInterface.UpdateEmergencyStatus(EmergencyIndicatorFlags.Voice, EmergencyIndicatorFlags.Voice);

            // Unlike BeginVoiceMode, this does not check whether an emergency voice call is
            // already active before pausing and switching.
            iCommHandler.ChangeChannel(
                    Zaltelio.Parameters.Configuration.Current.ChannelChange.VoiceChannel,
                    ChannelChangeFlags.GsmVoiceCall | ChannelChangeFlags.GsmHideDialogAndPhone,
                    String.Empty);

            // Start the timer to wait for the emergency voice connection to be made
            StartEmergencyTimer(EmergencyState.WaitVoiceTime, Zaltelio.Parameters.Configuration.Current.Emergency.VoiceTime);
        }

        /// <summary>
        /// Initiate voice mode. This call will switch to the voice channel,
        /// and return to the normal channel after the defined timeout. Called
        /// from comms handler when a voice request message is received.
        /// </summary>
        /// <param name="aVoiceChannel">Voice channel to transmit on</param>
        /// <param name="aFlags">Channel change flags</param>
        /// <param name="aPhoneNumber">Number to call (GPRS)</param>
        /// <param name="aTimeout">Time to wait in voice mode</param>
        public void BeginVoiceMode(byte aVoiceChannel, ChannelChangeFlags aFlags, string aPhoneNumber, int aTimeout)
        {
            // Ignore if already in an emergency voice call
            // or if the popup screen has detected that the driver is already inside a menu.
            if (!iEmergencyVoiceControl && iUserInterface.EnableVoiceMode(aTimeout, aVoiceChannel, aPhoneNumber))
            {
                // Pause comms and transmit to the voice channel
                iCommHandler.Paused = true;
                // Comms are paused before the channel change, mirroring CancelVoiceMode, which
                // changes the channel back first and then unpauses.
                iCommHandler.ChangeChannel(aVoiceChannel, aFlags, aPhoneNumber);
            }
        }

        /// <summary>
        /// Force return from a voice connection to the normal comm channel.
        /// </summary>
        public void CancelVoiceMode()
        {
            // The channel is switched back before comms are unpaused, so nothing is sent while
            // still on the voice channel.
            iCommHandler.ChangeChannel(iRadioChannelChanger.CurrentChannel);
            iCommHandler.Paused = false;
            
            // Clear the channel change data
            iRadioChannelChanger.Reset();
            // Needed because the no-comms timer stopped re-arming while comms were paused.
            RestartNoCommTimer();
        }

        /// <summary>
        /// Called to rebuild the channel change list from current parameters. Called by the
        /// operator channel changer popup screen.
        /// </summary>
        /// <returns>First channel in the build up</returns>
        public int BuildChannelChangeList()
        {
            return iRadioChannelChanger.BuildChannelChangeList();
        }

        public void SendChannelChangeMessage()
        {
            // Availability is read once so the GPS flag in the control byte and the data actually
            // attached always agree.
            bool aGpsAvailable = CurrentGpsAvailable;
            byte[] aData = null;
            if (aGpsAvailable)
            {
                aData = AttachGps(aData);
            }

            // Channel-change pings always expect an ack and allow two retries, whatever the
            // configured command retries.
            TransmitMessage(MobileToBaseMessage.RadioPingPacket, true, aGpsAvailable, aData, 2, MessageSource.None);
        }

        private void RestartNoCommTimer()
        {
            int aTimeout = Zaltelio.Parameters.Configuration.Current.ChannelChange.ChangeNoCommTime * 1000;

            // A setting of zero or below creates no timer, and a timer that already exists is left
            // as it is.
            if (aTimeout > 0)
            {
                // The lock keeps a restart from a receive and a restart from the timer callback
                // from both creating a timer or interleaving the disable, set interval and enable
                // steps.
                lock (iNoCommTimerLock)
                {
                    if (iNoCommTimer == null)
                    {
                        iNoCommTimer = OpSystem.Current.CreateThreadSafeTimer(NoCommTimerCallback, aTimeout);
                    }
                    else
                    {
                        iNoCommTimer.Enabled = false;
                        iNoCommTimer.SetInterval(aTimeout);
                    }

                    iNoCommTimer.Enabled = true;
                }
            }
        }

        private void NoCommTimerCallback(object aState)
        {
            // While comms are paused for voice, the timer is not re-armed, so it stays stopped
            // until CancelVoiceMode restarts it.
            if (!iCommHandler.Paused)
            {
                if (Zaltelio.Parameters.Configuration.Current.ChannelChange.ChangeChannelMode !=
                    ChannelChangeMode.ConnectionLost)
                {
                    iRadioChannelChanger.ForceChannelChange();
                    SendChannelChangeMessage();
                }
                // The timer is re-armed after every expiry, so a channel change and ping repeat
                // each interval for as long as nothing arrives on the preferred channel. In
                // ConnectionLost mode the timer only re-arms.
                RestartNoCommTimer();
            }
        }

        private void CommHandler_VoiceRequestHandler(Packet aPacket)
        {
            VoiceRequestMessage aMessage = new VoiceRequestMessage(aPacket);
            VoiceRequestHandler(aMessage);
        }

        private void VoiceRequestHandler(VoiceRequestMessage aMessage)
        {
            // Only these three modes act on a voice request. Any other mode ignores the request
            // entirely.
            switch (Zaltelio.Parameters.Configuration.Current.ChannelChange.RadioVoiceMode)
            {
                case RadioVoiceMode.CallDesk:
                case RadioVoiceMode.BankHoliday:
                case RadioVoiceMode.NoShowButton:
                    // Cancel the message currently being transmitted
                    CancelTransmit();

                    if (aMessage.ShowMessage)
                    {
                        UserMessageReceived(aMessage.CreateUserMessage(), UserMessagePopupMode.Normal);
                    }

                    byte aVoiceChannel = aMessage.ChannelSelect;
                    if (aVoiceChannel == 255)
                    {
                        // 255 = current voice channel
                        aVoiceChannel = iRadioChannelChanger.VoiceChannel;
                    }

                    // Define how the voice mode will work
                    ChannelChangeFlags aFlags = ChannelChangeFlags.GsmVoiceCall;
                    if (aMessage.SpeakerOn)
                    {
                        aFlags |= ChannelChangeFlags.ShowVoiceSpeakerIcon;
                    }
                    // The message carries the timeout in steps of five. For example, a
                    // SpeakerTimeout of 12 is passed on as 60.
                    int aTimeout = aMessage.SpeakerTimeout * 5;

                    BeginVoiceMode(aVoiceChannel, aFlags, aMessage.PhoneNumber, aTimeout);
                    break;
            }
        }
    }
}
