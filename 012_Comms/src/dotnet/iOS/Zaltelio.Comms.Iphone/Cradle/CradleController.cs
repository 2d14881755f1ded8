/*
 * Drives the serial link between the phone and a cradle radio modem. It sequence-numbers messages,
 * runs a start-up state machine, and relays radio control inputs and outputs. Opening the port
 * sets CheckingSoftwareVersion and sends a ping, and each PingAck then triggers the step for the
 * current state: read the loaded application label, boot the main application, or start
 * configuration. The label is compared with the S-record file, and on a mismatch the image is
 * downloaded through CradleModemProgrammer before booting. Configuration is a chain of set
 * commands, each sent when the previous report arrives, ending in RunningMainApp when the
 * operating mode report comes back. Response timeouts resend the ping, which repeats the step for
 * the unchanged state, and registered clients receive input changes and any message type not
 * handled here.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Zaltelio.Data.Web;
using Zaltelio.Debug;
using Zaltelio.Parameters;
using Zaltelio.VirtualFileSystem;
using Comms;

namespace Zaltelio.Comms.Cradle
{
    /// <summary>
    /// Handles communication with the iPhone
    /// </summary>
    public class CradleController : ICradleModemComPortObserver
    {
        #region Constants

        /// <summary>
        /// Bit in the input-change mask and state bytes for the microphone PTT sense input; it is
        /// acted on here only in voice-only mode.
        /// </summary>
        private const byte RadioControlInputMaskMicPttSense = (byte)4;

        # region Message offsets

        /// <summary>
        /// Every message is laid out as sequence number, message type, then payload; payload
        /// offsets count from the start of the whole message, so the first payload byte is at 2.
        /// </summary>
        private const int MessageOffsetSequenceNumber = (int)0;
        private const int MessageOffsetMessageType = (int)1;
        private const int ApplicationLabelOffsetDataLen = (int)2;
        private const int ApplicationLabelOffsetData = (int)3;
        private const int UnknownMessageReceivedOffsetData = (int)2;
        private const int RadioControlInputChangeOffsetMask = (int)2;
        private const int RadioControlInputChangeOffsetState = (int)3;
        private const int DebugOutputStreamOffsetDataLen = (int)2;
        private const int DebugOutputStreamOffsetData = (int)3;

        #endregion

        #region Message types

        /// <summary>
        /// Types this class sends are all below 128 and types it handles from the modem are all 128
        /// or above; many request and reply pairs differ by exactly 128, for example
        /// ReadLoadedApplication 17 and LoadedApplicationLabel 145.
        /// </summary>
        private const byte MessageTypePingRequest = (byte)0;
        private const byte MessageTypeAbortWaitPing = (byte)13;
        private const byte MessageTypeSlaveSequenceErrorDetected = (byte)14;
        private const byte MessageTypeCheckCrc = (byte)16;
        private const byte MessageTypeReadLoadedApplication = (byte)17;
        private const byte MessageTypeStartBootloaderProtocol = (byte)18;
        private const byte MessageTypeBootApplication = (byte)19;
        private const byte MessageTypeApplicationVersionRequest = (byte)33;
        private const byte MessageTypeSetSystemMsgHdrParams = (byte)48;
        private const byte MessageTypeSetWiperValues = (byte)49;
        private const byte MessageTypeSetRadioControlOutputs = (byte)50;
        private const byte MessageTypeSetRadioMessageFraming = (byte)51;
        private const byte MessageTypeSetRadioOperatingMode = (byte)52;
        private const byte MessageTypeEnableModemErrorReporting = (byte)81;
        private const byte MessageTypeRadioControlOutputChange = (byte)96;
        private const byte MessageTypeRadioReadOutputState = (byte)98;
        private const byte MessageTypeEnableDebugSession = (byte)113;
        private const byte MessageTypePingAck = (byte)128;
        private const byte MessageTypeSlaveWaitingPing = (byte)141;
        private const byte MessageTypeMasterSequenceErrorDetected = (byte)142;
        private const byte MessageTypeMasterCrcErrorDetected = (byte)143;
        private const byte MessageTypeCrcResult = (byte)144;
        private const byte MessageTypeLoadedApplicationLabel = (byte)145;
        private const byte MessageTypeReadyForBootloaderProtocol = (byte)146;
        private const byte MessageTypeBootingApplication = (byte)147;
        private const byte MessageTypeUnknownMessageReceived = (byte)153;
        private const byte MessageTypeResetProcessorAck = (byte)160;
        private const byte MessageTypeApplicationVersionResponse = (byte)161;
        private const byte MessageTypeApplicationWarmStartAck = (byte)162;
        private const byte MessageTypeSystemMsgHdrParamsReport = (byte)176;
        private const byte MessageTypeWiperValuesReport = (byte)177;
        private const byte MessageTypeRadioControlOutputsReport = (byte)178;
        private const byte MessageTypeRadioMessageFramingReport = (byte)179;
        private const byte MessageTypeRadioOperatingModeReport = (byte)180;
        private const byte MessageTypeErrorReportingEnabled = (byte)209;
        private const byte MessageTypeRadioControlInputChange = (byte)224;
        private const byte MessageTypeDebugSessionEnabled = (byte)241;
        private const byte MessageTypeDebugOutputStream = (byte)255;

        #endregion

        #region Application IDs

        /// <summary>
        /// Application identifiers carried in an UnknownMessageReceived payload, telling which
        /// modem program rejected a message.
        /// </summary>
        private const byte BootloaderApplicationId = (byte)1;
        private const byte RadioModemApplicationId = (byte)2;

        #endregion

        #region Radio Control Signal Masks

        /// <summary>
        /// Bits of the 16-bit mask and signal words sent with RadioControlOutputChange; for the
        /// power bit, SetPowerOutput sends the bit set for power off and clear for power on.
        /// </summary>
        private const ushort RadioControlOutputMaskMutePa = (ushort)8;
        private const ushort RadioControlOutputVoicePtt = (ushort)256;
        private const ushort RadioControlOutputEmergencyMic = (ushort)0x200;
        private const ushort RadioControlOutputMaskPower = (ushort)0x400;

        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// Created lazily by Instance and dropped by Stop(true); Start and Stop do nothing while it
        /// is null.
        /// </summary>
        private static CradleController iInstance;

        private DebugLogger iLogger;
        private CradleModemComPort iComPort;
        private CradleModemProgrammer iModemProgrammer;
        private ProtocolState iProtocolState;
        /// <summary>
        /// Sequence number expected on the next sequenced message from the modem; set to one past
        /// each accepted number and reset to 1 by every ping.
        /// </summary>
        private byte iRxSequenceNumber;
        /// <summary>
        /// Sequence number stamped on the next sequenced outgoing message and advanced after each
        /// send; reset to 1 by every ping.
        /// </summary>
        private byte iTxSequenceNumber;
        /// <summary>
        /// Decides the HSR byte in the radio control outputs configuration and whether
        /// SetPowerOutput sends anything, so it has to be set before configuration runs to reach
        /// the modem.
        /// </summary>
        private bool iHsrPower;
        private bool iStarted;
        /// <summary>
        /// Set when a channel starts data with voice only; while set, microphone PTT sense changes
        /// drive the voice PTT output. It is cleared before each channel select.
        /// </summary>
        private bool iVoiceModeOnly;

        /// <summary>
        /// Notified in registration order of input changes, initial output setup and unhandled
        /// messages.
        /// </summary>
        private List<ICradleClient> iClients = new List<ICradleClient>();

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public CradleController()
        {
            // The controller is the port's observer, so open, receive, timeout and watchdog events
            // come back through the explicit interface methods below; the programmer writes over
            // the same port.
            iComPort = new CradleModemComPort(this);
            iModemProgrammer = new CradleModemProgrammer(iComPort);
        }
        
        #endregion

        #region Properties

        /// <summary>
        /// Instance
        /// </summary>
        public static CradleController Instance
        {
            get
            {
                // Created on first access; after Stop(true) the next access builds a new
                // controller with a fresh port, an empty client list and no logger.
                if (iInstance == null)
                {
                    iInstance = new CradleController();
                }
                return iInstance;
            }
        }

        /// <summary>
        /// RunningMainApp
        /// </summary>
        public bool RunningMainApp
        {
            // True only after Start and after the operating mode report has completed
            // configuration.
            get { return (iStarted && iProtocolState == ProtocolState.RunningMainApp); }
        }        

        /// <summary>
        /// HsrPower
        /// </summary>
        public bool HsrPower
        {
            set { iHsrPower = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Start
        /// </summary>
        public static void Start()
        {
            // Does not create the instance, so Instance must be read before Start for anything to
            // happen.
            if (iInstance != null)
            {
                iInstance.DoStart();
            }
        }

        /// <summary>
        /// Stop
        /// </summary>
        public static void Stop(bool aRelease)
        {
            if (iInstance != null)
            {
                iInstance.DoStop();
                // Releasing drops the singleton, and the registered clients and sequence state go
                // with it.
                if (aRelease)
                {
                    iInstance = null;
                }
            }
        }

        /// <summary>
        /// AddClient
        /// </summary>
        public void AddClient(ICradleClient aClient)
        {
            iClients.Add(aClient);
        }

        /// <summary>
        /// RemoveClient
        /// </summary>
        public void RemoveClient(ICradleClient aClient)
        {
            iClients.Remove(aClient);
        }

        /// <summary>
        /// Send
        /// </summary>
        public bool Send(byte[] aMsg)
        {
            // Overwrites byte 0 of the caller's array, so callers must leave room for the sequence
            // number; unlike SendRadioControlOutputs this sends even when not started, and it
            // returns true in every case.
            aMsg[MessageOffsetSequenceNumber] = iTxSequenceNumber;
            iComPort.Send(aMsg);
            iTxSequenceNumber = NextSequenceNumber(iTxSequenceNumber);
            return true;
        }

        /// <summary>
        /// SetOutputsBeforeChannelSelect
        /// </summary>
        public void SetOutputsBeforeChannelSelect(Globals.ChannelChangeFlags aFlags)
        {
            // Mask 0x0308 covers mute PA, emergency mic and voice PTT; voice PTT is in the mask
            // but never set in state, so every call drops voice PTT before the channel changes.
            const ushort Mask = (ushort)(RadioControlOutputMaskMutePa | RadioControlOutputEmergencyMic | RadioControlOutputVoicePtt);
            
            iVoiceModeOnly = false;
            ushort state = 0;

            // Example: flags with neither VoiceStopData nor DataStopVoice give state 0x0008, only
            // mute PA set; with DataStopVoice alone the state is 0x0208.
            if ((aFlags & Globals.ChannelChangeFlags.VoiceStopData) == 0)
            {
                state |= RadioControlOutputMaskMutePa;
            }

            if ((aFlags & Globals.ChannelChangeFlags.DataStopVoice) != 0)
            {
                state |= RadioControlOutputEmergencyMic;
            }

            SendRadioControlOutputs(Mask, state);
        }

        /// <summary>
        /// SetOutputsAfterChannelSelect
        /// </summary>
        public void SetOutputsAfterChannelSelect(Globals.ChannelChangeFlags aFlags)
        {
            // DataStartVoice alone selects voice-only mode, where microphone PTT sense drives
            // voice PTT; both flags together raise voice PTT at once; DataStartPriority alone, or
            // neither flag, changes nothing here.
            const Globals.ChannelChangeFlags DataStarted = Globals.ChannelChangeFlags.DataStartVoice | Globals.ChannelChangeFlags.DataStartPriority;

            if ((aFlags & DataStarted) == Globals.ChannelChangeFlags.DataStartVoice)
            {
                iVoiceModeOnly = true;
            }
            
            if ((aFlags & DataStarted) == DataStarted)
            {
                SendRadioControlOutputs(RadioControlOutputVoicePtt, RadioControlOutputVoicePtt);
            }
        }

        /// <summary>
        /// SetPowerOutput
        /// </summary>
        public void SetPowerOutput(bool aPowerOn)
        {
            // Nothing is sent unless HsrPower was set true.
            if (iHsrPower)
            {
                ushort state = (ushort) (aPowerOn ? 0 : RadioControlOutputMaskPower);
                SendRadioControlOutputs(RadioControlOutputMaskPower, state);
            }
        }

        /// <summary>
        /// SendRadioControlOutputs
        /// </summary>
        public void SendRadioControlOutputs(ushort aMask, ushort aSignals)
        {
            // Outputs are dropped silently while the controller is stopped.
            if (iStarted)
            {
                // Six bytes: sequence, type, then mask and signals each as a big-endian 16-bit
                // value; mask 0x0400 with signals 0 gives the payload 04 00 00 00.
                byte[] msg = new byte[] { iTxSequenceNumber, MessageTypeRadioControlOutputChange,
                                          (byte) (aMask >> 8), (byte) aMask, (byte) (aSignals >> 8), (byte) aSignals };

                iLogger.Log("Setting outputs mask {0:X4} signals {1:X4}", aMask, aSignals);
                iComPort.Send(msg);
                iTxSequenceNumber = NextSequenceNumber(iTxSequenceNumber);
            }
        }

        /// <summary>
        /// Called when the com port is opened
        /// </summary>
        void ICradleModemComPortObserver.OnComPortOpened()
        {
            // Every fresh port session starts from the software version check, whatever state the
            // previous session reached.
            iProtocolState = ProtocolState.CheckingSoftwareVersion;

            SendPingRequest();
        }

        /// <summary>
        /// Called when a message is received from the com port
        /// </summary>
        /// <param name="aMsg">Message received</param>
        void ICradleModemComPortObserver.OnComPortRxMessage(byte[] aMsg)
        {
            // At least the sequence and type bytes are needed.
            if (aMsg.Length <= 1)
            {
                // Invalid message
                return;
            }

            byte seq = aMsg[MessageOffsetSequenceNumber];
            // Sequence number 0 marks unsequenced messages such as the ping exchange; these skip
            // the check and leave the expected number unchanged.
            if (seq != 0)
            {
                if (seq != iRxSequenceNumber)
                {
                    // A repeat of the previous message is dropped silently: when expecting 5 and
                    // receiving 4, NextSequenceNumber(4) is 5, so the message is ignored.
                    if (NextSequenceNumber(seq) == iRxSequenceNumber)
                    {
                        // The cradle is resending the last thing that it sent
                        return;
                    }

                    // Any other mismatch is reported with an unsequenced error message, then the
                    // receiver resynchronises to the modem's number and still handles the message:
                    // expecting 5 and receiving 7 sends the error and sets the expected number to
                    // 8.
                    iLogger.Log("Unexpected sequence number {0}", seq);
                    byte[] msg = new byte[] { 0, MessageTypeSlaveSequenceErrorDetected };
                    iComPort.Send(msg);
                }

                iRxSequenceNumber = NextSequenceNumber(seq);
            }
                        
            byte messageType = aMsg[MessageOffsetMessageType];
            switch (messageType)
            {
                case MessageTypePingAck:
                {
                    // Response to the initial Ping Request from the phone
                    iLogger.Log("PingAck");

                    // The state decides which start-up step this ping answer unlocks; each step
                    // arms a 1 second timer, so a lost reply leads back to a ping and the same
                    // step is retried.
                    switch (iProtocolState)
                    {
                        case ProtocolState.CheckingSoftwareVersion:
                        {
                            // The modem is awaiting the request for the loaded software label

                            iLogger.Log("(Ready to check software version)");
                            SendSimpleMessage(MessageTypeReadLoadedApplication);
                            iComPort.StartResponseTimer(1000);
                            break;
                        }
                        case ProtocolState.BootingMainApp:
                        {
                            // The modem is awaiting a request for the main application to be booted

                            iLogger.Log("(Ready to boot to main app)");
                            SendSimpleMessage(MessageTypeBootApplication);
                            iComPort.StartResponseTimer(1000);
                            break;
                        }
                        case ProtocolState.ConfiguringMainApp:
                        {
                            // The modem is awaiting instructions on how to configure itself

                            iLogger.Log("(Ready to configure main app)");
                            SendSetSystemMsgHdrParams();
                            iComPort.StartResponseTimer(1000);
                            break;
                        }
                        case ProtocolState.RunningMainApp:
                        {
                            // A watchdog ping request has been sent after the main app started booting
                            // Force a re-bootstrap to do a full reconfiguration

                            iLogger.Log("(Ready to configure main app)");
                            iProtocolState = ProtocolState.ConfiguringMainApp;
                            SendSetSystemMsgHdrParams();
                            iComPort.StartResponseTimer(1000);
                            break;
                        }
                        default:
                        {
                            // Unexpected ping
                            break;
                        }
                    }

                    break;
                }
                case MessageTypeSlaveWaitingPing:
                {
                    iLogger.Log("Modem is expecting ping");
                    SendPingRequest();
                    break;
                }
                case MessageTypeMasterSequenceErrorDetected:
                {
                    iLogger.Log("MasterSequenceErrorDetected");
                    break;
                }
                case MessageTypeMasterCrcErrorDetected:
                {
                    iLogger.Log("MasterCrcErrorDetected");
                    break;
                }
                case MessageTypeResetProcessorAck:
                {
                    iLogger.Log("ResetProcessor");
                    // A processor reset sends the start-up sequence back to the software version
                    // check.
                    iProtocolState = ProtocolState.CheckingSoftwareVersion;
                    SendPingRequest();
                    break;
                }
                case MessageTypeApplicationWarmStartAck:
                {
                    iLogger.Log("ApplicationWarmStart");
                    // A warm start keeps the loaded application, so only configuration is redone.
                    iProtocolState = ProtocolState.ConfiguringMainApp;
                    SendPingRequest();
                    break;
                }
                case MessageTypeApplicationVersionResponse:
                {
                    iLogger.Log("ApplicationVersionResponse");
                    break;
                }
                case MessageTypeCrcResult:
                {
                    iLogger.Log("Received Crc Result");
                    break;
                }
                case MessageTypeLoadedApplicationLabel:
                {
                    string appLabel = string.Empty;
                    // The payload is a length byte at offset 2 followed by that many ASCII
                    // characters from offset 3. A message with 4 label characters is 7 bytes long,
                    // and 7 >= 3 + 4, so the label is read. A shorter or truncated message leaves
                    // the label empty.
                    if (aMsg.Length > ApplicationLabelOffsetData)
                    {
                        // Attempt to extract the application label
                        int strLength = aMsg[ApplicationLabelOffsetDataLen];
                        if (aMsg.Length >= ApplicationLabelOffsetData + strLength)
                        {
                            appLabel = Encoding.ASCII.GetString(aMsg, ApplicationLabelOffsetData, strLength);
                        }
                    }

                    iLogger.Log("Received Application Label: {0}", appLabel);
                    iComPort.StopResponseTimer();

                    // The label is compared against the S-record file of the current file system;
                    // a mismatch starts the bootloader with a longer 5 second timer.
                    if (iModemProgrammer.ModemRequiresProgramming(appLabel, FileSystem.Current.CradleModemSRecordFile))
                    {
                        // The labels don't match - start to download the new s-record
                        iLogger.Log("Application label mismatch - Initiating software download");
                        SendSimpleMessage(MessageTypeStartBootloaderProtocol);
                        iComPort.StartResponseTimer(5000);
                    }
                    else
                    {
                        // Proceed to boot to the main application
                        iLogger.Log("Application label matches - Skipping software download");
                        SendSimpleMessage(MessageTypeBootApplication);
                        iComPort.StartResponseTimer(1000);
                    }
                    break;
                }
                case MessageTypeReadyForBootloaderProtocol:
                {
                    // Proceed to download the new software to the modem
                    iLogger.Log("Modem ready for Bootloader Protocol");
                    iComPort.StopResponseTimer();
                    // DownloadImage runs inside this receive handler and its result picks the next
                    // state; either way a ping restarts the exchange, booting on success or
                    // rereading the label on failure.
                    if (iModemProgrammer.DownloadImage(FileSystem.Current.CradleModemSRecordFile))
                    {
                        // Completed software download - reboot the modem
                        iLogger.Log("Completed software download");
                        iProtocolState = ProtocolState.BootingMainApp;
                        SendPingRequest();
                    }
                    else
                    {
                        // Failed download - start again
                        iLogger.Log("Failed software download - will try again");
                        iProtocolState = ProtocolState.CheckingSoftwareVersion;
                        SendPingRequest();
                    }

                    break;
                }
                case MessageTypeBootingApplication:
                {
                    iLogger.Log("Modem is booting Main Application");
                    // Once the modem reports booting, configuration starts with the next PingAck.
                    iProtocolState = ProtocolState.ConfiguringMainApp;
                    SendPingRequest();
                    break;
                }
                case MessageTypeUnknownMessageReceived:
                {
                    // The modem does not understand this message - this could indicate that we're sending messages to the wrong application

                    iLogger.Log("Unknown message received by Cradle");
                    // The payload byte is the application id of whichever modem program rejected
                    // the message.
                    if (aMsg.Length > UnknownMessageReceivedOffsetData)
                    {
                        OnUnknownMessageReceived(aMsg[UnknownMessageReceivedOffsetData]);
                    }

                    break;
                }
                case MessageTypeSystemMsgHdrParamsReport:
                {
                    // This case and the next three form the configuration chain: each report
                    // triggers the next set command while in ConfiguringMainApp and is ignored in
                    // any other state.
                    if (iProtocolState == ProtocolState.ConfiguringMainApp)
                    {
                        SendSetWiperValues();
                        iComPort.StartResponseTimer(1000);
                    }
                    break;
                }
                case MessageTypeWiperValuesReport:
                {
                    if (iProtocolState == ProtocolState.ConfiguringMainApp)
                    {
                        SendSetRadioControlOutputs();
                        iComPort.StartResponseTimer(1000);
                    }
                    break;
                }
                case MessageTypeRadioControlOutputsReport:
                {
                    if (iProtocolState == ProtocolState.ConfiguringMainApp)
                    {
                        SendSetRadioMessageFraming();
                        iComPort.StartResponseTimer(1000);
                    }
                    break;
                }
                case MessageTypeRadioMessageFramingReport:
                {
                    if (iProtocolState == ProtocolState.ConfiguringMainApp)
                    {
                        // Initial outputs go out just before the operating mode command, whose
                        // report is the last step.
                        SendInitialRadioControlOutputs();
                        SendSetRadioOperatingMode();
                        iComPort.StartResponseTimer(1000);
                    }
                    break;
                }
                case MessageTypeRadioOperatingModeReport:
                {
                    // This is the last message generated in response to the configuration commands - assume all ok
                    iLogger.Log("Configuration complete");
                    // No state check is made here, so this report completes configuration from any
                    // state; stopping the timer ends the retry loop.
                    iProtocolState = ProtocolState.RunningMainApp;
                    iComPort.StopResponseTimer();

                    break;
                }
                case MessageTypeRadioControlInputChange:
                {
                    // Needs the mask at offset 2 and the state at offset 3, so at least 4 bytes.
                    if (aMsg.Length > RadioControlInputChangeOffsetState)
                    {
                        byte mask = aMsg[RadioControlInputChangeOffsetMask];
                        byte state = aMsg[RadioControlInputChangeOffsetState];

                        // In voice-only mode the voice PTT output mirrors microphone PTT sense
                        // whenever the change includes that bit.
                        if (iVoiceModeOnly && (mask & RadioControlInputMaskMicPttSense) != 0)
                        {
                            if ((state & RadioControlInputMaskMicPttSense) != 0)
                            {
                                // Start the voice call
                                SendRadioControlOutputs(RadioControlOutputVoicePtt, RadioControlOutputVoicePtt);
                            }
                            else
                            {
                                // Stop the voice call
                                SendRadioControlOutputs(RadioControlOutputVoicePtt, 0);
                            }
                        }

                        // Clients receive every input change, including the PTT sense bit handled
                        // above.
                        foreach (ICradleClient client in iClients)
                        {
                            client.OnCradleInputChange(mask, state);
                        }
                    }
                    break;
                }
                case MessageTypeDebugOutputStream:
                {
                    // Same length-prefixed ASCII layout as the application label; a truncated
                    // message is dropped without logging.
                    if (aMsg.Length > DebugOutputStreamOffsetData)
                    {
                        int strLength = aMsg[DebugOutputStreamOffsetDataLen];
                        if (aMsg.Length >= DebugOutputStreamOffsetData + strLength)
                        {
                            string debugString = Encoding.ASCII.GetString(aMsg, DebugOutputStreamOffsetData, strLength);
                            iLogger.Log("Debug: " + debugString);
                        }
                    }
                    break;
                }
                default:
                {
                    // Offer to other clients

                    bool handled = false;
                    foreach (ICradleClient client in iClients)
                    {
                        // The client is called before the ||, so every client sees the message
                        // even after an earlier one has claimed it.
                        handled = client.OnMessageFromCradle(aMsg) || handled;
                    }

                    if (!handled)
                    {
                        // Output trace message
                        string msgType = aMsg[MessageOffsetMessageType].ToString("X2");
                        iLogger.Log("Unknown message {0}", msgType);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Called by the com port if a response message is not received within the expected period
        /// </summary>
        void ICradleModemComPortObserver.OnResponseTimeout()
        {
            // The ping keeps the current state, so its PingAck repeats the step that timed out.
            SendPingRequest();
        }

        /// <summary>
        /// Watchdog
        /// </summary>
        void ICradleModemComPortObserver.Watchdog()
        {
            // The watchdog asks the modem for its output state only while started and configured.
            if (RunningMainApp)
            {
                iLogger.Log("ReadOutputState");
                SendSimpleMessage(MessageTypeRadioReadOutputState);
            }
        }
        
        #endregion

        #region Private methods

        private void DoStart()
        {
            // Open the com port and perform the re-configuration
            if (!iStarted)
            {
                // Repeat calls do nothing until DoStop clears the flag.
                iStarted = true;
                // The logger comes from the com port and is opened once per controller, so it
                // stays in use across stop and start cycles; it must be set before the port opens
                // because the open and receive handlers log through it.
                if (iLogger == null)
                {
                    iLogger = iComPort.Logger;
                    iLogger.Open("\\CradleController.log");
                }
                iComPort.Open();
            }
        }

        private void DoStop()
        {
            // Close the com port
            if (iStarted)
            {
                // Only the port is closed; protocol state and sequence numbers stay as they were
                // until the next ping resets them.
                iComPort.Close();
                iStarted = false;
            }
        }

        /// <summary>
        /// NextSequenceNumber
        /// </summary>
        private byte NextSequenceNumber(byte aSeq)
        {
            // Cycles through 1 to 255 and skips 0, which marks unsequenced messages: 7 gives 8,
            // and 255 gives 1.
            return (byte) ((aSeq == 255) ? 1 : aSeq + 1);
        }

        /// <summary>
        /// SendSimpleMessage
        /// </summary>
        private void SendSimpleMessage(byte aMessageType)
        {
            // Two-byte message with no payload; takes the next sequence number like every other
            // sequenced send.
            byte[] msg = new byte[] { iTxSequenceNumber, aMessageType };
            iComPort.Send(msg);
            iTxSequenceNumber = NextSequenceNumber(iTxSequenceNumber);
        }

        /// <summary>
        /// SendPingRequest
        /// </summary>
        private void SendPingRequest()
        {
            iLogger.Log("SendPingRequest");

            // The ping is unsequenced and resets both counters to 1, so the exchange that follows
            // starts from a known number on both sides.
            byte[] msg = new byte[] { 0, MessageTypePingRequest };
            iRxSequenceNumber = 1;
            iTxSequenceNumber = 1;

            // The timer is armed before sending, so a ping with no answer triggers
            // OnResponseTimeout and another ping.
            iComPort.StartResponseTimer(1000);
            iComPort.Send(msg);
        }

        /// <summary>
        /// SendSetSystemMsgHdrParams
        /// </summary>
        private void SendSetSystemMsgHdrParams()
        {
            // SystemId and MdtId from the current configuration, each sent big-endian as its low
            // 16 bits.
            byte[] msg = new byte[] { iTxSequenceNumber, MessageTypeSetSystemMsgHdrParams, (byte) (Configuration.Current.Identity.SystemId >> 8), 
				                      (byte) Configuration.Current.Identity.SystemId, (byte) (Configuration.Current.Identity.MdtId >> 8), 
				                      (byte) Configuration.Current.Identity.MdtId };

            iComPort.Send(msg);
            iTxSequenceNumber = NextSequenceNumber(iTxSequenceNumber);
        }

        /// <summary>
        /// SendSetWiperValues
        /// </summary>
        private void SendSetWiperValues()
        {
            // Tx and Rx levels from the radio configuration, one byte each.
            byte[] msg = new byte[] { iTxSequenceNumber, MessageTypeSetWiperValues, Configuration.Current.Radio.DcpTxLevel, Configuration.Current.Radio.DcpRxLevel };

            iComPort.Send(msg);
            iTxSequenceNumber = NextSequenceNumber(iTxSequenceNumber);
        }

        /// <summary>
        /// SendSetRadioControlOutputs
        /// </summary>
        private void SendSetRadioControlOutputs()
        {
            RadioParameters rp = Configuration.Current.Radio;
            MeterParameters mp = Configuration.Current.Meter;
            
            // 0x03 when HsrPower is set, otherwise 0x00.
            byte hsr = iHsrPower ? (byte) 0x03 : (byte) 0x00;
            
            // 27 bytes: sequence and type, ten GP number and polarity pairs from the radio
            // parameters, then the HSR byte, fixed bytes 0x01 and 0x00, the seat sensor GP input
            // and a final 0x00.
            byte[] msg = new byte[] {    iTxSequenceNumber, MessageTypeSetRadioControlOutputs,
                                         rp.DataPttGpOut, rp.DataPttPolarity, rp.ChannelBusyGpIn, rp.ChannelBusyPolarity, 
                                         rp.ChSelectBit1GpOut, rp.ChSelectBit1Polarity, rp.ChSelectBit2GpOut, rp.ChSelectBit2Polarity,
                                         rp.ChSelectBit3GpOut, rp.ChSelectBit3Polarity, rp.MutePaGpOut, rp.MutePaPolarity,
                                         rp.MuteMicGpOut, rp.MuteMicPolarity, rp.VoicePttGpOut, rp.VoicePttPolarity,
                                         rp.EmergencyMicGpOut, rp.EmergencyMicPolarity, rp.MicPttSenseGpIn, rp.MicPttSensePolarity, 
                                         (byte) hsr, (byte) 0x01, (byte) 0x00, (byte) mp.SeatSensorGpIn, (byte) 0x00 };
            iComPort.Send(msg);
            iTxSequenceNumber = NextSequenceNumber(iTxSequenceNumber);
        }

        /// <summary>
        /// SendSetRadioMessageFraming
        /// </summary>
        private void SendSetRadioMessageFraming()
        {
            RadioParameters param = Configuration.Current.Radio;
            
            // 16-bit values (the four sync words and ChannelFreeAfterBusyDelay) are sent
            // big-endian; ChannelBusyLevel is cast to a single byte, and a final 0 ends the
            // message.
            byte[] msg = new byte[] {   iTxSequenceNumber, MessageTypeSetRadioMessageFraming,
                                        RadioBaudRate(param.BaudRate), param.RiseTime, param.FallTime, param.RiseTimeMultiplier, 
				                        (byte)(param.TxSyncWord >> 8), (byte)param.TxSyncWord, (byte)(param.TxSyntWord >> 8),
				                        (byte)param.TxSyntWord, (byte)(param.RxSyncWord >> 8), (byte)param.RxSyncWord, 
				                        (byte)(param.RxSyntWord >> 8), (byte)param.RxSyntWord, (byte)(param.ChannelFreeAfterBusyDelay >> 8),
				                        (byte)param.ChannelFreeAfterBusyDelay, (byte)param.ChannelBusyLevel, (byte)0 };

            iComPort.Send(msg);
            iTxSequenceNumber = NextSequenceNumber(iTxSequenceNumber);
        }
        
        /// <summary>
        /// Sets the initial output signal values that can be set without reference to the selected channel
        /// </summary>
        private void SendInitialRadioControlOutputs()
        {
            // Mask 0x07FC covers bits 2 to 10, including mute PA, voice PTT, emergency mic and
            // power. Signals start with only mute PA set, so the power bit stays clear, the value
            // SetPowerOutput uses for power on, unless a client changes it.
            ushort mask = 0x07FC;
            ushort signals = RadioControlOutputMaskMutePa;
            
            // Inform the clients that the modem has been cold started and is being configured from the beginning
            foreach (ICradleClient client in iClients)
            {
                // Each client edits the same value by reference in turn, so a later client sees,
                // and can override, an earlier one's changes.
                client.OnSettingInitialCradleOutputs(ref signals);
            }
            
            // Goes through SendRadioControlOutputs, so nothing is sent if the controller is
            // stopped.
            SendRadioControlOutputs(mask, signals);
        }
        
        /// <summary>
        /// SendSetRadioOperatingMode
        /// </summary>
        private void SendSetRadioOperatingMode()
        {
            // Bit 0 is always set; bit 1 is added when a meter on/off action is configured and the
            // default meter is in use, giving 3.
            byte flags = 1;

            if (Configuration.Current.Meter.MeterOnOffAction != MeterOnOffActionType.NoType && Configuration.Current.Meter.UsingDefaultMeter)
            {
                flags |= 2;
            }

            // Layout: sequence, type, EarlyPtt at 2, fixed 1 at 3 and 4, flags at 5, and
            // WatchdogTimeout at 6.
            byte[] msg = new byte[] { 0, MessageTypeSetRadioOperatingMode, 0, 1, 1, 0, 0 };
            msg[MessageOffsetSequenceNumber] = iTxSequenceNumber;
            msg[2] = Configuration.Current.Radio.EarlyPtt;
            msg[5] = flags;
            msg[6] = Configuration.Current.Radio.WatchdogTimeout;

            iComPort.Send(msg);
            iTxSequenceNumber = NextSequenceNumber(iTxSequenceNumber);
        }
        
        /// <summary>
        /// Works out the value for the speed configuration parameter of SetRadioMessageFraming
        /// </summary>
        /// <param name="aBaudRate"></param>
        /// <returns></returns>
        private byte RadioBaudRate(int aBaudRate)
        {
            // 1200 gives 12 and 2400 gives 24; every other value gives 48.
            switch (aBaudRate)
            {
                case 1200: return 12;
                case 2400: return 24;
                default: return 48;
            }
        }

        /// <summary>
        /// Reacts to an unknown message received message
        /// </summary>
        private void OnUnknownMessageReceived(byte aApplicationId)
        {
            // Works out which modem program really answered and moves the state to match. In the
            // bootloader-side states, a rejection from the radio modem application skips straight
            // to configuration. In the main-app states, a rejection from the bootloader goes back
            // to the version check. Any other combination keeps the state.
            switch (iProtocolState)
            {
                case ProtocolState.CheckingSoftwareVersion:
                {
                    // Should have been talking to the bootloader
                    if (aApplicationId == RadioModemApplicationId)
                    {
                        // The main app is already running - proceed to configure it
                        iLogger.Log("Switching state to Configuring Main App");
                        iProtocolState = ProtocolState.ConfiguringMainApp;
                        SendPingRequest();
                    }
                    break;
                }
                case ProtocolState.BootingMainApp:
                {
                    // Should have been loading the main app
                    if (aApplicationId == RadioModemApplicationId)
                    {
                        // The main app is already running - proceed to configure it
                        iLogger.Log("Switching state to Configuring Main App");
                        iProtocolState = ProtocolState.ConfiguringMainApp;
                        SendPingRequest();
                    }
                    break;
                }
                case ProtocolState.ConfiguringMainApp:
                case ProtocolState.RunningMainApp:
                {
                    // Should have been running the main app
                    if (aApplicationId == BootloaderApplicationId)
                    {
                        // The bootloader app is running - proceed to check the software version
                        iLogger.Log("Switching state to Checking Software Version");
                        iProtocolState = ProtocolState.CheckingSoftwareVersion;
                        SendPingRequest();
                    }
                    break;
                }
            }
        }
        #endregion

        #region Inner Types

        /// <summary>
        /// Start-up stages in the order a full bring-up passes through them;
        /// OnUnknownMessageReceived and the reset and warm start acks can jump between them.
        /// </summary>
        private enum ProtocolState
        {
            CheckingSoftwareVersion,
            BootingMainApp,
            ConfiguringMainApp,
            RunningMainApp
        }
        
        #endregion
    }
}
