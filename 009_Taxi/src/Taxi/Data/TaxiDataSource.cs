/*
 * Holds the terminal's shared state and routes the driver's actions to the base and to attached
 * devices. Commands, bids, plots and vehicle queries go through one path: SetCurrentCommand stores
 * the message, number and job stage. DoSendCurrentCommand checks the repeat timeout, then shows
 * the await response screen with DoTransmitCurrentCommand as its send callback. TransmitCommand
 * encodes the fields and calls TransmitMessage. The base's ack, handled in OnCommandPlotAckorNak,
 * stamps iLastCommandAckTime, which starts the next repeat timeout. Bluetooth keeps one thread
 * field per device type: saved devices are reconnected by InitBluetooth, and only started threads
 * are written back to storage.
 */
using System;
using System.Collections.Generic;
using Zaltelio.Devices;
using Zaltelio.Parameters;
using static Zaltelio.Parameters.Globals;
using Zaltelio.Core;
using Zaltelio.Core.Data;
using Zaltelio.Core.Printing;
using Zaltelio.Core.Gps;
using Zaltelio.Core.Threading;
using Zaltelio.Core.Bluetooth;
using Zaltelio.Core.Bluetooth.Pia;
using Zaltelio.Taxi.Application;
using Zaltelio.Taxi.AutoPlotting;
using Zaltelio.Taxi.Data.Database;
using Zaltelio.Devices.Bluetooth;
using Zaltelio.Taxi.Data.BluetoothTypes;
using Zaltelio.Taxi.Data.Comms.ChannelChange;
using Zaltelio.Taxi.Data.Commands;
using Zaltelio.Taxi.Data.Comms;
using Zaltelio.Taxi.Data.CreditCard;
using Zaltelio.Taxi.Data.Diagnostics;
using Zaltelio.Taxi.Data.CurrentJobActions;
using Zaltelio.Taxi.Data.Addresses;
using Zaltelio.Taxi.Data.Bids;
using Zaltelio.Taxi.Data.CustomDestinations;
using Zaltelio.Taxi.Data.DistanceUnits;
using Zaltelio.Taxi.Data.DriverMessages;
using Zaltelio.Taxi.Data.Emergencies;
using Zaltelio.Taxi.Data.Fare;
using Zaltelio.Taxi.Data.FormRequest;
using Zaltelio.Taxi.Data.Jobs;
using Zaltelio.Taxi.Data.Locales;
using Zaltelio.Taxi.Data.MapConfig;
using Zaltelio.Taxi.Data.MapViews;
using Zaltelio.Taxi.Data.Messages;
using Zaltelio.Taxi.Data.Meter;
using Zaltelio.Taxi.Data.Parameters;
using Zaltelio.Taxi.Data.PulseCalibration;
using Zaltelio.Taxi.Data.Zones;
using Zaltelio.Taxi.Data.ZoneLocating;
using Zaltelio.Taxi.Data.Themes;
using Zaltelio.Taxi.Data.ZoneChannels;
using Zaltelio.Taxi.Map;
using Zaltelio.Metrology;
using Zaltelio.OperatingSystems;
using Zaltelio.UI.WindowManagement;

namespace Zaltelio.Taxi.Data
{
    using AirportInformation;

    public partial class TaxiDataSource : TaxiLogic, Zaltelio.Comms.EventLog.IEventInitialiser
    {
        #region Constants

        private const int ChangeChannelRetryCount = 2;
        private const int MaxLoyaltyCardNumberLength = 16;
        private const int MaxLoyaltyPasswordLength = 8;
        private const int KMaxCreditCardTestPasswordLength = 8; // For testing
        public const string ToolsPassword = "TOOLS_PASSWORD";
        private const int MaxDocNumberLength = 13;
        /// <summary>
        /// Not read by any of the code shown here.
        /// </summary>
        private const int KDelayAfterEmergencyAck = 5000;
        private const ushort InitialJobSequenceNum = 0;
        private const int KDuplicateMessageTimeout = 30000;   //  30 seconds
        private const int KMaxZone = 450;

        #endregion

        #region Data

        #region Locales

        private LocalesDataSource iLocales;


        /// <summary>
        /// Shared instance; SendAutoPlot and SendAutoPlotInvalid transmit through it rather than
        /// through this.
        /// </summary>
        public static TaxiDataSource Current;
        #endregion

        /// <summary>
        /// Receives the status and screen callbacks: autoplot status, selection list, command
        /// gating, Bluetooth tests and job acceptance.
        /// </summary>
        private IUserInterface iUserInterface;

        #region Database

        private StorageDatabase iStorageDatabase;

        #endregion

        #region AirportInfo

        /// <summary>
        /// Edited in memory; SaveAirports and ResetAirports write it to iStorageDatabase.Airports.
        /// </summary>
        private AirportDataSource iAirportInformation;

        /// <summary>The airport information loaded on startup.
        /// Holds the airport hyperlinks.</summary>
        public AirportDataSource AirportInformation
        {
            get { return iAirportInformation; }
        }

        private FlightDataSource iFlightsInformation;
        public FlightDataSource FlightsInformation
        {
            get { return iFlightsInformation; }
        }

        /// <summary>
        /// Calls the data source's own Save first and then writes it to the database, so the stored
        /// copy is whatever that Save left in memory.
        /// </summary>
        public void SaveAirports()
        {
            iAirportInformation.Save();
            iStorageDatabase.Airports.Save(iAirportInformation);
        }

        /// <summary>
        /// Calls Reset, then Restore, and then writes to the database, so the stored airports are
        /// the state those two calls leave behind.
        /// </summary>
        public void ResetAirports()
        {
            iAirportInformation.Reset();

            // save the defaults
            iAirportInformation.Restore(); 
            iStorageDatabase.Airports.Save(iAirportInformation);
        }

        public void RequestAirportInformation()
        {
            iAirportInformation.RequestAirportInfo();
        }

