/*
 * Handles incoming central-system packets that change the driver's status, callsigns, enquiries
 * and messages, and manages the taxi meter: an internal metrology-backed meter plus an optional
 * external meter handler. Each packet handler decodes a message object and either routes it to the
 * shared HandleStatusMessage or raises user messages. Meter hiring runs through a chain of
 * prerequisites (calibration, enable flag, timetable, printer, GPS, tariff) before the meter
 * starts, and several flags such as iStartMeterWhenPickedUp and iFareCalculationStarting carry a
 * pending hire across later status updates. CreateExternalMeter must run before CreateMeterData so
 * that StartExternalMeter there has a handler to start.
 */
using System;
using System.Text;
using Zaltelio.Core.Data;
using Zaltelio.Core.Printing;
using Zaltelio.Core.Threading;
using Zaltelio.Comms;
using Zaltelio.Comms.EventLog;
using Zaltelio.Core;
using Zaltelio.Core.IO;
using Zaltelio.Taxi.Data.Commands;
using Zaltelio.Taxi.Data.Diagnostics;
using Zaltelio.Taxi.Data.Jobs;
using Zaltelio.Taxi.Data.Meter;
using Zaltelio.Taxi.Data.Meter.F1;
using Zaltelio.Taxi.Data.Meter.Novax;
using Zaltelio.Taxi.Data.Messages;
using Zaltelio.Taxi.Data.Zones;
using Zaltelio.Devices;
using Zaltelio.Locales;
using Zaltelio.Metrology;
using Zaltelio.Metrology.Calibration;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using static Zaltelio.Parameters.Globals;
using Zaltelio.Parameters.Network;
using Zaltelio.UI.Controls;
using Comms;

namespace Zaltelio.Taxi.Data
{
    /// <summary>
    /// Holds the data manipulation methods.
    /// </summary>
    public partial class TaxiDataSource : TaxiLogic, IEventInitialiser
    {
        /// <summary>
        /// Handle the status message received from central system
        /// </summary>
        private void HandleStatusMessage(StatusMessage aMessage)
        {
            // Recorded inside the lock but acted on only after it is released, so
            // ExternalCreditCardDriverChanged runs without holding iCallsignLock.
            bool externalCreditCardDriverChanged = false;
            lock (iCallsignLock)
            {
                // An empty callsign in the message means "unchanged": the stored value is copied
                // back into the message so later consumers always see a callsign. For example,
                // stored "A12" and message "" leaves the message with "A12" and no change flag;
                // message "B7" stores "B7" and sets the flag.
                if (aMessage.DriverCallsign.Length > 0)
                {
                    if (iDriverCallsign != aMessage.DriverCallsign)
                    {
                        iDriverCallsign = aMessage.DriverCallsign;
                        externalCreditCardDriverChanged = true;
                    }
                }
                else
                {
                    aMessage.DriverCallsign = iDriverCallsign;
                }

                // Unlike the driver callsign, a vehicle callsign change raises no notification;
                // any non-empty value simply replaces the stored one.
                if (aMessage.VehicleCallsign.Length > 0)
                {
                    iVehicleCallsign = aMessage.VehicleCallsign;
                }
                else
                {
                    aMessage.VehicleCallsign = iVehicleCallsign;
                }
            }

            // Status must be updated before UpdateMeterSurge, because the surge choice depends on
            // the new Busy state and current job.
            MdtStatus.Instance.Update(aMessage);
            UpdateMeterSurge();

            if (MdtStatus.Instance.NeedDestination)
            {
                PopUpSelectDestinationScreen(MdtStatus.Instance.SelectDestinationMandatory);
            }
            else
            {
                // A previously chosen destination is kept while busy and discarded once the status
                // is no longer busy.
                if (iChosenDestination != null && MdtStatus.Instance.Busy == false)
                {
                    iChosenDestination = null;
                }
            }

            // Hidden status messages still update status, zone and autoplot state, but raise no
            // user message and do not re-enable the meter.
            if (!aMessage.Hidden)
            {
                if (!Device.Current.IsDriverCompanion)
                {
                    UserMessageReceived(aMessage.CreateUserMessage(), UserMessagePopupMode.Normal);
                }

                // A NewStatusMessage is excluded because CommHandler_NewStatusReceived has already
                // set iDisableMeterByMessage from its own EnableMeter flag before calling here.
                if (Configuration.Current.Meter.EnableMeterOnStatus && aMessage is NewStatusMessage == false)
                {
                    iDisableMeterByMessage = false;
                }
            }

            //Update the display zone if needed
            if (Configuration.Current.Misc.AutoZoneSelect)
            {
                iZonesInformation.SetSelectedZone(aMessage.DisplayZone);
            }

            iAutoPlotHandler.StatusReceived(aMessage.Mode, aMessage.Zone);

            if (externalCreditCardDriverChanged)
            {
                ExternalCreditCardDriverChanged();
            }

            // Completes a hire deferred by HireMeter's picked-up branch: if the job is no longer
            // busy the pending start is dropped, and once status shows picked up the meter is
            // hired. The flag is cleared first; HireMeter cannot set it again here because its
            // picked-up branch needs PickedUp to be false.
            if (iStartMeterWhenPickedUp && MdtStatus.Instance.Initialised)
            {
                if (!MdtStatus.Instance.Busy)
                {
                    iStartMeterWhenPickedUp = false;
                }
                else if (MdtStatus.Instance.PickedUp)
                {
                    iStartMeterWhenPickedUp = false;
                    HireMeter();
                }
            }
        }