        public void ViewFlights()
        {
            // With no airport selected, nothing is requested and no window changes.
            AirportDataRow row = iAirportInformation.SelectedItem;
            if (row != null)
            {
                // Request the flights
                iFlightsInformation.RequestFlightsInfo(row.Hyperlink);

                // Bring the flights window to the front
                iWindowManager.BringToFront("FlightsScreen");
                // The title is the translated "WindowHierarchy.Flights" entry, then " - ", then
                // the airport name, for example "<Flights text> - <name>".
                string languageEntry = string.Format("{0} - {1}", Zaltelio.Locales.Locale.Current.Translations["WindowHierarchy.Flights"], row.Name);
                iWindowManager.SetWindowTitle(languageEntry, false);
            }
        }

        #endregion

        #region Autoplot

        /// <summary>
        /// Null is allowed; StartAutoPlotting and StopAutoPlotting guard every use of it.
        /// </summary>
        private AutoPlotHandler iAutoPlotHandler;

        public void StartAutoPlotting()
        {
            if (iAutoPlotHandler != null)
            {
                iAutoPlotHandler.Start();
            }

            // Runs even when there is no handler, so the user interface shows autoplot on whether
            // or not a handler started.
            iUserInterface.UpdateAutoplotStatus(true);
        }

        public void StopAutoPlotting()
        {
            // Stop is only called on a handler that reports Started. The status is always set to
            // off.
            if (iAutoPlotHandler != null && iAutoPlotHandler.Started)
            {
                iAutoPlotHandler.Stop();
            }

            iUserInterface.UpdateAutoplotStatus(false);
        }

        public void SendAutoPlot(AutoPlotPosition aPosition)
        {
            byte[] message = aPosition.CreateMessage();
            // The third argument is false because no GPS fix is appended here; TransmitCommand
            // sets it only when AttachGps has run. Uses the autoplot retry count.
            Current.TransmitMessage(MobileToBaseMessage.AutoPlotTrackPosition, true, false, message, Configuration.Current.AutoPlot.MessageRetries, MessageSource.AutoPlot);
        }

        public void SendAutoPlotInvalid(AutoPlotPosition aPosition)
        {
            byte[] message = aPosition.CreateInvalidMessage();
            Current.TransmitMessage(MobileToBaseMessage.AutoPlotInvalidTrackPosition, true, false, message, Configuration.Current.AutoPlot.MessageRetries, MessageSource.AutoPlot);
        }

        /// <summary>
        /// Turns the autoplotting off or reverts to the default setting
        /// </summary>
        /// <param name="aState">True = turned on, False = turned off</param>
        public void UpdateAutoplottingState(bool aState)
        {
            // When called off the UI thread, the call is re-issued on it through the Synchroniser
            // and this call returns, so the rest always runs on the UI thread.
            if (Zaltelio.UI.Controls.Window.Synchroniser.InvokeRequired)
            {
                Zaltelio.UI.Controls.Window.Synchroniser.Invoke(new UpdateAutoplottingStateDelegate(UpdateAutoplottingState), new object[] { aState });
                return;
            }

            // True only restarts autoplotting when AfterBusyMode is LeaveEnabled; under any other
            // mode, true changes nothing.
            if (aState)
            {
                // If after busy staying enabled, make sure we start autoplotting again
                if (Configuration.Current.AutoPlot.AfterBusyMode == (byte)AutoPlotAfterBusyMode.LeaveEnabled)
                {
                    StartAutoPlotting();
                }
            }
            else // We're being disabled 
            {
                StopAutoPlotting();
            }
        }

        #endregion

        #region Bidding

        /// <summary>
        /// Replaced by a new object each time CommHandler_BidJobListHandler parses a packet, so the
        /// previous selection does not carry over.
        /// </summary>
        private BidJobListDataSource iBidJobList;
        public BidJobListDataSource BidJobList { get { return iBidJobList; } }

        public bool SendBidJobListResponse()
        {
            // The actual send happens in DoSendBidJobListResponse, called back by the await
            // response manager with the message source; this returns the manager's result.
            return iAwaitResponseManager.ShowAwaitResponseScreen(DoSendBidJobListResponse, MessageSource.User);
        }

        public bool SendBid(int aZoneNumber)
        {
            // A negative zone is rejected without sending. Otherwise it is sent as a Bid message
            // with job stage 0xff.
            return aZoneNumber >= 0 && SendCommand(true, aZoneNumber);
        }

        public void ExecuteBid()
        {
            // Uses the bid selected in the zones data, not the bid job list; the send result is
            // ignored.
            Zaltelio.Taxi.Data.Bids.BidDataRow bidInfo = iZonesInformation.Bids.SelectedItem;
            if (bidInfo != null)
            {
                SendCommand(true, bidInfo.ZoneNumber);
            }
        }

        private bool DoSendBidJobListResponse(MessageSource aSource)
        {
            // With no selected job, nothing is transmitted and false is returned to the await
            // response manager.
            if(iBidJobList.SelectedItem != null)
            {
                byte[] message = iBidJobList.CreateResponseMessage();

                // Uses the command retry count, not a bid-specific one.
                TransmitMessage(MobileToBaseMessage.BidJobListResponse, true, false, message, Configuration.Current.Command.CommandRetries, aSource);
                return true;
            }
            return false;
        }

        private void CommHandler_BidJobListHandler(global::Comms.Packet aPacket)
        {
            // Parses the whole packet into a fresh list and then tells the user interface to show
            // it for selection.
            iBidJobList = BidJobListDataSource.ParseMessage(aPacket);
            iUserInterface.OnSelectionList();
        }

        #endregion


        #region Commands

        public CommandsDataSource Commands
        {
            get { return iCommands; }
        }

        public ShortcutDataSource Shortcuts
        {
            get { return iShortcuts; }
        }

        public MapConfigDataSource MapConfig
        {
            get { return iMapConfig; }
        }