        /// <summary>
        /// Sends the enquiry response, if we have one.
        /// </summary>
        /// <param name="aSource">The source.</param>
        private bool DoSendEnquiryResponse(MessageSource aSource)
        {
            // Returns false when there is no stored response, so nothing is transmitted; retries
            // use the command retry count rather than the message retry count.
            if (iEnquiryResponse != null)
            {
                //Send the enquiry response
                TransmitMessage(MobileToBaseMessage.EnquiryResponse, true, false, iEnquiryResponse, Configuration.Current.Command.CommandRetries,
                                aSource);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles the user message received.
        /// </summary>
        /// <param name="aPacket">The packet.</param>
        private void CommHandler_UserMessageReceived(Packet aPacket)
        {
            //Process a user text message.
            MessageDataRow messageDataRow = MessageDataRow.ParseMessage(aPacket);
            // Broadcast packets are shown without the message indicator unless configuration asks
            // for it; addressed messages always use the normal mode.
            UserMessagePopupMode popupMode = UserMessagePopupMode.Normal;
            if (aPacket.IsBroadcast() && Configuration.Current.Message.ShowIndicatorForGlobalMessages == false)
            {
                popupMode = UserMessagePopupMode.NoIndicator;
            }
            UserMessageReceived(messageDataRow, popupMode);
        }

        /// <summary>
        /// Handles the status position message handler.
        /// </summary>
        /// <param name="aPacket">The packet.</param>
        private void CommHandler_StatusPositionMessageHandler(Packet aPacket)
        {
            StatusMessage msg = new StatusMessage(aPacket);
            HandleStatusMessage(msg);
        }

        /// <summary>
        /// Handles the extended status message received.
        /// </summary>
        /// <param name="aPacket">The packet.</param>
        private void CommHandler_ExtendedStatusMessageReceived(Packet aPacket)
        {
            ExtendedStatusMessage msg = new ExtendedStatusMessage(aPacket);
            HandleStatusMessage(msg);
        }

        /// <summary>
        /// Handle urgent messages.
        /// </summary>
        /// <param name="aPacket">The packet.</param>
        private void CommHandler_UrgentMessageHandler(Packet aPacket)
        {
            // The packet body is parsed from offset 0 as a special job record, whose urgent
            // message type selects how it is presented.
            JobSpecialDataRow job = new JobSpecialDataRow(aPacket.data, 0);
            MessageDataRow messageDataRow = null;
            UserMessagePopupMode popupMode = UserMessagePopupMode.Normal;
            bool addMessage = true;

            // Any urgent message type not listed below leaves messageDataRow null, so the packet
            // is then ignored.
            job.SetPickupDueToday();

            switch (job.UrgentMessageType)
            {
                case UrgentMessageTypes.SpecialJobMessageTransfer:
                    messageDataRow = new MessageDataRow(job.ShortLineText, MessageDataRow.MessageType.Urgent);
                    // Whether a special job transfer is kept as a message depends on
                    // configuration; when it is not, it goes to the job history path below.
                    addMessage = Configuration.Current.Message.StoreSpecialJobAsMessage;
                    break;
                case UrgentMessageTypes.FreeTextWithTimer:
                    string text = job.ShortLineText;
                    messageDataRow = new MessageDataRow(text, MessageDataRow.MessageType.Normal);
                    // Free text is built as a Normal message, so it does not wake the screen or
                    // cancel a transmit, only suppresses the popup timer.
                    popupMode = UserMessagePopupMode.NoTimer;
                    break;
                case UrgentMessageTypes.DelayedCancelJob:
                    messageDataRow = new MessageDataRow(job.ShortLineText, MessageDataRow.MessageType.Urgent);
                    popupMode = UserMessagePopupMode.CancelJob;
                    // A delayed cancel is never stored as a message; it is added to job history
                    // and shown in cancel-job popup mode.
                    addMessage = false;
                    break;
            }

            if (messageDataRow != null)
            {
                // Only urgent messages wake the device and cancel any transmit in progress, so the
                // driver sees them immediately.
                if (MessageDataRow.MessageType.Urgent == messageDataRow.Type)
                {
                    //Wake the confirmation screen up...
                    WakeUp();

                    //Cancel any transmit that is in progress.
                    CancelTransmit();
                }

                // Driver companion devices always take the user message path, even for messages
                // that would otherwise be routed to the job history.
                if (addMessage || Device.Current.IsDriverCompanion)
                {
                    UserMessageReceived(messageDataRow, popupMode);
                }
                else
                {
                    AddToJobHistory(aPacket.data, job);
                    iUserInterface.ShowUserMessage(messageDataRow, popupMode);
                }
            }
        }

        /// <summary>
        /// Handles the short status message received.
        /// </summary>
        /// <param name="aPacket">The packet.</param>
        private void CommHandler_ShortStatusMessageReceived(Packet aPacket)
        {
            // Parse can return null for a packet it cannot decode; such packets are dropped
            // without touching status.
            ShortStatusMessage msg = ShortStatusMessage.Parse(aPacket.data);
            if (msg != null)
            {
                HandleStatusMessage(msg);     
            }
        }

        /// <summary>
        /// Handles the logged off message received.
        /// </summary>
        /// <param name="aPacket">The packet.</param>
        private void CommHandler_LoggedOffReceived(Packet aPacket)
        {
            LoggedOffMessage msg = new LoggedOffMessage(aPacket.data);
            MdtStatus.Instance.LoggedOff();
            // The meter stays disabled after log-off unless the message explicitly allows it.
            iDisableMeterByMessage = msg.EnableMeter == false;

            lock (iCallsignLock)
            {
                // Clearing the stored callsign means the next status carrying any non-empty driver
                // callsign counts as a driver change, while a status with an empty callsign is
                // filled with the empty value.
                iDriverCallsign = string.Empty;
            }

            if (msg.Message != null)
            {
                UserMessageReceived(msg.Message, UserMessagePopupMode.Normal);
            }
        }

        /// <summary>
        /// Handles the new status received.
        /// </summary>
        /// <param name="aPacket">The packet.</param>
        private void CommHandler_NewStatusReceived(Packet aPacket)
        {
            NewStatusMessage msg = new NewStatusMessage(aPacket.data);
            iDisableMeterByMessage = !msg.EnableMeter;
            HandleStatusMessage(msg);
        }

        /// <summary>
        /// Called when [cancel user enquiry received].
        /// </summary>
        /// <param name="aPacket">The packet.</param>
        private void OnCancelUserEnquiryReceived(Packet aPacket)
        {
            byte[] messageBytes = aPacket.data;
            // Needs at least 5 bytes: byte 0 is skipped, bytes 1 to 4 hold the sequence number,
            // and any remainder is the text. A 5-byte packet gives an empty message string.
            if (messageBytes.Length >= sizeof(Int32) + sizeof(Byte))
            {
                Int32 sequenceNumber = BitConverter.ToInt32(messageBytes, 1);
                string message = Locale.Current.Encoding.GetString(messageBytes, 1 + sizeof(Int32),
                                                                   messageBytes.Length - (1 + sizeof(Int32)));

                // A cancel only applies to the enquiry currently held; one with a different
                // sequence number is ignored.
                if (sequenceNumber == iEnquirySequenceNumber)
                {
                    MessageDataRow messageDataRow = new MessageDataRow(message,
                                                                       MessageDataRow.MessageType.Urgent);
                    iUserInterface.OnCancelUserEnquiry(sequenceNumber);
                    UserMessageReceived(messageDataRow, UserMessagePopupMode.Normal);
                }
            }
        }

        /// <summary>
        /// Called when [user enquiry received].
        /// </summary>
        /// <param name="aPacket">The packet.</param>
        private void OnUserEnquiryReceived(Packet aPacket)
        {
            EnquiryMessage enquiryMessage = EnquiryMessage.Parse(aPacket.data);

            // An enquiry repeating the current sequence number is ignored, so a retransmitted
            // enquiry does not reopen the screen or reset the expected response.
            if (enquiryMessage != null && enquiryMessage.SequenceNumber != iEnquirySequenceNumber)
            {
                iEnquirySequenceNumber = enquiryMessage.SequenceNumber;
                iEnquiryExpectedResponse = enquiryMessage.ExpectedResponse;
                iUserInterface.OnUserEnquiryReceived(enquiryMessage);
            }
        }

        /// <summary>
        /// Handles the passenger info handler.
        /// </summary>
        /// <param name="aPacket">The packet.</param>
        private void CommHandler_PassengerInfoHandler(Packet aPacket)
        {
            int length = aPacket.header.length;
            // The header length must exceed 1 before the body is parsed; shorter packets are
            // discarded.
            if (length > 1) // must have at least some data
            {
                UserMessagePopupMode popupMode = UserMessagePopupMode.Normal;
                PassengerInfoMessage messageReceived = new PassengerInfoMessage(aPacket.data);

                // The message is formatted using the validity of the previously stored passenger
                // location, because PassengerLocation is replaced only afterwards.
                string message = iUserInterface.FormatPassengerMessage(messageReceived.Message, messageReceived.Coordinate, PassengerLocation.Valid);

                // A valid coordinate both switches the popup to passenger mode and replaces the
                // stored location; an invalid one leaves the old location in place.
                if (messageReceived.Coordinate.Valid)
                {
                    popupMode = UserMessagePopupMode.Passenger;
                    PassengerLocation = messageReceived.Coordinate;
                }

                // When formatting yields no text no popup is raised, although a valid location has
                // still been stored.
                if (!String.IsNullOrEmpty(message))
                {
                    MessageDataRow msg = new MessageDataRow(message,
                                                            MessageDataRow.MessageType.Normal);
                    UserMessageReceived(msg, popupMode);
                }
            }
        }

        /// <summary>
        /// The handler which is invoked when the external meter changes its message.
        /// </summary>
        public event SimpleAction MeterMessageChanged; 

        /// <summary>
        /// Get the MeterData
        /// </summary>
        public MeterData MeterData
        {
            get { return iMeterData; }
        }

        /// <summary>
        /// Do we have an external meter?
        /// </summary>
        public bool HaveExternalMeter
        {
            // False when the configured meter type is not one mapped in CreateExternalMeter or no
            // meter is configured.
            get { return iExternalMeterHandler != null; }
        }

        /// <summary>
        /// Gets the meter totalizer.
        /// </summary>
        internal MeterTotalizer MeterTotalizer
        {
            get { return iMeterTotalizer; }
        }

        /// <summary>
        /// Gets the meter diagnostics.
        /// </summary>
        internal MeterDiagnosticsDataSource MeterDiagnostics
        {
            get { return iMeterDiagnostics; }
        }

        /// <summary>
        /// A flag telling if the on-board meter is active.
        /// </summary>
        public bool MeterActive
        {
            // True while either the flag set through this property or the internal meter is
            // running; the read is taken under the same lock as the setter.
            get
            {
                bool result;
                lock (iMeterActiveLock)
                {
                    result = iMeterActive || InternalMeterActive;
                }
                return result;
            }
            set
            {
                lock (iMeterActiveLock)
                {
                    iMeterActive = value;
                    // Turning the meter flag off also turns off meter emulation, inside the lock
                    // so both change together.
                    if (value == false)
                    {
                        SetMeterEmulation(false);
                    }
                }
            }
        }

        /// <summary>
        /// Is the internal meter going, and is using meter display mode.
        /// </summary>
        public bool InternalMeterActive
        {
            get
            {
                // False until CreateMeterData has created iMeterData, and whenever configuration
                // uses neither meter nor fare calculator.
                return Configuration.Current.Meter.UsingMeterOrFareCalculator &&
                    iMeterData != null && iMeterData.MeterOn;
            }
        }

        /// <summary>
        /// Have we got a valid ON-BOARD Meter message?
        /// </summary>
        public bool ShowMeterMessage
        {
            get
            {
                // MeterMessage.None is the only value meaning no message; HideMeterMessage sets
                // it.
                return (iMeterMessage != MeterMessage.None);
            }
        }

        /// <summary>
        /// Get the Meter Message
        /// </summary>
        public MeterMessage MeterMessage
        {
            get { return iMeterMessage; }
        }

        /// <summary>
        /// Return the meter as a metering library totalizer
        /// so that it may be plugged into system messages
        /// </summary>
        public ITotalizer GetMeterTotalizer()
        {
            return iMeterTotalizer;
        }

        /// <summary>
        /// Starts the external meter.
        /// </summary>
        public void StartExternalMeter()
        {
            if (iExternalMeterHandler != null)
            {
                iExternalMeterHandler.Start();
            }
        }

        /// <summary>
        /// Stops the external meter.
        /// </summary>
        /// <param name="aWait">if set to <c>true</c> [wait].</param>
        public void StopExternalMeter(bool aWait)
        {
            if (iExternalMeterHandler != null)
            {
                iExternalMeterHandler.Stop(aWait);
            }
        }

        /// <summary>
        /// Requests the external meter fare.
        /// </summary>
        public void RequestExternalMeterFare()
        {
            if (iExternalMeterHandler != null)
            {
                iExternalMeterHandler.RequestFare();
            }
        }

        /// <summary>
        /// Sets the meter extras.
        /// </summary>
        /// <param name="aExtras">The extras.</param>
        public void SetMeterExtras(uint aExtras)
        {
            // The internal meter takes extras only while running, whereas an external handler is
            // always passed them.
            if (iMeterData.MeterOn)
            {
                iMeterData.Extras = aExtras;
            }

            if (iExternalMeterHandler != null)
            {
                iExternalMeterHandler.SetExtras(aExtras);
            }
        }

        /// <summary>
        /// Sends the download meter request.
        /// </summary>
        public bool SendDownloadMeterRequest()
        {
            bool result = false;

            // When not calibrated, CheckCalibrated sets the NotCalibrated message and this returns
            // false without sending anything.
            if (CheckCalibrated())
            {
                //Check if we need the timetable first...
                if (iMeterData.TimetableReceived)
                {
                    result = SendDownloadMeterTariffRequest();
                }
                else
                {
                    result = iAwaitResponseManager.ShowAwaitResponseScreen(DoSendMeterTimetableRequest, MessageSource.TariffList, AwaitDataMode.AwaitTimetable);
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the download meter tariff request.
        /// </summary>
        public bool SendDownloadMeterTariffRequest()
        {
            return iAwaitResponseManager.ShowAwaitResponseScreen(DoSendMeterTariffRequest, MessageSource.TariffList, AwaitDataMode.AwaitTariff);
        }

        /// <summary>
        /// Hire the meter
        /// </summary>
        public bool HireMeter()
        {
            bool result = false;

            // UpdateMeterMessage returns true only when calibrated, enabled, timetable received
            // and printer detected; a meter already running internally is not hired again.
            if (UpdateMeterMessage() && !InternalMeterActive)
            {
                // With a GPS-based meter and no permission to run without GPS, a missing fix
                // blocks the hire and shows the invalid GPS message.
                if (Configuration.Current.Meter.UsingGpsMeterOrFareCalculator && !Configuration.Current.Meter.AllowNoGps &&
                    !CurrentGpsPosition.HaveGpsFix)
                {
                    SetMeterMessage(MeterMessage.InvalidGps);
                    return false;
                }

                // The branches below are tried in order, and each of the first three sends a
                // request instead of starting the meter; the flags set here record that the
                // request was made in order to hire. Only the final branch starts the meter, and
                // it leaves result false, so true means a request or command was sent.
                if (iMeterData.IsTariffQueryRequired())
                {
                    iQueryTariffToHire = true;
                    result = iAwaitResponseManager.ShowAwaitResponseScreen(DoSendQueryTariffMessage,
                        MessageSource.TariffList, AwaitDataMode.AwaitChangeTariff);
                }
                else if (!iMeterData.TariffReceived)
                {
                    iDownloadMeterToHire = true;
                    result = SendDownloadMeterTariffRequest();
                }
                else if (DeviceSecurity.Current.SystemSettings.RespectPickedUpTolerance &&
                    DeviceSecurity.Current.SystemSettings.MeterOnImpliesPob &&
                    MdtStatus.Instance.PickedUp == false)
                {
                    // Sends the picked-up command and defers the start: HandleStatusMessage hires
                    // the meter once status reports picked up. The pending flag is set only if the
                    // send succeeded.
                    result = SendCommand(CommandNumber.PickedUp, 0xff);
                    iStartMeterWhenPickedUp = result;
                    // Cleared so that the deferred hire from HandleStatusMessage does not send the
                    // current command.
                    iFareCalculationStarting = false;
                }
                else
                {
                    // Drops any fare from a previous hire so ShoutInternalMeterFare cannot resend
                    // it.
                    iInternalMeterFareData = null;
                    iMeterData.StartMeter();

                    if (Configuration.Current.Meter.SendMeterOn)
                    {
                        SendMeterMessage(iMeterData.BuildHiredMessage(), MessageSource.Normal);
                    }

                    MdtStatus.Instance.MakeBusy(null, DeviceSecurity.Current.SystemSettings.MeterOnImpliesPob);
                    MdtStatus.Instance.UpdateMeterIndicator(iMeterEmulationOn);

                    // Set by BeginFareCalculation; the current command is sent only after the
                    // meter has started, and the flag is cleared so it is sent once.
                    if (iFareCalculationStarting)
                    {
                        iFareCalculationStarting = false;
                        SendCurrentCommand();
                    }
                    iUserInterface.OnMeterHired();
                }
            }

            return result;
        }

        /// <summary>
        /// End the meter hire.
        /// </summary>
        public bool EndHireMeter()
        {
            // The fare message is built before StopMeter, while the meter data still describes the
            // running hire.
            iInternalMeterFareData = iMeterData.BuildFareMessage();
            iMeterData.StopMeter();
            SetMeterEmulation(false);

            // The fare is kept in iInternalMeterFareData, so ShoutInternalMeterFare can be called
            // again until the next hire clears it.
            bool result = ShoutInternalMeterFare();

            // Save totalizer data
            iStorageDatabase.MeterTotalizer.Save(iMeterTotalizer);

            UpdateMeterSurge();
            // The return value only reports whether the fare shout was started; the totalizer is
            // saved and the UI notified regardless.
            UpdateAutoplottingState(true);

            iUserInterface.OnMeterForHire();
            return result;
        }

        /// <summary>
        /// Shout the internal message fare.
        /// </summary>
        /// <returns>Returns true if we are shouting the data.</returns>
        public bool ShoutInternalMeterFare()
        {
            // Short-circuits: the await screen is shown only when meter-off sending is configured
            // and a fare exists; otherwise false is returned with nothing sent.
            return Configuration.Current.Meter.SendMeterOff && iInternalMeterFareData != null &&
                iAwaitResponseManager.ShowAwaitResponseScreen(DoSendMeterOffMessage, MessageSource.EndOfHire, AwaitDataMode.None);
        }

        /// <summary>
        /// Reset/clear the shift meter totals.
        /// This will start a new shift.
        /// </summary>
        public void ResetShiftMeterTotals()
        {
            // Surge is zeroed separately because it is tracked alongside the library totals and
            // restored from the database, not from the metrology library.
            iMeterTotalizer.ShiftTotals.Update(MetrologyLib.ResetShiftTotals());
            iMeterTotalizer.ShiftTotals.Surge = 0;

            // Save totalizer data
            iStorageDatabase.MeterTotalizer.Save(iMeterTotalizer);
        }

        /// <summary>
        /// Sets the on-board meter message.
        /// </summary>
        /// <param name="aMessage">A message.</param>
        public void SetMeterMessage(MeterMessage aMessage)
        {
            // When the meter is not in use, any requested message is replaced by Disabled; the
            // change event is raised on every call even if the value is the same.
            iMeterMessage = Configuration.Current.Meter.UsingMeter ? aMessage : MeterMessage.Disabled;

            //Invoke the event to update the meter message.
            if (MeterMessageChanged != null)
            {
                MeterMessageChanged();
            }
        }

        /// <summary>
        /// Sets whether the meter is emulated (the MDT goes off air as with the meter on).
        /// </summary>
        private void SetMeterEmulation(bool aOn)
        {
            iMeterEmulationOn = aOn;
        }

        /// <summary>
        /// Hides the meter message.
        /// </summary>
        public void HideMeterMessage()
        {
            iMeterMessage = MeterMessage.None;

            //Invoke the event to update the meter message.
            if (MeterMessageChanged != null)
            {
                MeterMessageChanged();
            }
        }

        /// <summary>
        /// Updates the fare from meter.
        /// </summary>
        /// <param name="aFare">The FARE value.</param>
        /// <param name="aExtras">The extras value</param>
        public void UpdateFareFromMeter(int aFare, int aExtras)
        {
            // Called from non-UI threads by meter handlers; the call re-posts itself
            // asynchronously to the UI thread and returns before the UI is updated.
            if (Window.Synchroniser.InvokeRequired)
            {
                Window.Synchroniser.BeginInvoke(new UpdateFareFromMeterDelegate(UpdateFareFromMeter), aFare, aExtras);
            }
            else
            {
                iUserInterface.UpdateFareFromMeter(aFare, aExtras);
            }
        }

        /// <summary>
        /// Prints the meter report.
        /// </summary>
        public void PrintMeterReport()
        {
            PrintJob printJob = new PrintJob("PrintJob.Report", Locale.Current.Encoding);
            string newLine = "\r\n";

            DateTime now = OpSystem.Current.GetLocalTime();

            //print a summary
            printJob.Append(Locale.Current.Translations["MeterReport.Title"] + newLine);
            printJob.Append(Locale.Current.ToDateTimeString(now) + newLine + newLine);
            int count = iMeterDiagnostics.Count;

            for (int i = 0; i < count; i++)
            {
                DiagnosticsDataRow diagnosticsDataRow = (DiagnosticsDataRow)iMeterDiagnostics[i];

                string line = Locale.Current.Translations[diagnosticsDataRow.DisplayName];
                // Names shorter than 12 characters are padded to 12 so values line up; for example
                // "Fare" gets 8 spaces. Longer names are printed in full, not cut.
                if (line.Length < 12)
                {
                    line += new string(' ', 12 - line.Length);
                }

                printJob.Append(line + " " + diagnosticsDataRow.TranslatedValue + newLine);
            }

            //print the log
            printJob.Append(newLine + Locale.Current.Translations["MeterLogScreen.Title"] + newLine);

            // A new log source is filled on each print, so the report reflects the log as it is at
            // print time.
            MeterLogDataSource meterLog = new MeterLogDataSource();
            meterLog.Populate();
            count = meterLog.Count;
            
            for (int i = 0; i < count; i++)
            {
                MeterLogDataRow logEntry = (MeterLogDataRow)meterLog[i];
                printJob.Append(logEntry.Date + " " + logEntry.Item + " " + logEntry.Info + newLine);
            }

            StartPrinting(printJob);
        }

        /// <summary>
        /// To transmit a meter message.
        /// </summary>
        /// <param name="aMessage">A message.</param>
        /// <param name="aData">The data.</param>
        public void TransmitMeterMessage(MobileToBaseMessage aMessage, byte[] aData)
        {
            TransmitMeterMessage(aMessage, aData, MessageSource.Normal);
        }

        /// <summary>
        /// Transmit a meter message, with an retry screen for failures.
        /// </summary>
        /// <param name="aMessage">A message.</param>
        /// <param name="aData">The data.</param>
        public void TransmitMeterMessageWithRetry(MobileToBaseMessage aMessage, byte[] aData)
        {
            // Marshals to the UI thread first, since the await screen must be shown there.
            if (Window.Synchroniser.InvokeRequired)
            {
                Window.Synchroniser.BeginInvoke(new TransmitMeterMessageDelegate(TransmitMeterMessageWithRetry), aMessage, aData);
            }
            else
            {
                // Any await screen already showing is released so this one can replace it.
                AwaitResponseManager.ReleaseAwaitResponseScreen();
                // The message and data are stored in fields before the await screen is shown, with
                // DoTransmitMeterMessage handed over as the send action.
                iExternalMeterFareMessage = aMessage;
                iExternalMeterFareData = aData;
                iAwaitResponseManager.ShowAwaitResponseScreen(DoTransmitMeterMessage, MessageSource.EndOfHire, AwaitDataMode.None);

            }
        }

        /// <summary>
        /// Creates the meter data.
        /// </summary>
        private void CreateMeterData()
        {
            iMeterDiagnostics = new MeterDiagnosticsDataSource();
            iMeterTotalizer = new MeterTotalizer();

            // The stored totalizer is loaded before the library is initialised, because it is
            // passed into MetrologyLib.Initialise.
            MeterTotalizer totalizer = iStorageDatabase.MeterTotalizer.Load();
            MetrologyClient client = new MetrologyClient(iMeterTotalizer);
            client.StartLogging();

            MetrologyLib.Initialise(Device.Current.GetSettingsRootFolder(), client, totalizer);

            // get and save totals
            iMeterTotalizer.ShiftTotals.Update(MetrologyLib.GetTotals(true));
            iMeterTotalizer.Totals.Update(MetrologyLib.GetTotals(false));

            // Bring the surge totals back from the database, unless in MID mode
            if (totalizer != null && !Configuration.Current.Meter.MidMode)
            {
                iMeterTotalizer.ShiftTotals.UpdateSurge(totalizer.ShiftTotals);
                iMeterTotalizer.Totals.UpdateSurge(totalizer.Totals);
            }

            VehicleCalibration vehCalib = MetrologyLib.GetCalibration();
            if (vehCalib != null)
            {
                // Any calibration data from either the cradle or the head forces MID mode for the
                // rest of the run.
                if (vehCalib.CradleData != null || vehCalib.HeadData != null)
                {
                    // switch to MID data source
                    Configuration.Current.Meter.MidMode = true;

                    // update meter diagnostics
                    if (vehCalib.IsValid(Device.Current.GetCradleUniqueId()))
                    {
                        iMeterDiagnostics.UpdateVehicleId(vehCalib.CradleData.VehicleId);
                        iMeterDiagnostics.UpdateDate(vehCalib.CradleData.Date);
                        iMeterDiagnostics.UpdateConstant(vehCalib.CradleData.PulsesPerMetre);
                        iMeterDiagnostics.UpdateAgent(vehCalib.AgentName, vehCalib.AgentAddress);

                        if (!MetrologyLib.IsLogValid())
                            iMeterDiagnostics.UpdateCalibrationError("MeterDiagnostics.TamperDetected");
                    }
                    else if (vehCalib.HeadData != null)
                    {
                        iMeterDiagnostics.UpdateVehicleId(vehCalib.HeadData.VehicleId);
                        
                        if (vehCalib.CradleData != null)
                        {
                            iMeterDiagnostics.UpdateCalibrationError("MeterDiagnostics.HeadCradleMismatch");
                        }
                        else
                        {
                            iMeterDiagnostics.UpdateCalibrationError("MeterDiagnostics.CradleNotCalibrated");
                        }
                    }
                    else
                    {
                        iMeterDiagnostics.UpdateCalibrationError("MeterDiagnostics.HeadNotSealed");
                    }
                }
            }

            // The seat sensor is set up only when an input is configured for it; the meter pin is
            // always set up with the configured bounce time.
            if (Configuration.Current.Meter.SeatSensorGpIn != 0)
            {
                Device.Current.HardwareInputMonitor.InitSeatSensor(100);
            }
            Device.Current.HardwareInputMonitor.InitMeterPin((int)Configuration.Current.Meter.MeterBounceTime);

            // MeterData is created after MetrologyLib is initialised and shares the same client as
            // the totalizer.
            iMeterData = new MeterData(client);

            if (Configuration.Current.Meter.UsingMeterOrFareCalculator)
            {
                // The library version and CRC are shown in diagnostics and logged to the metrology
                // library on every start-up while the meter or fare calculator is in use.
                string dllVersion = MetrologyLib.GetVersion();
                uint dllChecksum = MetrologyLib.GetLibraryCrc();

                iMeterDiagnostics.UpdateDllVersion(dllVersion);
                iMeterDiagnostics.UpdateDllChecksum(dllChecksum);
                MetrologyLib.LogSoftwareUpdate(OpSystem.Current.GetLocalTime(), dllVersion, dllChecksum);
                // Recovers a journey recorded in the journey log, so a hire in progress can
                // survive a restart.
                iMeterData.RecoverFromJourneyLog();
            }

            if (Configuration.Current.Meter.DisableOnBoot)
            {
                iDisableMeterByMessage = true;
            }

            // A 1000 ms UI timer driving OnEnableMeterTimerTick is created and enabled here.
            iEnableMeterTimer = OpSystem.Current.CreateUiTimer(OnEnableMeterTimerTick, 1000);
            iEnableMeterTimer.Enabled = true;
            // Has no effect unless CreateExternalMeter has already created a handler.
            StartExternalMeter();

            // Sets the initial meter message from calibration, enable, timetable and printer
            // state.
            UpdateMeterMessage();
        }

        /// <summary>
        /// Sets up updating the external meter.
        /// </summary>
        private void CreateExternalMeter()
        {
            if (Configuration.Current.Meter.HaveMeter)
            {
                // Each supported meter type maps to one handler, with the Nitax and MiniTax
                // handlers taking a boolean that distinguishes variants. Any other type leaves
                // iExternalMeterHandler null.
                switch (Configuration.Current.Meter.MeterType)
                {
                    case MeterType.GenericOrP50Taxit:
                    case MeterType.GenericOrP50String:
                        iExternalMeterHandler = new DefaultMeterHandler();
                        break;

                    case MeterType.F1:
                    case MeterType.F1WM3:
                        iExternalMeterHandler = new F1MeterHandler();
                        break;

                    case MeterType.PrestrictEpsilonTaxit:
                    case MeterType.PrestrictEpsilonString:
                        iExternalMeterHandler = new EpsilonMeterHandler();
                        break;

                    case MeterType.NovaxDdsTaxit:
                    case MeterType.NovaxDdsString:
                        iExternalMeterHandler = new NovaxMeterHandler();
                        break;

                    case MeterType.GenericWithGps:
                        iExternalMeterHandler = new DefaultWithGpsMeterHandler();
                        break;

                    case MeterType.NitaxTaxit:
                        iExternalMeterHandler = new NitaxMeterHandler(false);
                        break;

                    case MeterType.NitaxM3:
                        iExternalMeterHandler = new NitaxMeterHandler(true);
                        break;

                    case MeterType.MicrotaxMeter:
                        iExternalMeterHandler = new MicrotaxMeterHandler();
                        break;

                    case MeterType.MiniTaxTaxit:
                        iExternalMeterHandler = new MiniTaxMeterHandler(false);
                        break;

                    case MeterType.MiniTaxString:
                        iExternalMeterHandler = new MiniTaxMeterHandler(true);
                        break;

                    case MeterType.TaxitronicDiamond:
                        iExternalMeterHandler = new TaxitronicMeterHandler();
                        break;
                    
                }

                // send a panic button update if we have an external meter...
                if (iExternalMeterHandler != null && Configuration.Current.Emergency.PanicButton)
                {
                    iExternalMeterHandler.PanicButtonPressed += PanicButtonPressed;
                }
            }
        }

        /// <summary>
        /// Begins the fare calculation.
        /// </summary>
        private void BeginFareCalculation()
        {
            // Tells HireMeter to send the current command once the meter actually starts.
            iFareCalculationStarting = true;

            // Without a timetable this only issues the download request; no hire is attempted in
            // this call.
            if (iMeterData.TimetableReceived)
            {
                HireMeter();
            }
            else
            {
                SendDownloadMeterRequest();
            }
        }

        /// <summary>
        /// Updates the meter surge.
        /// </summary>
        private void UpdateMeterSurge()
        {
            // Does nothing until status is initialised or when neither meter nor fare calculator
            // is used.
            if (MdtStatus.Instance.Initialised && Configuration.Current.Meter.UsingMeterOrFareCalculator)
            {
                if (MdtStatus.Instance.Busy)
                {
                    JobDataRow currentJob = JobHistory.CurrentJob;
                    // While busy the surge comes from the current job's meter info, except in MID
                    // mode or when no info exists, where it is set to zero.
                    if (currentJob != null && currentJob.MeterInfo != null && !Configuration.Current.Meter.MidMode)
                    {
                        iMeterData.SetSurge(currentJob.MeterInfo.SurgePercentage, currentJob.MeterInfo.RoundUpTo);
                    }
                    else
                    {
                        iMeterData.SetSurge(0, 0);
                    }
                }
                else
                {
                    // When not busy, surge is reset only if the meter is not running, so a hire
                    // still on the meter keeps its surge.
                    if (!MeterActive)
                    {
                        iMeterData.SetSurge(0.0f, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the meter is calibrated.
        /// </summary>
        /// <returns>True if the meter is calibrated.</returns>
        private bool CheckCalibrated()
        {
            // Calibration means a pulse calibration has been loaded; otherwise the NotCalibrated
            // message is shown.
            if (!iMeterData.LoadedPulseCalibration)
            {
                SetMeterMessage(MeterMessage.NotCalibrated);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Updates the meter message.
        /// </summary>
        private bool UpdateMeterMessage()
        {
            if (CheckCalibrated())
            {
                // Checks run in priority order: not calibrated, then disabled, then timetable
                // missing, then printer missing. Only when all pass is the message hidden and true
                // returned.
                if (!iMeterEnabled)
                {
                    SetMeterMessage(MeterMessage.Disabled);
                }
                else if (!iMeterData.TimetableReceived)
                {
                    SetMeterMessage(MeterMessage.NotInitialised);
                }
                else if (!iPrinterDetected)
                {
                    SetMeterMessage(MeterMessage.CheckPrinter);
                }
                else
                {
                    HideMeterMessage();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Perform a background transmit of the next tariff
        /// </summary>
        private void BackgroundRequestNextTariff()
        {
            // Skipped when the meter is unused or uncalibrated; a null message from
            // BuildRequestNextTariffMessage means nothing is sent.
            if (Configuration.Current.Meter.UsingMeterOrFareCalculator && iMeterData.LoadedPulseCalibration)
            {
                byte[] data = iMeterData.BuildRequestNextTariffMessage();
                if (data != null)
                {
                    TransmitMessage(MobileToBaseMessage.MeterRequestNextTariff, true, false, data,
                                    Configuration.Current.AckRetry.MessageRetries, MessageSource.Normal);
                }
            }
        }

        /// <summary>
        /// Sends the meter message.
        /// </summary>
        /// <param name="aMessageData">The message data.</param>
        /// <param name="aSource">The source.</param>
        private void SendMeterMessage(byte[] aMessageData, MessageSource aSource)
        {
            MobileToBaseMessage type = MobileToBaseMessage.MeterShoutClean;
            byte[] data = null;

            // Only SignalFare mode sends the fare data as a shout file; any other mode sends
            // MeterShoutClean with no payload, discarding aMessageData.
            if (Configuration.Current.Meter.ShoutMode == MeterShoutMode.SignalFare)
            {
                type = MobileToBaseMessage.MeterShoutFile;
                data = aMessageData;
            }

            TransmitMeterMessage(type, data, aSource);
        }

        /// <summary>
        /// Send a meter message to the base.
        /// </summary>
        /// <param name="aMessage">A message.</param>
        /// <param name="aData">The data.</param>
        /// <param name="aSource">The source.</param>
        private void TransmitMeterMessage(MobileToBaseMessage aMessage, byte[] aData, MessageSource aSource)
        {
            // GPS is attached only when both configured and currently available, and the same flag
            // is passed on to TransmitMessage.
            bool wantGps = Configuration.Current.Meter.SendGpsWithMeterMessage && CurrentGpsAvailable;
            if (wantGps)
            {
                aData = AttachGps(aData);
            }
            TransmitMessage(aMessage, true, wantGps, aData, Configuration.Current.AckRetry.MessageRetries, aSource);
        }
    }
}