        /// <summary>
        /// Seconds left before another command may be sent (Command.RepeatTimeout after the last acked command).
        /// </summary>
        public int SecondsTillAllowCommand
        {
            get
            {
                // Zero means no command has been acked yet, so sending is allowed at once.
                if (iLastCommandAckTime == 0)
                {
                    return 0;
                }

                // Example: with a RepeatTimeout of 10 s and 3,500 ms since the ack, 10000 - 3500 =
                // 6500 ms are left.
                int lMillisecondsLeft = Configuration.Current.Command.RepeatTimeout * 1000 - (Environment.TickCount - iLastCommandAckTime);
                // Rounds up to whole seconds: 6500 ms gives (6500 + 999) / 1000 = 7. Once the time
                // has passed, this returns 0 rather than a negative value.
                return lMillisecondsLeft > 0 ? (lMillisecondsLeft + 999) / 1000 : 0;
            }
        }

        /// <summary>
        /// Asks the driver to confirm the command; the yes answer sends it (SendCurrentCommand).
        /// </summary>
        public void ConfirmCommand(CommandNumber aCommand, bool aJobAction)
        {
            // The command is stored before the popup. A later SetCurrentCommand before the yes
            // answer would replace what gets sent.
            SetCurrentCommand(aCommand, aJobAction);

            MainForm.Instance.PopUpYesNoScreen(iCommands.GetTranslatedCommandName(aCommand), false, String.Empty, YesNoAction.ConfirmCommand, false);
        }

        /// <summary>
        /// Sends the command without asking. The emergency command is the panic button.
        /// </summary>
        public void SendCommand(CommandNumber aCommand, bool aJobAction)
        {
            // The emergency path never touches the current command fields, so a pending confirmed
            // command stays as it was.
            if (aCommand == CommandNumber.Emergency)
            {
                PanicButtonPressed();
                return;
            }

            SetCurrentCommand(aCommand, aJobAction);
            SendCurrentCommand();
        }

        /// <summary>
        /// Sends the command for a job stage (0xff: none). Returns true if it is being sent.
        /// </summary>
        public bool SendCommand(CommandNumber aCommand, byte aJobStage)
        {
            // The job stage is passed through unchanged, so callers choose 0xff themselves.
            SetCurrentCommand(MobileToBaseMessage.CommandPlot, (int)aCommand, aJobStage);
            return DoSendCurrentCommand();
        }

        /// <summary>
        /// Bids in or plots in a zone (an enquiry is the zone number + 500). Returns true if it is being sent.
        /// </summary>
        public bool SendCommand(bool aBid, int aZoneNumber)
        {
            // The job stage is always 0xff here, since bids and zone plots are not tied to a job
            // stage.
            SetCurrentCommand(aBid ? MobileToBaseMessage.Bid : MobileToBaseMessage.CommandPlot, aZoneNumber, 0xff);
            return DoSendCurrentCommand();
        }

        /// <summary>
        /// Asks base about the vehicles in a zone. Returns true if it is being sent.
        /// </summary>
        public bool SendVehicleQuery(int aZoneNumber)
        {
            SetCurrentCommand(MobileToBaseMessage.VehicleQuery, aZoneNumber, 0xff);
            return DoSendCurrentCommand();
        }

        /// <summary>
        /// Sends the command set last; called again by the delay screen once the repeat timeout has passed.
        /// </summary>
        public void SendCurrentCommand()
        {
            // All four conditions must hold. While iFareCalculationStarting is set, a second call
            // skips this branch and sends the command directly.
            if (Configuration.Current.Meter.UsingFareCalculator && iCurrentCommandMessage == MobileToBaseMessage.CommandPlot &&
                iCurrentCommand == (int)CommandNumber.PickedUp && !InternalMeterActive && !iFareCalculationStarting)
            {
                // With the fare calculator, picked up starts the fare: the command is sent once the meter is on.
                BeginFareCalculation();
                return;
            }

            DoSendCurrentCommand();
        }

        /// <summary>
        /// Carries out the command selected on the commands screen.
        /// </summary>
        public void ExecuteCommand()
        {
            // Does nothing when no command row is selected.
            CommandsDataRow lCommand = iCommands.SelectedItem;
            if (lCommand == null)
            {
                return;
            }

            // Any action not listed here is ignored. Only SendMessage asks for confirmation, and
            // it always passes false for the job action, so no job stage is attached.
            switch (lCommand.Action)
            {
                case CommandAction.SendMessage:
                    ConfirmCommand(lCommand.CommandNumber, false);
                    break;
                case CommandAction.Fare:
                    ShowFareScreen();
                    break;
                case CommandAction.CreditCard:
                    ShowCreditCardScreen(true, CreditCardDataSource.SwipeType.ManualCredit);
                    break;
                case CommandAction.Bid:
                    // The entry is limited to 3 digits; the value is handled as
                    // ValueEntryAction.BidInZone.
                    MainForm.Instance.PopUpNumericEntryScreen("BidInZoneScreen.Title", String.Empty, 3, ValueEntryAction.BidInZone, true);
                    break;
                case CommandAction.Plot:
                    PopUpPlotInZoneScreen();
                    break;
                case CommandAction.EtaCallback:
                    MainForm.Instance.PopUpNumericEntryScreen("EtaCallbackScreen.Title", String.Empty, 3, ValueEntryAction.EtaCallback, true);
                    break;
                case CommandAction.DocNumber:
                    PopUpDocumentNumberScreen();
                    break;
                case CommandAction.LoyaltyCard:
                    DoManualLoyaltyCard();
                    break;
                // Both voice channel actions open the same phone number entry screen.
                case CommandAction.VoiceChannel1:
                case CommandAction.VoiceChannel2:
                    MainForm.Instance.PopupPhoneNumberEntryScreen();
                    break;
                case CommandAction.ZoneEnquiry:
                    PopUpEnquireInZoneScreen();
                    break;
                case CommandAction.VehicleQuery:
                    PopUpVehicleQueryInZoneScreen();
                    break;
            }
        }

        public void RestoreCommandsOrder()
        {
            // Changes only the in-memory order; the database keeps what was last saved.
            iCommands.RestoreOrder();
        }

        public void SaveCommandsOrder()
        {
            // The order is stored in the data source before the database write, so the database
            // gets the stored order.
            iCommands.StoreCurrentOrder();
            iStorageDatabase.Commands.Save(iCommands);
        }

        public void ResetCommandsOrder()
        {
            // The reset order is written to the database at once, unlike RestoreCommandsOrder.
            iCommands.ResetOrder();
            iStorageDatabase.Commands.Save(iCommands);
        }

        public void SaveShortcuts()
        {
            iShortcuts.Save();
            iStorageDatabase.Shortcuts.Save(iShortcuts);
        }

        public void ResetShortcuts()
        {
            // Resets and persists in one step; there is no separate restore as with airports.
            iShortcuts.Reset();
            iStorageDatabase.Shortcuts.Save(iShortcuts);
        }

        public void SaveMapConfig()
        {
            iStorageDatabase.MapConfig.Save(iMapConfig);
        }

        private void SetCurrentCommand(CommandNumber aCommand, bool aJobAction)
        {
            // The current job's stage is only used for a job action on a multi-pickup job. For
            // example, stage 2 is sent as byte 2; every other case sends 0xff.
            JobDataRow lJob = iJobsHistory.CurrentJob;
            SetCurrentCommand(MobileToBaseMessage.CommandPlot, (int)aCommand,
                (aJobAction && lJob != null && lJob.IsMultiPickup) ? (byte)lJob.CurrentStage : (byte)0xff);
        }

        private void SetCurrentCommand(MobileToBaseMessage aMessage, int aCommand, byte aJobStage)
        {
            // These three fields are read only when DoTransmitCurrentCommand runs, possibly after
            // a screen, so a change in between changes what is transmitted.
            iCurrentCommandMessage = aMessage;
            iCurrentCommand = aCommand;
            iCurrentCommandJobStage = aJobStage;
        }

        /// <summary>
        /// Sends the current command once the repeat timeout allows it (else the user interface delays it),
        /// showing the await response screen until the base acks it.
        /// </summary>
        private bool DoSendCurrentCommand()
        {
            // Only CommandPlot messages can skip the timeout. Bids and vehicle queries always go
            // through the user interface's CanSendCommand check.
            bool lImmediate = iCurrentCommandMessage == MobileToBaseMessage.CommandPlot &&
                iCommands.CanSendImmediately((CommandNumber)iCurrentCommand);

            if (!lImmediate && !iUserInterface.CanSendCommand(iLastCommandAckTime))
            {
                // When the user interface delays the command, nothing is sent and iDoingRingback
                // keeps its previous value.
                return false;
            }

            // Set before transmitting, so the ack handler knows whether this send was a ringback.
            iDoingRingback = iCurrentCommand == (int)CommandNumber.Ringback && iCurrentCommandMessage == MobileToBaseMessage.CommandPlot;

            return iAwaitResponseManager.ShowAwaitResponseScreen(DoTransmitCurrentCommand, MessageSource.Command);
        }

        private bool DoTransmitCurrentCommand(MessageSource aSource)
        {
            TransmitCommand(iCurrentCommandMessage, iCurrentCommand, iCurrentCommandJobStage, aSource);
            // Always reports success to the await response manager once the message is handed to
            // TransmitMessage.
            return true;
        }

        /// <summary>
        /// Sends a command, bid or plot: the command number (2 bytes) and the job stage, or with compressed
        /// command headings (when the base's start-up settings and the parameters allow it) the top bits of the
        /// number in the message id and one byte of it; with the GPS position when there is a fix.
        /// </summary>
        private void TransmitCommand(MobileToBaseMessage aMessage, int aCommand, byte aJobStage, MessageSource aSource)
        {
            byte[] lData;

            // Compression needs a CommandPlot message, the base's heading flag and the parameter,
            // all three.
            if (aMessage == MobileToBaseMessage.CommandPlot && iCompressedCommandHeading && Configuration.Current.Command.UseCompressedCommands)
            {
                // Bits 8 to 11 of the number go into the low nibble of the message id. For
                // example, command 0x123 becomes CompressedCommandFirst | 0x1 with data { 0x23,
                // stage }; any bits above 11 are not sent.
                aMessage = (MobileToBaseMessage)((byte)MobileToBaseMessage.CompressedCommandFirst | ((aCommand >> 8) & 0x0f));
                lData = new byte[] { (byte)aCommand, aJobStage };
            }
            else
            {
                // The uncompressed form sends the number big-endian: 0x123 becomes { 0x01, 0x23,
                // stage }.
                lData = new byte[] { (byte)(aCommand >> 8), (byte)aCommand, aJobStage };
            }

            // Read once, so the flag passed to TransmitMessage always matches whether AttachGps
            // appended the position.
            bool lAttachedGps = CurrentGpsAvailable;
            if (lAttachedGps)
            {
                lData = AttachGps(lData);
            }

            TransmitMessage(aMessage, true, lAttachedGps, lData, Configuration.Current.Command.CommandRetries, aSource);
        }

        /// <summary>
        /// The base's answer to a command or plot: an ack starts the repeat timeout.
        /// </summary>
        private void OnCommandPlotAckorNak(MessageSource aSource, bool aAck)
        {
            // Only an ack restarts the repeat timeout; a nak leaves the previous ack time, so the
            // window is not extended.
            if (aAck)
            {
                iLastCommandAckTime = Environment.TickCount;

                if (iDoingRingback)
                {
                    MdtStatus.Instance.SetRingbackDone();
                }
            }
            // Cleared on both ack and nak, so a ringback is marked done at most once per send.
            iDoingRingback = false;
        }

        #endregion

        #region Bluetooth

        public event SimpleAction BluetoothScanComplete;

        /// <summary>
        /// Rows found by the current scan, keyed by address in Bluetooth_DeviceFound.
        /// </summary>
        private BluetoothDeviceDataSource iBluetoothDevices;

        public BluetoothDeviceDataSource BluetoothDevices { get { return iBluetoothDevices; } }

        private BluetoothTypeDataSource iBluetoothTypes;

        public BluetoothTypeDataSource BluetoothTypes { get { return iBluetoothTypes; } }

        /// <summary>
        /// One field per device type. A new connection of a type replaces the field's object, and
        /// GetCurrentBluetoothDevice maps each type to its field.
        /// </summary>
        private BluetoothHeadset iBluetoothHeadset;

        public bool UsingBluetoothHeadset
        {
            get
            {
                return UsingBluetoothDeviceType(BluetoothPort.BluetoothDeviceType.Headset);
            }
        }

        private BluetoothGpsReceiver iBluetoothGpsReceiver;
        private BluetoothMeter iBluetoothMeter;
        private BluetoothPia iBluetoothPia;
        private BluetoothPrinter iBluetoothPrinter;

        /// <summary>
        /// A 500 ms UI timer created in InitBluetooth and enabled by RunBluetoothDeviceTest.
        /// </summary>
        private ZaltelioTimer iConnectTimer;

        public void StartBluetoothScan()
        {
            // Clearing and refreshing before the scan means rows from an earlier scan are not
            // shown.
            iBluetoothDevices.Clear();
            iBluetoothDevices.Update();
            Device.Current.Bluetooth.StartScan();
        }

        public void StopBluetoothScan()
        {
            Device.Current.Bluetooth.StopScan();
        }

        public void StopBluetoothConnections()
        {
            // Takes a snapshot of the lazy enumeration before any device is stopped, so stopping
            // cannot change what is being iterated.
            List<BluetoothThread> currentlyConnectedDevices = new List<BluetoothThread>(GetCurrentBluetoothDevices());

            foreach(BluetoothThread device in currentlyConnectedDevices)
            {
                KillBluetoothConnection(device.Type);
            }
        }

        public bool RemoveBluetoothDevice(BluetoothPort.BluetoothDeviceType aType)
        {
             // The connection is stopped before saving. SaveBluetoothDevices then rewrites storage
             // from the threads that still report Started.
             KillBluetoothConnection(aType);
             return SaveBluetoothDevices();
        }

        public bool RunBluetoothDeviceTest()
        {
            BluetoothDeviceDataRow device = iBluetoothDevices.SelectedItem;
            BluetoothTypeDataRow type = iBluetoothTypes.SelectedItem;

            // Needs both a device and a type selected. Otherwise nothing is stopped and false is
            // returned.
            if (device != null && type != null)
            {
                // Stops any existing connection of this type before the user interface runs the
                // test and the connect timer starts.
                KillBluetoothConnection(type.DeviceType);
                iUserInterface.TestBluetoothConnection(type.DeviceType);
                iConnectTimer.Enabled = true;
                
                return true;
            }

            return false;
        }

        public void StartRingingBluetoothHeadset()
        {
            if (iBluetoothHeadset != null)
            {
                iBluetoothHeadset.StartRinging();
            }
        }

        public void StopRingingBluetoothHeadset()
        {
            if (iBluetoothHeadset != null)
            {
                iBluetoothHeadset.StopRinging();
            }
        }

        /// <summary>
        /// With a connected headset, returns true after starting voice; otherwise returns only
        /// whether a headset is paired.
        /// </summary>
        public bool StartBluetoothAudio()
        {
            if (iBluetoothHeadset != null)
            {
                // Starts a bluetooth headset's audio channel - Android only
                iBluetoothHeadset.StartVoice();
                return true;
            }
            else
            {
                // Returns whether the device is paired with a headset, remember PIA's are also considered headsets - Android only
                return Device.Current.Bluetooth.PairedWithHeadset();
            }
        }

        public void StopBluetoothAudio()
        {
            if (iBluetoothHeadset != null)
            {
                // Stops a bluetooth headset's audio channel - Android only
                iBluetoothHeadset.StopVoice();
            }
        }

        public void InitBluetooth()
        {
            // The order matters: ConnectToSavedBluetoothDevice at the end uses iBluetoothTypes and
            // iStorageDatabase, so both must already be set before this runs.
            iConnectTimer = OpSystem.Current.CreateUiTimer(ConnectTimer_Tick, 500);
            iBluetoothDevices = new BluetoothDeviceDataSource();
            Device.Current.Bluetooth.DeviceFound += Bluetooth_DeviceFound;
            Device.Current.Bluetooth.SearchComplete += Bluetooth_SearchComplete;
            ConnectToSavedBluetoothDevice();
        }

        /// <summary>
        /// Yields lazily in a fixed order (headset, GPS, meter, printer, PIA) and skips empty
        /// fields; a thread is included whether or not it has started.
        /// </summary>
        public IEnumerable<BluetoothThread> GetCurrentBluetoothDevices()
        {
            if (iBluetoothHeadset != null)
            {
                yield return iBluetoothHeadset;
            }

            if (iBluetoothGpsReceiver != null)
            {
                yield return iBluetoothGpsReceiver;
            }
            
            if (iBluetoothMeter != null)
            {
                yield return iBluetoothMeter;
            }
            
            if (iBluetoothPrinter != null)
            {
                yield return iBluetoothPrinter;
            }

            if (iBluetoothPia != null)
            {
                yield return iBluetoothPia;
            }
        }

        public void BluetoothPinEntered(string aPin)
        {
            BluetoothDeviceDataRow device = iBluetoothDevices.SelectedItem;
            BluetoothTypeDataRow type = iBluetoothTypes.SelectedItem;

            // Ignored unless both a device and a type are selected.
            if (device != null && type != null)
            {
                // Bring the Taxi window to the front
                iWindowManager.BringToFront();

                // Save the pin for this device
                OpSystem.Current.BluetoothSetPin(device.Address, aPin);

                // Try to connect
                ConnectToBluetoothDevice(new BluetoothDevice(device.Name, device.Address, type.DeviceType), true);
            }
        }

        private bool UsingBluetoothDeviceType(BluetoothPort.BluetoothDeviceType aType)
        {
            BluetoothThread thread = GetCurrentBluetoothDevice(aType);
            // False when the field is null or its thread has not started.
            return (thread != null && thread.Started);
        }

        private BluetoothThread GetCurrentBluetoothDevice(BluetoothPort.BluetoothDeviceType aType)
        {
            switch (aType)
            {
                case BluetoothPort.BluetoothDeviceType.Headset: return iBluetoothHeadset;
                case BluetoothPort.BluetoothDeviceType.GpsReceiver: return iBluetoothGpsReceiver;
                case BluetoothPort.BluetoothDeviceType.Meter: return iBluetoothMeter;
                case BluetoothPort.BluetoothDeviceType.Printer: return iBluetoothPrinter;
                case BluetoothPort.BluetoothDeviceType.Pia: return iBluetoothPia;
                default: return null;
            }
        }

        private void KillBluetoothConnection(BluetoothPort.BluetoothDeviceType aType)
        {
            switch (aType)
            {
                case BluetoothPort.BluetoothDeviceType.Headset: if (iBluetoothHeadset != null) iBluetoothHeadset.Stop(); break;
                case BluetoothPort.BluetoothDeviceType.GpsReceiver: 
                    {
                        // Also tells the external GPS reader to stop expecting Bluetooth GPS, even
                        // when no receiver object exists.
                        if (iExternalGpsReader != null) iExternalGpsReader.ExpectingBluetoothGps = false; 
                        if (iBluetoothGpsReceiver != null) iBluetoothGpsReceiver.Stop();
                    }
                    break;
                case BluetoothPort.BluetoothDeviceType.Meter: if (iBluetoothMeter != null) iBluetoothMeter.Stop(); break;
                case BluetoothPort.BluetoothDeviceType.Printer: 
                {
                    if (iBluetoothPrinter != null)
                    {
                        iBluetoothPrinter.Stop();
                        // Printer listeners are notified only when a printer object existed to
                        // stop.
                        FirePrinterChanged();
                    }
                    break;
                }
                // The PIA is stopped through the controller whether or not iBluetoothPia is set.
                case BluetoothPort.BluetoothDeviceType.Pia: BtPiaController.Instance.Stop(); break;
            }
        }

        private void ConnectToSavedBluetoothDevice()
        {
            // Attempt to connect to any device types that are currently supported

            foreach (BluetoothDevice device in iStorageDatabase.BluetoothDevices.Load())
            {
                // Skips nulls, invalid entries and types this terminal does not currently offer.
                if (device != null && device.IsValid() && iBluetoothTypes.IsDeviceTypeAvailable(device.Type))
                {
                    ConnectToBluetoothDevice(device, false);
                }
            }
        }

        private void ConnectToBluetoothDevice(BluetoothDevice aDevice, bool aTesting)
        {
            // Any type not listed is ignored.
            switch (aDevice.Type)
            {
                case BluetoothPort.BluetoothDeviceType.Headset: 
                    ConnectToBluetoothHeadset(aDevice, aTesting); 
                    break;

                case BluetoothPort.BluetoothDeviceType.GpsReceiver: 
                    ConnectToBluetoothGpsReceiver(aDevice, aTesting);
                    break;

                case BluetoothPort.BluetoothDeviceType.Meter: 
                    ConnectToBluetoothMeter(aDevice, aTesting);
                    break;

                case BluetoothPort.BluetoothDeviceType.Printer: 
                    ConnectToBluetoothPrinter(aDevice, aTesting);
                    break;

                case BluetoothPort.BluetoothDeviceType.Pia:
                    ConnectToBluetoothPia(aDevice, aTesting);
                    break;
            }
        }

        private void ConnectToBluetoothHeadset(BluetoothDevice aDevice, bool aTesting)
        {
            iBluetoothHeadset = new BluetoothHeadset(aDevice);
            AddBluetoothEvents(iBluetoothHeadset, aTesting);
            iBluetoothHeadset.HeadsetAnswered += BluetoothHeadset_HeadsetAnswered;
            iBluetoothHeadset.Start();

            // During a test the headset rings at once, so the driver can confirm the link.
            if (aTesting)
            {
                iBluetoothHeadset.StartRinging();
            }
        }

        private void ConnectToBluetoothGpsReceiver(BluetoothDevice aDevice, bool aTesting)
        {
            iBluetoothGpsReceiver = new BluetoothGpsReceiver(aDevice);
            AddBluetoothEvents(iBluetoothGpsReceiver, aTesting);
            iBluetoothGpsReceiver.ReceivedData += BluetoothGpsReceiver_ReceivedData;
            iBluetoothGpsReceiver.Start();

            // Set after Start, so the external reader expects Bluetooth data only once the
            // receiver thread is running.
            if (iExternalGpsReader != null)
            {
                iExternalGpsReader.ExpectingBluetoothGps = true;
            }
        }

        private void ConnectToBluetoothMeter(BluetoothDevice aDevice, bool aTesting)
        {
            iBluetoothMeter = new BluetoothMeter(aDevice);
            AddBluetoothEvents(iBluetoothMeter, aTesting);
            iBluetoothMeter.ReceivedData += BluetoothMeter_ReceivedData;
            iBluetoothMeter.Start();
        }

        /// <summary>
        /// Sends data to the Bluetooth meter, if there is one.
        /// </summary>
        public void BluetoothMeterWrite(byte[] aData, int aCount)
        {
            // Writes are dropped silently when no meter thread exists.
            if (iBluetoothMeter != null)
            {
                iBluetoothMeter.Write(aData, aCount);
            }
        }

        private void ConnectToBluetoothPrinter(BluetoothDevice aDevice, bool aTesting)
        {
            iBluetoothPrinter = new BluetoothPrinter(aDevice);
            AddBluetoothEvents(iBluetoothPrinter, aTesting);
            iBluetoothPrinter.PrintingComplete += OnPrinterPrintingComplete;
            iBluetoothPrinter.Start();
            // Listeners are notified right after starting, before the connection is known to be
            // complete.
            FirePrinterChanged();
        }

        private void ConnectToBluetoothPia(BluetoothDevice aDevice, bool aTesting)
        {
            iBluetoothPia = new BluetoothPia(aDevice);
            AddBluetoothEvents(iBluetoothPia, aTesting);

            // The PIA thread is not started here; it is handed to the controller together with the
            // PIA configuration.
            BtPiaController.Instance.Start(iBluetoothPia, Configuration.Current.GetBtPiaConfig());
        }

        private void AddBluetoothEvents(BluetoothThread aDevice, bool aTesting)
        {
            // Only test connections report completion, so a connection restored at startup raises
            // no completion callback.
            if (aTesting)
            {
                aDevice.ConnectionComplete += OnBluetoothDeviceConnectionComplete;
            }
        }

        private void StartBluetoothDeviceTest()
        {
            BluetoothDeviceDataRow device = iBluetoothDevices.SelectedItem;
            BluetoothTypeDataRow type = iBluetoothTypes.SelectedItem;

            if (device != null && type != null)
            {
                // Without a pin requirement, the device connects at once in testing mode.
                if (OpSystem.Current.BluetoothPinRequired)
                {
                    // Ask the user to enter the pin of the device
                    string defaultPin = type.DeviceType == BluetoothPort.BluetoothDeviceType.Pia ? "1234" : "0000";
                    Zaltelio.Taxi.Application.MainForm.Instance.PopUpNumericEntryScreen("BluetoothPinScreen.Title", defaultPin, 8, ValueEntryAction.BluetoothPin, false);
                }
                else
                {
                    ConnectToBluetoothDevice(new BluetoothDevice(device.Name, device.Address, type.DeviceType), true);
                }
            }
        }

        private void HeadsetAcceptJob()
        {
            // Headset answers accept a job only when the job parameters allow it.
            if (Configuration.Current.Job.AllowHeadsetAcceptJobs)
            {
                iUserInterface.AcceptJob();
            }
        }

        private bool SaveBluetoothDevices()
        {
            List<BluetoothDevice> devices = new List<BluetoothDevice>();

            foreach (BluetoothThread device in GetCurrentBluetoothDevices())
            {
                // Only started threads are saved, so a device that failed to start is not
                // reconnected next time.
                if (device.Started)
                {
                    devices.Add(device);
                }
            }

            return iStorageDatabase.BluetoothDevices.Save(devices);
        }

        private void Bluetooth_DeviceFound(string aName, string aAddress)
        {
            // Scan callbacks are moved to the UI thread, like UpdateAutoplottingState.
            if (Zaltelio.UI.Controls.Window.Synchroniser.InvokeRequired)
            {
                Zaltelio.UI.Controls.Window.Synchroniser.Invoke(new BluetoothHandler.OnDeviceFoundDelegate(Bluetooth_DeviceFound), new object[] { aName, aAddress });
                return;
            }

            // Devices with these name prefixes are listed only when their name contains "MDT<id>
            // ". For example, MdtId 42 needs "MDT42 ". Other names, and a null name, pass without
            // this check.
            if (aName != null && (aName.StartsWith("Ezurio blu2i") || aName.StartsWith("GPC PIA")))
            {
                string deviceType = string.Format("MDT{0} ", Configuration.Current.Identity.MdtId);

                if (aName.IndexOf(deviceType) < 0)
                {
                    return;
                }
            }

            for (int i = 0; i < iBluetoothDevices.Count; i++)
            {
                BluetoothDeviceDataRow row = iBluetoothDevices[i];
                // Matches by address, so a device found again updates its name in place instead of
                // adding a duplicate row.
                if (row.Address == aAddress)
                {
                    row.Name = aName;
                    iBluetoothDevices.Update(i, row);
                    return;
                }
            }

            iBluetoothDevices.Add(new BluetoothDeviceDataRow(aName, aAddress));
            iBluetoothDevices.Update();
        }

        #endregion

        #region CommHandler

        private AwaitResponseManager iAwaitResponseManager;

        private CommHandler iCommHandler;

        #endregion

        #region Comms

        /// <summary>
        /// Timer fields here are created outside the code shown; only iConnectTimer is created in
        /// this file.
        /// </summary>
        private ZaltelioTimer iNoCommTimer;
        private ChannelChanger iRadioChannelChanger;
        private Zaltelio.Comms.Ping.LocationCache iLocationCache;
        private SimpleAction iCommsAction;

        #endregion

        #region Commands

        private CommandsDataSource iCommands;

        private ShortcutDataSource iShortcuts;

        private MapConfigDataSource iMapConfig;

        /// <summary>
        /// Environment.TickCount of the last acked command or plot; 0 means none yet. Read by
        /// SecondsTillAllowCommand and CanSendCommand.
        /// </summary>
        private int iLastCommandAckTime;
        /// <summary>
        /// Holds a command number, a zone number or a zone enquiry number, depending on
        /// iCurrentCommandMessage.
        /// </summary>
        private int iCurrentCommand;
        /// <summary>
        /// 0xff means the command is not tied to a job stage.
        /// </summary>
        private byte iCurrentCommandJobStage;
        private MobileToBaseMessage iCurrentCommandMessage;
        /// <summary>
        /// True from a ringback send until the next ack or nak.
        /// </summary>
        private bool iDoingRingback;

        #endregion

        #region CreditCard

        private CreditCardDataSource iCreditCardInformation;

        #endregion

        #region Diagnostics

        private GprsDiagnosticsDataSource iGprsDiagnostics;
        private GprsDiagnosticsDataSource iExternalGprsDiagnostics;
        private RadioDiagnosticsDataSource iRadioDiagnostics;

        private bool iSentPowerOn;
        private bool iConnectedOnGprs;

        #endregion

        #region DriverMessages

        private DriverMessageDataSource iDriverMessages;
        
        private short iDriverMessageNumber;

        private string iDriverMessageResponse;

        private string iDriverMessageFull;

        #endregion

        #region Emergencies

        private Emergency iCurrentEmergency;

        private EmergencyState iEmergencyState;

        private byte iEmergencyCycles;

        private bool iEmergencyVoiceControl;

        private ZaltelioTimer iEmergencyTimer;

        #endregion

        #region FareCalculation

        private FareDataSource iFareInformation;

        #endregion

        #region ReceiptGeneration

        private SignatureDataSource iSignatureDataSource;

        private byte[] iReceiptLogo;

        #endregion

        #region FormRequest

        private FormRequestDataSource iFormRequest;

        #endregion

        #region Gps

        private GpsReader iInternalGpsReader;
        /// <summary>
        /// May be null; the Bluetooth GPS connect and kill paths toggle its ExpectingBluetoothGps.
        /// </summary>
        private ExternalGpsReader iExternalGpsReader;

        private GpsData iCurrentInternalGpsData;
        private GpsData iCurrentExternalGpsData;

        private GpsDiagnosticsDataSource iInternalGpsDiagnostics;
        private GpsDiagnosticsDataSource iExternalGpsDiagnostics;

        private GpsReader.GpsState iGpsState;

        private int iNoGpsDetectedTime;

        private int iGpsPersistTime;

        private bool iMapError;

        private bool iWarnNoGps;

        #endregion

        #region Jobs

        private CurrentJobActionDataSource iCurrentJobActions;

        private JobDataSource iJobsHistory;

        private ushort iMdtJobSequenceNum; // Unique identifier for job relative to this MDT

        private MdtJobStatus iJobStatus; // Status of the current job

        private FavouriteAddressDataRow iChosenDestination;

        #endregion 

        #region Logins

        private bool iAwaitingCardInfoResponse;

        #endregion

        #region Map

        private NavigationTree iNavigationTree;

        #endregion

        #region MapViews

        private MapViewDataSource iMapViews;

        #endregion
        
        #region Messages

        private MessageDataSource iMessageHistory;

        private int iLastMsgReceiveTime;

        #endregion

        #region Meter

        private MeterData iMeterData;

        private MeterTotalizer iMeterTotalizer;

        private Zaltelio.Taxi.Data.Diagnostics.MeterDiagnosticsDataSource iMeterDiagnostics;

        private ExternalMeterHandler iExternalMeterHandler;

        private ZaltelioTimer iEnableMeterTimer;

        private MobileToBaseMessage iExternalMeterFareMessage;

        private byte[] iExternalMeterFareData;
        private byte[] iInternalMeterFareData;
        private bool iMeterActive;
        private bool iQueryTariffToHire = false;
        private bool iDownloadMeterToHire = false;
        /// <summary>
        /// Checked in SendCurrentCommand, so picking up does not start the fare calculation twice.
        /// </summary>
        private bool iFareCalculationStarting = false;

        private bool iStartMeterWhenPickedUp;
        private MeterMessage iMeterMessage;
        private bool iDisableMeterByMessage;
        private bool iDisableMeterByGprsTimeout;
        private bool iExternalCardTransactionInProgress;
        #endregion

        #region Pis

        private AddressLookupDataSource iLookupAddresses;

        #endregion

        #region Plugins

        private ConfigSecurityError iConfigSecurityError;

        private bool iParametersChanged;

        #endregion

        #region ReceiptPrinting

        private Zaltelio.Core.Printing.Printer iPrinter;

        private bool iPrinting;

        #endregion

        #region Storage

        private PulseCalibrationDataSource iPulseCalibration;
        private DistanceUnitsDataSource iDistanceUnits;

        private UpdateHandler iRemoteUpdateHandler;

        /// <summary>
        /// Used to bring the flights screen or the main window to the front and to set the window
        /// title.
        /// </summary>
        private Zaltelio.UI.WindowManagement.WindowManager iWindowManager;

        #endregion

        private bool iPowerSaving;

        private ZaltelioTimer iBackgroundTimer;

        private ZaltelioTimer iIdleTaskTimer;

        private bool iVehicleMoving;

        private string iDocumentNumber;
        private byte iEta;

        private byte iBackgroundTariffWaitCount;

        private ExternalCardHandler iExternalCardHandler;
        private ExternalCardParameters iExternalCardParameters;
        private ExternalCardTransaction iCurrentExternalCardTransaction;
        private ExternalCardTransactionDataSource iExternalCardTransactionDataSource;

        private bool iSynchroniseTransactionsEnabled;
        private bool iExternalCardHandlerAvailable;

        private ExternalCardTransaction.Mode iExternalCardTransactionMode;
        private ExternalCardConfigAction iExternalCardConfigAction;

        private bool iReceivedStartUpInfo;
        private CustomDestinationDataSource iCustomDestinations;

        private bool iMeterEmulationEnabled;

        private bool iMeterEmulationOn;

        private string iLoyaltyPassword;

        private ThemesDataSource iThemes;

        /// <summary>
        /// One of the three conditions for the compressed form in TransmitCommand.
        /// </summary>
        private bool iCompressedCommandHeading;

        private TxStatsDataSource iCurrentTxStatistics;
        private TxStatsDataSource iOverallTxStatistics;

        /// <summary>
        /// Its Bids selection supplies the zone for ExecuteBid.
        /// </summary>
        private ZoneDataSource iZonesInformation;
        private ZoneChannelsInfo iZoneChannelsInfo;
        private ZoneLocator iZoneLocator;

        private CustomDestinationDataRow iEditCustomDestination;

        private string iLoginPin;

        private string iRawTrack2Data;

        private ZonesSortDataSource iZoneSortMethods;
        private ZoneSortMethod iDefaultZoneSortMethod;

        private int iEnquirySequenceNumber;
        private byte iEnquiryExpectedResponse;
        private byte[] iEnquiryResponse;
        private SimpleAction iEnquiryAction;

        private bool iEnableRejectTypes;

        private bool iWrongTerminalTypeWarningShown;

        private Action<bool> iWorkingAccountSelectionPrompt;


        #endregion
    }
}
