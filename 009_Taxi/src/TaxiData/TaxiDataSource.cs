/*
 * Runs the terminal's idle housekeeping and shutdown sequence, and handles driver-facing features:
 * custom destinations, document numbers, driver messages, panic/emergency handling, ETA replies,
 * fare entry and receipt printing, form responses and GPS position upkeep. Most user actions take
 * two steps. A public method stores the input in a field and calls ShowAwaitResponseScreen with a
 * private Do… callback. That callback later reads the field, builds a payload, calls
 * TransmitMessage and returns whether anything was sent. Fields such as iEditCustomDestination,
 * iDriverMessageNumber, iDriverMessageResponse, iEta and iDocumentNumber carry data between the
 * steps, so the storing call must come first. Emergency handling moves iEmergencyState between
 * Idle, WaitForAck, WaitToRepeat, WaitAfterAck and WaitVoiceTime in response to acks, incoming
 * emergency packets and emergency timer ticks.
 */
using System;
using System.Threading;
using Zaltelio.Core.Data;
using Zaltelio.Core.Gps;
using Zaltelio.Devices;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Application;
using Zaltelio.Taxi.Data.Diagnostics;
using Zaltelio.UI.Controls;

namespace Zaltelio.Taxi.Data
{
    #region Class TaxiDataSource

    public partial class TaxiDataSource : Zaltelio.Core.Data.TaxiLogic, Zaltelio.Comms.EventLog.IEventInitialiser
    {
        #region UI Timer Tick Handlers

        /// <summary>
        /// Handler for the idle UI timer. Each tick it may tidy persistent storage, advances the
        /// background tariff counter, queues pending signature and card transactions, resumes
        /// remote updates on GPRS, and logs diagnostics when debug logging is on.
        /// </summary>
        private void IdleTimerTick(object aSender, EventArgs aArgs)
        {
            // Storage is tidied only while the comm handler is idle. It is also skipped while a
            // pulse meter is running, so a hire in progress on a pulse meter never competes with
            // the tidy.
            if (!iCommHandler.Busy)
            {
                if ((!iMeterData.MeterOn) ||
                    (!Zaltelio.Parameters.Configuration.Current.Meter.UsingPulseMeter))
                {
                    Zaltelio.Storage.PersistentStorage.Tidy();
                }
            }

            // perform background operations that do not require time-critical processing
            iBackgroundTariffWaitCount++;
            // Throttles tariff requests to one per ten ticks: ticks 1 to 9 only count, the 10th
            // resets the counter to 0 and requests, and so on.
            if (iBackgroundTariffWaitCount >= 10)
            {
                iBackgroundTariffWaitCount = 0;
                BackgroundRequestNextTariff();
            }

            // Set on every tick; this handler only raises the flag and does not read it.
            iUpdateSystemClock = true;

            iZonesInformation.BackgroundSort();

            iSignatureDataSource.SendNext();
            iExternalCardTransactionDataSource.SendNext();

            // Remote update resumption is attempted only while the GPRS connection flag is set.
            if (iConnectedOnGprs)
            {
                iRemoteUpdateHandler.HandleResume();
            }

            // Diagnostic collection is skipped entirely when debug logging is off, so these OS and
            // map queries cost nothing in normal use.
            if (Zaltelio.Debug.DebugLogger.Enabled)
            {
                int cpuLoad = 0;
                // The CPU load is logged only when the query reports success; otherwise the zero
                // default is never written.
                if (Zaltelio.OperatingSystems.OpSystem.Current.GetCpuLoadPercentage(ref cpuLoad))
                {
                    iLogger.Log("CPU load {0}%", cpuLoad);
                }

                string memInfo = Zaltelio.OperatingSystems.OpSystem.Current.GetMemoryUse();
                if (memInfo != null)
                {
                    iLogger.Log(memInfo);
                }

                if (Zaltelio.UI.Controls.MapControl.Instance != null)
                {
                    int[] counters = null;
                    // The return value is how many entries of counters are valid, and only that
                    // many are logged.
                    int numCounters = Zaltelio.UI.Controls.MapControl.Instance.GetDiagnosticCounters(ref counters);
                    if (numCounters > 0)
                    {
                        iLogger.LogArray(counters, "Map diagnostic counters", numCounters);
                    }
                }
            }
        }

        #endregion UI Timer Tick Handlers

        #region Background Thread

        /// <summary>
        /// Tears down the application on a background callback, then restarts or powers off the
        /// device. aState must be a boxed Boolean (true for restart), otherwise the cast throws
        /// before any shutdown work is done.
        /// </summary>
        private void ShutdownCallback(Object aState)
        {
            Boolean restart = (Boolean)aState;

            // The comm handler and both GPS readers are waited on before anything they use is
            // released or disposed.
            iCommHandler.WaitUntilStopped();
            iInternalGpsReader.WaitUntilStopped();
            iExternalGpsReader.WaitUntilStopped();

            // Release the odometer to detach its GPS connections, this prevents
            // the odometer from being informed of any GPS events which happen
            // after this point
            SpeedDistance.Odometer.Release();

            // Clear the singleton instance
            TaxiLogic.iTaxiLogicInstance = null;

            // DisposeIfNotNull takes each field by ref, so every timer can be disposed whether or
            // not it was ever created.
            Zaltelio.OperatingSystems.DisposeUtils.DisposeIfNotNull(ref iNoCommTimer);
            Zaltelio.OperatingSystems.DisposeUtils.DisposeIfNotNull(ref iRadioChannelChanger);
            Zaltelio.OperatingSystems.DisposeUtils.DisposeIfNotNull(ref iEnableMeterTimer);
            Zaltelio.OperatingSystems.DisposeUtils.DisposeIfNotNull(ref iBackgroundTimer);
            Zaltelio.OperatingSystems.DisposeUtils.DisposeIfNotNull(ref iEmergencyTimer);
            Zaltelio.OperatingSystems.DisposeUtils.DisposeIfNotNull(ref iIdleTaskTimer);
            Zaltelio.OperatingSystems.DisposeUtils.DisposeIfNotNull(ref iConnectTimer);

            // Shutdown the work thread
            Zaltelio.OperatingSystems.DisposeUtils.DisposeIfNotNull(ref iAutoPlotHandler);

            // Shutdown the meter threads
            Zaltelio.OperatingSystems.DisposeUtils.DisposeIfNotNull(ref iMeterData);

            Zaltelio.OperatingSystems.DisposeUtils.DisposeIfNotNull(ref iAwaitResponseManager);

            // The debug logger thread is stopped last among the workers, so messages logged during
            // the disposals above can still be written.
            Zaltelio.Debug.DebugLogger.StopThread();

            // On restart the method returns straight after requesting the restart. The static
            // singletons below are cleared only on the power-off path.
            if (restart)
            {
                Zaltelio.Devices.Device.Current.Power.Restart();
                return;
            }
            else
            {
                Zaltelio.Devices.Device.Current.Power.ShutDown();
            }

            Current = null;
            Zaltelio.OperatingSystems.OpSystem.Current = null;
            Zaltelio.Devices.Device.Current = null;
            Zaltelio.OperatingSystems.AndroidAppContext.Wrapper = null;
        }

        #endregion Background Thread

        #region Custom Destinations

        /// <summary>
        /// Exposes the custom destination list that the create, modify, delete and navigate methods
        /// below act on.
        /// </summary>
        public Zaltelio.Taxi.Data.CustomDestinations.CustomDestinationDataSource CustomDestinations
        {
            get
            {
                return iCustomDestinations;
            }
        }

        /// <summary>
        /// The row being created or edited. CreateCustomDestination or ModifyCustomDestination must
        /// set it before the name, location or save methods are used, because those dereference it
        /// without a null check.
        /// </summary>
        public Zaltelio.Taxi.Data.CustomDestinations.CustomDestinationDataRow EditCustomDestination
        {
            get
            {
                return iEditCustomDestination;
            }
        }

        public void CreateCustomDestination()
        {
            // A fresh, unsaved row is edited; it joins the list only when SaveCustomDestination is
            // called.
            iEditCustomDestination = new Zaltelio.Taxi.Data.CustomDestinations.CustomDestinationDataRow();
            iWindowManager.PopUp("CustomDestinationNameScreen");
        }

        public void ModifyCustomDestination()
        {
            // With no selection, nothing happens and no screen is shown.
            Zaltelio.Taxi.Data.CustomDestinations.CustomDestinationDataRow destination = iCustomDestinations.SelectedItem;
            if (destination != null)
            {
                // The selected row itself is edited, not a copy, so name and location changes
                // apply to the list row at once, even before saving.
                iEditCustomDestination = destination;
                iWindowManager.PopUp("CustomDestinationNameScreen");
            }
        }

        public void DeleteCustomDestination()
        {
            Zaltelio.Taxi.Data.CustomDestinations.CustomDestinationDataRow destination = iCustomDestinations.SelectedItem;
            if (destination != null)
            {
                // The list is changed, then persisted, then refreshed, so storage and display both
                // reflect the removal.
                iCustomDestinations.RemoveDestination(destination.Id);
                iStorageDatabase.CustomDestinations.Save(iCustomDestinations);
                iCustomDestinations.Update();
            }
        }

        public Boolean SetEditCustomDestinationName(String aName)
        {
            // The name is checked against the list using the edited row's Id, so a row may keep
            // its own name. A rejected name leaves the row unchanged and returns false.
            if (iCustomDestinations.ValidateName(iEditCustomDestination.Id, aName))
            {
                iEditCustomDestination.Name = aName;
                return true;
            }

            return false;
        }

        public Boolean SetEditCustomDestinationLocation()
        {
            // The location comes from the point currently selected on the map; if no valid point
            // is selected, the row keeps its old location and false is returned.
            Zaltelio.Core.Gps.MapPoint mapPoint = RetrieveSelectedLocation();
            if (mapPoint.Valid)
            {
                iEditCustomDestination.Location = mapPoint;
                return true;
            }

            return false;
        }

        public void SaveCustomDestination()
        {
            // Storage is written only when AddDestination returns a row. A null result leaves the
            // saved list untouched.
            Zaltelio.Taxi.Data.CustomDestinations.CustomDestinationDataRow customDestination = iCustomDestinations.AddDestination(iEditCustomDestination);
            if (customDestination != null)
            {
                iStorageDatabase.CustomDestinations.Save(iCustomDestinations);
            }
        }

        public void NavigateCustomDestination()
        {
            Zaltelio.Taxi.Data.CustomDestinations.CustomDestinationDataRow destination = iCustomDestinations.SelectedItem;
            if (destination != null)
            {
                // Navigates to the selected destination's stored location. The false argument is
                // passed through unchanged; with no selection nothing happens.
                MainForm.Instance.Navigate(destination.Location, false);
            }
        }

        /// <summary>
        /// Maps a tree item to a destination location by parsing the item's Name as a destination
        /// id. For example "12" looks up id 12, while "abc" makes int.Parse throw and falls through
        /// to Invalid.
        /// </summary>
        private Zaltelio.Core.Gps.MapPoint GetCustomDestinationLocation(Zaltelio.Data.TreeDataItem aItem)
        {
            try
            {
                int destinationId = int.Parse(aItem.Name);
                return iCustomDestinations.GetLocation(destinationId);
            }
            catch
            {}

            // Any exception from parsing or lookup is swallowed, so callers see only
            // MapPoint.Invalid on failure.
            return Zaltelio.Core.Gps.MapPoint.Invalid;
        }

        private Zaltelio.Core.Gps.MapPoint RetrieveSelectedLocation()
        {
            Int32 lat = 0;
            Int32 lon = 0;

            // The null check comes first, so GetSelectedLocation is called only when a map control
            // instance exists.
            if ((Zaltelio.UI.Controls.MapControl.Instance != null) &&
                (Zaltelio.UI.Controls.MapControl.Instance.GetSelectedLocation(ref lat, ref lon)))
            {
                // The MapPoint constructor takes longitude first, then latitude, the reverse of
                // the order GetSelectedLocation fills them.
                return new Zaltelio.Core.Gps.MapPoint(lon, lat);
            }

            return Zaltelio.Core.Gps.MapPoint.Invalid;
        }

        #endregion Custom Destinations

        #region Document Numbers

        public void PopUpDocumentNumberScreen()
        {
            // Opens a numeric entry screen limited to MaxDocNumberLength digits, with an empty
            // starting value. The entered value is identified by ValueEntryAction.DocumentNumber.
            MainForm.Instance.PopUpNumericEntryScreen("DocumentNumberScreen.Title",
                                                       String.Empty,
                                                       MaxDocNumberLength,
                                                       ValueEntryAction.DocumentNumber,
                                                       true);
        }

        public void SendDocumentNumber(String aValue)
        {
            // Stored before the await screen is shown, because DoSendDocumentNumber reads the
            // field rather than taking a parameter.
            iDocumentNumber = aValue;
            iAwaitResponseManager.ShowAwaitResponseScreen(DoSendDocumentNumber,
                                                          Zaltelio.Parameters.MessageSource.KeyboardEntry);
        }

        private Boolean DoSendDocumentNumber(Zaltelio.Parameters.MessageSource aSource)
        {
            // The field is copied to a local once, so the null check and message building use the
            // same value.
            String documentNumber = iDocumentNumber;
            if (documentNumber != null)
            {
                Byte[] msgData = CreateDocumentNumberMessage(documentNumber);
                // GPS is appended only when configuration asks for it and the current position has
                // a fix. The same flag is passed to TransmitMessage so it can tell what the
                // payload holds.
                Boolean appendGps = Zaltelio.Parameters.Configuration.Current.Gps.AppendGpsToCommand && CurrentGpsAvailable;
                if (appendGps)
                {
                    msgData = AttachGps(msgData);
                }

                TransmitMessage(Zaltelio.Parameters.Globals.MobileToBaseMessage.DocumentNumberRequest,
                                 true, appendGps,
                                 msgData,
                                 Zaltelio.Parameters.Configuration.Current.Command.CommandRetries,
                                 aSource);

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the document number payload: one length byte holding the character count,
        /// followed by the text in the configured language encoding. For example, "4711" gives the
        /// byte 4 followed by the encoded bytes of "4711".
        /// </summary>
        private static Byte[] CreateDocumentNumberMessage(String aDocumentNumber)
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream))
                {
                    Byte textLength = (Byte)aDocumentNumber.Length;

                    writer.Write(textLength);
                    writer.Write(Zaltelio.Parameters.Configuration.Current.Identity.LanguageEncoding.GetBytes(aDocumentNumber));

                    // ToArray is called inside the using block, after the writes above, so the
                    // returned array holds both the length byte and the text.
                    return stream.ToArray();
                }
            }
        }

        #endregion Document Numbers

        #region Driver Messages

        public Zaltelio.Taxi.Data.DriverMessages.DriverMessageDataSource DriverMessages
        {
            get
            {
                return iDriverMessages;
            }
        }

        /// <summary>
        /// Starts sending a driver message chosen from the list. The entered number is stored for
        /// the unknown-message path, but the list's current selection decides which path runs.
        /// </summary>
        public void ExecuteDriverMessage(Int16 aEnteredMessageNumber)
        {
            // shortcut the logic if we know about this message.
            iDriverMessageNumber = aEnteredMessageNumber;
            // The response is reset so a value left over from an earlier message is not sent with
            // this one.
            iDriverMessageResponse = String.Empty;
            Zaltelio.Taxi.Data.DriverMessages.DriverMessageDataRow driverMessage = iDriverMessages.SelectedItem;
            if (driverMessage != null)
            {
                if (driverMessage.RequiresResponseText)
                {
                    // Messages that need response text go to the edit screen first. Sending
                    // continues from ExecuteDriverMessage(String) once the text is entered.
                    iWindowManager.BringToFront("DriverMessageEditScreen");
                }
                else
                {
                    iAwaitResponseManager.ShowAwaitResponseScreen(DoSendKnownDriverMessage,
                                                                  Zaltelio.Parameters.MessageSource.DriverMessages);
                }
            }
            else
            {
                iAwaitResponseManager.ShowAwaitResponseScreen(DoSendUnknownDriverMessage,
                                                              Zaltelio.Parameters.MessageSource.DriverMessages);
            }
        }
        /// <summary>
        /// Second step for messages that need response text. It sends the currently selected
        /// message with the entered text through the known-message path.
        /// </summary>
        public void ExecuteDriverMessage(String aResponse)
        {
            iDriverMessageResponse = aResponse;
            iAwaitResponseManager.ShowAwaitResponseScreen(DoSendKnownDriverMessage,
                                                          Zaltelio.Parameters.MessageSource.DriverMessages);
        }

        /// <summary>
        /// Sends a message by number without the list screen. SelectDriverMessage also makes the
        /// message the current selection, which DoSendKnownDriverMessage then reads. A null
        /// response is turned into an empty string, and the return value is whatever
        /// ShowAwaitResponseScreen reports.
        /// </summary>
        public Boolean SendDriverMessage(Int16 aMessageNumber, String aResponse)
        {
            iDriverMessageNumber = aMessageNumber;
            iDriverMessageResponse = aResponse ?? String.Empty;
            Zaltelio.Taxi.Data.DriverMessages.DriverMessageDataRow driverMessage = iDriverMessages.SelectDriverMessage(aMessageNumber);
            if (driverMessage != null)
            {
                return iAwaitResponseManager.ShowAwaitResponseScreen(DoSendKnownDriverMessage,
                                                                     Zaltelio.Parameters.MessageSource.DriverMessages);
            }
            else
            {
                return iAwaitResponseManager.ShowAwaitResponseScreen(DoSendUnknownDriverMessage,
                                                                     Zaltelio.Parameters.MessageSource.DriverMessages);
            }
        }

        /// <summary>
        /// Sends a message number the device has no definition for. Negative numbers are refused
        /// with false, and the number's text becomes the record kept for message history.
        /// </summary>
        private Boolean DoSendUnknownDriverMessage(Zaltelio.Parameters.MessageSource aSource)
        {
            if (iDriverMessageNumber >= 0)
            {
                iDriverMessageFull = iDriverMessageNumber.ToString();
                iDriverMessages.SendMessage(iDriverMessageNumber, aSource);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends the selected message with iDriverMessageResponse. Fails with false if nothing is
        /// selected or the response is null.
        /// </summary>
        private Boolean DoSendKnownDriverMessage(Zaltelio.Parameters.MessageSource aSource)
        {
            Zaltelio.Taxi.Data.DriverMessages.DriverMessageDataRow selectedItem = iDriverMessages.SelectedItem;
            if ((selectedItem != null) &&
                (iDriverMessageResponse != null))
            {
                // Builds the text kept for history by replacing "{0}" with the response. For
                // example, "ETA {0} mins" with response "5" gives "ETA 5 mins".
                iDriverMessageFull = selectedItem.Message.Replace("{0}", iDriverMessageResponse);
                if (selectedItem.RequiresResponseText)
                {
                    // Only messages that need response text carry it to the base; others send an
                    // empty response even if one was stored.
                    selectedItem.Send(iDriverMessageResponse, aSource);
                }
                else
                {
                    selectedItem.Send(String.Empty, aSource);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies a driver message update from the base. The list is persisted only when the
        /// update yields a row.
        /// </summary>
        void CommHandler_DriverMessageUpdateReceived(global::Comms.Packet aPacket)
        {
            Zaltelio.Taxi.Data.DriverMessages.DriverMessageDataRow newMessage = iDriverMessages.UpdateDriverMessage(aPacket);
            if (newMessage != null)
            {
                iStorageDatabase.DriverMessages.Save(iDriverMessages, false);
            }
        }

        void CommHandler_DriverMessageDeleteReceived(global::Comms.Packet aPacket)
        {
            // Storage is rewritten for any non-negative count, including zero deletions; only a
            // negative result skips the save.
            Int16 deletionCount = iDriverMessages.DeleteDriverMessage(aPacket.data);
            if (deletionCount >= 0)
            {
                iStorageDatabase.DriverMessages.Save(iDriverMessages, false);
            }
        }

        /// <summary>
        /// On an ack, and only on driver companion devices, the last sent driver message text is
        /// added to the message history as a Sent entry. Naks and other devices record nothing.
        /// </summary>
        private void OnDriverMessageAckOrNak(Boolean aAck)
        {
            if (aAck && Zaltelio.Devices.Device.Current.IsDriverCompanion && iDriverMessageFull != null)
            {
                Zaltelio.Taxi.Data.Messages.MessageDataRow message = new Zaltelio.Taxi.Data.Messages.MessageDataRow(iDriverMessageFull, Zaltelio.Taxi.Data.Messages.MessageDataRow.MessageType.Sent);
                AddToMessageHistory(message);
            }
        }

        #endregion Driver Messages

        #region Emergency Management

        public Zaltelio.Taxi.Data.Emergencies.Emergency CurrentEmergency
        {
            get
            {
                return iCurrentEmergency;
            }
        }

        /// <summary>
        /// Sets up panic handling. The emergency timer starts with the panic repeat interval.
        /// Button presses are subscribed to only if the panic button is configured, but the button
        /// is initialised with its debounce time in every case.
        /// </summary>
        public void InitialisePanic()
        {
            iEmergencyTimer = Zaltelio.OperatingSystems.OpSystem.Current.CreateUiTimer(OnEmergencyTimerTick, (Int32)Zaltelio.Parameters.Configuration.Current.Emergency.PanicRepeatTime);

            if (Zaltelio.Parameters.Configuration.Current.Emergency.PanicButton)
            {
                Zaltelio.Devices.Device.Current.HardwareInputMonitor.PanicButtonPressed += PanicButtonPressed;
            }

            Zaltelio.Devices.Device.Current.HardwareInputMonitor.InitPanicButton((Int32)Zaltelio.Parameters.Configuration.Current.Emergency.PanicBounceTime);
        }

        /// <summary>
        /// Returns the last received emergency's position, or MapPoint.Invalid before any emergency
        /// packet has been parsed.
        /// </summary>
        public Zaltelio.Core.Gps.MapPoint GetEmergencyLocation()
        {
            if (iCurrentEmergency != null)
            {
                return iCurrentEmergency.MapPoint;
            }
            else
            {
                return Zaltelio.Core.Gps.MapPoint.Invalid;
            }
        }

        /// <summary>
        /// Reacts to the base's reply to a panic command. Replies that arrive in any state other
        /// than WaitForAck are ignored.
        /// </summary>
        private void OnPanicAckorNak(Boolean aAck)
        {
            if (EmergencyState.WaitForAck == iEmergencyState)
            {
                if (aAck)
                {
                    // With voice control, an ack is followed by a delay of KDelayAfterEmergencyAck
                    // before voice starts. Without voice, an ack simply ends the emergency.
                    if (iEmergencyVoiceControl)
                    {
                        StartEmergencyTimer(EmergencyState.WaitAfterAck, KDelayAfterEmergencyAck);
                    }
                    else
                    {
                        iEmergencyState = EmergencyState.Idle;
                    }
                }
                else
                {
                    // With voice control, a nak goes straight to voice mode. Without it, the
                    // command is repeated after PanicRepeatTime.
                    if (iEmergencyVoiceControl)
                    {
                        BeginEmergencyVoice();
                    }
                    else
                    {
                        StartEmergencyTimer(EmergencyState.WaitToRepeat, Zaltelio.Parameters.Configuration.Current.Emergency.PanicRepeatTime);
                    }
                }
            }
        }

        /// <summary>
        /// Transmits the panic command from the Panic source, turns autoplotting on, and then waits
        /// for the base's ack or nak.
        /// </summary>
        private void SendEmergencyCommand()
        {
            TransmitCommand(Zaltelio.Parameters.Globals.MobileToBaseMessage.EmergencyPanic,
                             999, 255,
                             Zaltelio.Parameters.MessageSource.Panic);
            UpdateAutoplottingState(true);

            iEmergencyState = EmergencyState.WaitForAck;
        }

        /// <summary>
        /// The timer is disabled before the state and interval change and re-enabled afterwards, so
        /// the new interval counts from now and a tick from the old interval is not taken in the
        /// new state.
        /// </summary>
        private void StartEmergencyTimer(EmergencyState aNewState, Int32 aInterval)
        {
            iEmergencyTimer.Enabled = false;

            iEmergencyState = aNewState;
            iEmergencyTimer.SetInterval(aInterval);
            iEmergencyTimer.Enabled = true;
        }

        /// <summary>
        /// Handles an emergency broadcast from the base. The packet is taken as this terminal's own
        /// emergency only when its MdtId control flag is set and the id matches the configured
        /// MdtId; every other packet is treated as another vehicle's emergency.
        /// </summary>
        private void CommHandler_EmergencyHandler(global::Comms.Packet aPacket)
        {
            iCurrentEmergency = Zaltelio.Taxi.Data.Emergencies.Emergency.ParseMessage(aPacket);
            if (iCurrentEmergency.ControlFlags.MdtId && (iCurrentEmergency.MdtId == Zaltelio.Parameters.Configuration.Current.Identity.MdtId))
            {
                // its our emergency
                iUserInterface.UpdateEmergencyStatus(Zaltelio.Parameters.EmergencyIndicatorFlags.ResponseReceived, Zaltelio.Parameters.EmergencyIndicatorFlags.ResponseReceived);
                // If the post-ack delay is still running, voice starts now instead of waiting for
                // the timer.
                if (EmergencyState.WaitAfterAck == iEmergencyState)
                {
                    BeginEmergencyVoice();
                }
            }
            else
            {
                // someone else's emergency
                iUserInterface.OnEmergency(iCurrentEmergency.MapPoint);

                Zaltelio.Taxi.Data.Voice.VoiceRequestMessage voiceMessage = iCurrentEmergency.VoiceMessage;
                if (voiceMessage != null)
                {
                    VoiceRequestHandler(voiceMessage);
                }

                String userMessage = iCurrentEmergency.UserMessage;
                if (userMessage.Length > 0)
                {
                    Zaltelio.Taxi.Data.Messages.MessageDataRow message = new Zaltelio.Taxi.Data.Messages.MessageDataRow(userMessage, Zaltelio.Taxi.Data.Messages.MessageDataRow.MessageType.Normal);
                    UserMessageReceived(message, UserMessagePopupMode.Normal);
                }
            }
        }

        /// <summary>
        /// Called from the hardware input monitor. When called off the UI thread it re-invokes
        /// itself through the window synchroniser, so all emergency state changes happen on the UI
        /// thread.
        /// </summary>
        private void PanicButtonPressed()
        {
            if (Zaltelio.UI.Controls.Window.Synchroniser.InvokeRequired)
            {
                Zaltelio.UI.Controls.Window.Synchroniser.Invoke(new Zaltelio.Core.Threading.SimpleAction(PanicButtonPressed));
            }
            else
            {
                // Presses while an emergency is already in progress are ignored; only the Idle
                // state starts a new one.
                if (EmergencyState.Idle == iEmergencyState)
                {
                    if (Zaltelio.Parameters.Configuration.Current.Emergency.EmergencyVoice)
                    {
                        // Voice control and the cycle count are set before the first command is
                        // sent, because the ack/nak and timer handlers branch on them.
                        iEmergencyVoiceControl = true;
                        iEmergencyCycles = 0;
                        iUserInterface.UpdateEmergencyStatus(Zaltelio.Parameters.EmergencyIndicatorFlags.On | Zaltelio.Parameters.EmergencyIndicatorFlags.Voice | Zaltelio.Parameters.EmergencyIndicatorFlags.ResponseReceived,
                                                              Zaltelio.Parameters.EmergencyIndicatorFlags.On);
                    }

                    SendEmergencyCommand();
                }
            }
        }

        /// <summary>
        /// Emergency timer handler. Disabling the timer first makes each interval fire once; the
        /// next step re-arms it through StartEmergencyTimer. Ticks in the Idle or WaitForAck state
        /// do nothing.
        /// </summary>
        private void OnEmergencyTimerTick(Object aSender, EventArgs aArgs)
        {
            iEmergencyTimer.Enabled = false;
            switch (iEmergencyState)
            {
                case EmergencyState.WaitToRepeat:  // panic repeat time elapsed
                    SendEmergencyCommand();
                    break;

                case EmergencyState.WaitAfterAck:  // initial delay after ack has elapsed
                    BeginEmergencyVoice();
                    break;

                case EmergencyState.WaitVoiceTime: // voice mode time elapsed
                    CancelVoiceMode();

                    // Counts completed voice cycles against MaxRetries. For example, with
                    // MaxRetries 2, cycles 1 and 2 go back to repeating the command, and cycle 3
                    // exceeds the limit and returns to Idle.
                    iEmergencyCycles++;
                    if (iEmergencyCycles > Zaltelio.Parameters.Configuration.Current.Emergency.MaxRetries)
                    {
                        iEmergencyVoiceControl = false;
                        iEmergencyState = EmergencyState.Idle;
                        // The emergency is over: voice control is cleared and the On, Voice and
                        // ResponseReceived indicators are passed with a zero state.
                        iUserInterface.UpdateEmergencyStatus(Zaltelio.Parameters.EmergencyIndicatorFlags.On | Zaltelio.Parameters.EmergencyIndicatorFlags.Voice | Zaltelio.Parameters.EmergencyIndicatorFlags.ResponseReceived,
                                                              0);
                    }
                    else
                    {
                        StartEmergencyTimer(EmergencyState.WaitToRepeat, Zaltelio.Parameters.Configuration.Current.Emergency.PanicRepeatTime);
                        iUserInterface.UpdateEmergencyStatus(Zaltelio.Parameters.EmergencyIndicatorFlags.Voice,
                                                              0);
                    }
                    break;
            }
        }

        #endregion Emergency Management

        #region ETA Management

        /// <summary>
        /// Stores the ETA so the await screen's callback can send it later.
        /// </summary>
        public void SendEtaCallback(Byte aEta)
        {
            iEta = aEta;
            iAwaitResponseManager.ShowAwaitResponseScreen(DoSendEtaCallback,
                                                          Zaltelio.Parameters.MessageSource.KeyboardEntry);
        }

        /// <summary>
        /// Sends the ETA as a one-byte payload without GPS. Any exception while transmitting is
        /// swallowed and reported as false.
        /// </summary>
        private Boolean DoSendEtaCallback(Zaltelio.Parameters.MessageSource aSource)
        {
            try
            {
                Byte[] msgData = new Byte[1];
                msgData[0] = iEta;

                TransmitMessage(Zaltelio.Parameters.Globals.MobileToBaseMessage.EtaRequest,
                                 true, false,
                                 msgData,
                                 Zaltelio.Parameters.Configuration.Current.Command.CommandRetries,
                                 aSource);

                return true;
            }
            catch {}

            return false;
        }

        #endregion ETA Management

        #region Fare Recording

        public Zaltelio.Taxi.Data.Fare.FareDataSource FareInformation
        {
            get
            {
                return iFareInformation;
            }
        }

        public Zaltelio.Taxi.Data.Fare.SignatureDataSource SignatureData
        {
            get
            {
                return iSignatureDataSource;
            }
        }

        /// <summary>
        /// Checked on every read, so receipt printing becomes available or unavailable as soon as
        /// the template file appears or disappears.
        /// </summary>
        public bool ReceiptPrintingEnabled
        {
            get
            {
                return System.IO.File.Exists(Zaltelio.VirtualFileSystem.FileSystem.Current.ReceiptTemplateFile);
            }
        }

        /// <summary>
        /// Finishes a fare. A running fare calculator meter is ended, meter emulation is switched
        /// off, and a captured signature is queued for upload before the await screen sends the
        /// fare.
        /// </summary>
        public Boolean SendFare()
        {
            if (Zaltelio.Parameters.Configuration.Current.Meter.UsingFareCalculator &&
                iMeterData.MeterOn)
            {
                EndHireMeter();
            }

            SetMeterEmulation(false);

            if (iFareInformation.Signature != null)
            {
                iSignatureDataSource.AddToQueue(iFareInformation.Signature);
            }

            return iAwaitResponseManager.ShowAwaitResponseScreen(DoSendFare,
                                                                 Zaltelio.Parameters.MessageSource.KeyboardEntry);
        }

        public void ShowFareScreen()
        {
            // Resets the fare screen for the current job, which may be null. The job's stored
            // signature is cleared and the fare model starts with no signature.
            Zaltelio.Taxi.Data.Jobs.JobDataRow currentJob = iJobsHistory.CurrentJob;

            iSignatureDataSource.ClearSignature(currentJob);
            iFareInformation.Reset();
            iFareInformation.SetSignature(null);

            // Preset the fare information (if it is known)
            if (Zaltelio.Parameters.Configuration.Current.Meter.UsingFareCalculator &&
                iMeterData.MeterOn)
            {
                // The meter is paused before its values are read, so the fare, distance and
                // waiting time shown are a consistent set.
                iMeterData.PauseMeter();

                iFareInformation.SetFare(iMeterData.AdjustedFare,
                                         iMeterData.DistanceTenths,
                                         iMeterData.WaitingTimeMinutes,
                                         0);
            }
            else if (currentJob != null)
            {
                // Without a running fare calculator, the current job's fare and gratuity are used.
                // If there is no job either, the fare stays at its reset values.
                iFareInformation.SetFare(currentJob.Fare,
                                         0,
                                         0,
                                         currentJob.Gratuity);
            }

            iWindowManager.PopUp("FareScreen");
        }

        /// <summary>
        /// Prints a receipt by filling the template file line by line. Amounts are integer minor
        /// units and aDistance is in tenths. Any exception, including a missing template, is
        /// swallowed and nothing is printed.
        /// </summary>
        public void PrintReceipt(int aDistance, int aWaitingTime, int aFare, int aExtras, bool aMeter)
        {
            try
            {
                using (System.IO.StreamReader receiptFile = System.IO.File.OpenText(Zaltelio.VirtualFileSystem.FileSystem.Current.ReceiptTemplateFile))
                {
                    Zaltelio.Core.Printing.PrintJob printing = new Zaltelio.Core.Printing.PrintJob("PrintJob.ZaltelioReceipt", Zaltelio.Parameters.Configuration.Current.Identity.LanguageEncoding);

                    // Metered receipts are numbered by the totalizer's hiring count; others use
                    // the rolling receipt counter.
                    string jobNumber = aMeter ? iMeterTotalizer.Totals.NumberOfHirings.ToString() : NextReceiptNumber();
                    string vehicleNumber = VehicleCallsign;
                    string driverNumber = DriverCallsign;
                    string mdtId = Zaltelio.Parameters.Configuration.Current.Identity.MdtId.ToString();
                    string vehicleId = iMeterDiagnostics.VehicleId;
                    string startTime = StartTime();
                    string endTime = Zaltelio.Locales.Locale.Current.ToDateTimeString(Zaltelio.OperatingSystems.OpSystem.Current.GetLocalTime());
                    // Distance is passed with one decimal place, matching the tenths unit.
                    string distance = Zaltelio.Locales.Locale.Current.InsertDecimalPoint(aDistance.ToString(), 1, false);
                    string waitingTime = aWaitingTime.ToString();
                    string extras = ReceiptMoney(aExtras);
                    string fare = ReceiptMoney(aFare);
                    // Total is computed before formatting, from the raw minor-unit fare and
                    // extras.
                    string total = ReceiptMoney(aFare + aExtras);

                    String line;
                    while ((line = receiptFile.ReadLine()) != null)
                    {
                        // A line containing %LOGO% is replaced as a whole by the logo graphic, so
                        // any other text on that line is dropped. If no logo was loaded, the line
                        // prints nothing.
                        if (line.IndexOf("%LOGO%") >= 0)
                        {
                            if (iReceiptLogo != null)
                            {
                                printing.Append(iReceiptLogo);
                            }
                        }
                        else
                        {
                            // replace magic tokens where present
                            line = line.Replace("%VEH%", vehicleNumber);
                            line = line.Replace("%DRV%", driverNumber);
                            line = line.Replace("%MDT%", mdtId);
                            line = line.Replace("%VEHID%", vehicleId);
                            line = line.Replace("%START%", startTime);
                            line = line.Replace("%END%", endTime);
                            line = line.Replace("%NUM%", jobNumber);
                            line = line.Replace("%DIST%", distance);
                            line = line.Replace("%WAIT%", waitingTime);
                            line = line.Replace("%EXTRA%", extras);
                            line = line.Replace("%FARE%", fare);
                            line = line.Replace("%TOTAL%", total);

                            // Each template line is ended with CR LF regardless of the file's own
                            // line endings, which ReadLine strips.
                            printing.Append(line + "\r\n");
                        }
                    }

                    StartPrinting(printing);
                }
            }
            catch {}
        }

        /// <summary>
        /// Returns the current counter value and then advances it, wrapping to 1000 after 9999. For
        /// example, 9998 gives "9998", then "9999", then the next receipt uses 1000.
        /// </summary>
        private String NextReceiptNumber()
        {
            String receiptNumber = iReceiptNumber++.ToString();
            if (iReceiptNumber > 9999)
            {
                iReceiptNumber = 1000;
            }

            return receiptNumber;
        }

        private String StartTime()
        {
            // DateTime.MinValue stands for no recorded journey start, and the receipt then shows
            // an empty start time.
            DateTime startTime = MdtStatus.Instance.JourneyStartTime;
            if (startTime != DateTime.MinValue)
            {
                return Zaltelio.Locales.Locale.Current.ToDateTimeString(startTime);
            }

            return String.Empty;
        }

        /// <summary>
        /// Formats minor units with the locale's money decimal places and pads them to 8 characters
        /// so amounts line up in a column.
        /// </summary>
        private String ReceiptMoney(int aAmount)
        {
            int roundingExponent = Zaltelio.Locales.Locale.Current.MoneyDecimalPlaceCount;
            return Zaltelio.Locales.Locale.Current.InsertDecimalPoint(aAmount.ToString(), roundingExponent, false).PadLeft(8);
        }

        /// <summary>
        /// Loads the receipt logo in the configured printer protocol and passes it to the external
        /// card handler when one exists. Failures are swallowed, leaving iReceiptLogo as it was.
        /// </summary>
        private void InitReceiptPrinting()
        {
            try
            {
                iReceiptLogo = Zaltelio.Core.Printing.PrinterGraphics.Generate(Zaltelio.VirtualFileSystem.FileSystem.Current.ReceiptLogoFile, Zaltelio.Parameters.Configuration.Current.Misc.PrinterProtocol);
                if (iExternalCardHandler != null)
                {
                    iExternalCardHandler.SetReceiptLogo(iReceiptLogo);
                }
            }
            catch {}
        }

        private Boolean DoSendFare(Zaltelio.Parameters.MessageSource aSource)
        {
            Byte[] msgData = iFareInformation.BuildFareMessage();

            // GPS is appended only when fare messages are configured for it and a fix is present;
            // the flag is also given to TransmitMessage.
            Boolean appendGps = Zaltelio.Parameters.Configuration.Current.Gps.AppendGpsToFare && CurrentGpsAvailable;
            if (appendGps)
            {
                msgData = AttachGps(msgData);
            }

            TransmitMessage(Zaltelio.Parameters.Globals.MobileToBaseMessage.FareInformation,
                             true, appendGps,
                             msgData,
                             Zaltelio.Parameters.Configuration.Current.Command.CommandRetries,
                             aSource);

            // Autoplotting is switched on after the fare is queued; the method reports success
            // whenever it is reached.
            UpdateAutoplottingState(true);

            return true;
        }

        #endregion Fare Recording

        #region Form Request

        public Zaltelio.Taxi.Data.FormRequest.FormRequestDataSource FormRequest
        {
            get
            {
                return iFormRequest;
            }
        }

        public Boolean SendFormResponse()
        {
            return iAwaitResponseManager.ShowAwaitResponseScreen(DoSendFormResponse,
                                                                 Zaltelio.Parameters.MessageSource.KeyboardEntry);
        }

        /// <summary>
        /// The form's own MessageId selects the message type that is transmitted. A device stamp is
        /// added only when that id is FormResponse.
        /// </summary>
        private Boolean DoSendFormResponse(Zaltelio.Parameters.MessageSource aSource)
        {
            Byte[] msgData = iFormRequest.CreateResponseMessage();
            if (iFormRequest.MessageId == (Int32)Zaltelio.Parameters.Globals.MobileToBaseMessage.FormResponse)
            {
                msgData = AttachDeviceStamp(msgData);
            }

            TransmitMessage((Zaltelio.Parameters.Globals.MobileToBaseMessage)iFormRequest.MessageId,
                             true, false,
                             msgData,
                             Zaltelio.Parameters.Configuration.Current.Command.CommandRetries,
                             aSource);

            return true;
        }

        private void CommHandler_FormRequestHandler(global::Comms.Packet aPacket)
        {
            // Each form request replaces the previous one before the UI is told, so a later
            // response always answers the newest form.
            iFormRequest = Zaltelio.Taxi.Data.FormRequest.FormRequestDataSource.ParseMessage(aPacket);
            iUserInterface.OnFormRequest();
        }

        #endregion Form Request

        #region Diagnostics

        internal GpsDiagnosticsDataSource InternalGpsDiagnostics
        {
            get
            {
                return iInternalGpsDiagnostics;
            }
        }

        internal GpsDiagnosticsDataSource ExternalGpsDiagnostics
        {
            get
            {
                return iExternalGpsDiagnostics;
            }
        }

        #endregion Diagnostics

        #region GPS Handling

        public Boolean CurrentGpsAvailable
        {
            get
            {
                return CurrentGpsPosition.HaveFix;
            }
        }

        /// <summary>
        /// Read under iCurrentGpsAutoplotPosLock so that readers on other threads never see the
        /// position while it is being updated.
        /// </summary>
        public AutoPlotPosition CurrentGpsPosition
        {
            get
            {
                lock (iCurrentGpsAutoplotPosLock)
                {
                    return iCurrentGpsAutoplotPos;
                }
            }
        }

        /// <summary>
        /// Fills a logged event with the current GPS position and speed.
        /// </summary>
        void Zaltelio.Comms.EventLog.IEventInitialiser.Initialise(Zaltelio.Comms.EventLog.Event aEvent)
        {
            // The position is read once, so latitude, longitude and speed in the event all come
            // from the same snapshot.
            AutoPlotPosition lPosition = CurrentGpsPosition;

            aEvent.Latitude = lPosition.LatitudeMilliArcSeconds;
            aEvent.Longitude = lPosition.LongitudeMilliArcSeconds;
            aEvent.SpeedInKnots = (byte)lPosition.SpeedInKnots;
        }

        public IFusedLocationReceiver FusedLocationReceiver
        {
            get
            {
                return iInternalGpsReader;
            }
        }

        /// <summary>
        /// Both readers feed the same state-change and time handlers. The handlers are attached
        /// before Start so that early updates are not missed.
        /// </summary>
        private void CreateInternalGpsReader()
        {
            iCurrentInternalGpsData.StateChanged += OnGpsDataStateChanged;
            iCurrentInternalGpsData.TimeReceived += OnGpsDataTimeReceived;
            iInternalGpsReader = new InternalGpsReader(iCurrentInternalGpsData, Device.Current.GpsComPort, Device.Current.GpsBaudRate);
            iInternalGpsReader.Start();
        }

        private void CreateExternalGpsReader()
        {
            iCurrentExternalGpsData.StateChanged += OnGpsDataStateChanged;
            iCurrentExternalGpsData.TimeReceived += OnGpsDataTimeReceived;
            iExternalGpsReader = new ExternalGpsReader(iCurrentExternalGpsData);
            iExternalGpsReader.SerialPortChanged += ExternalGps_SerialPortChanged;
            iExternalGpsReader.BaudRateChanged += ExternalGps_BaudRateChanged;
            iExternalGpsReader.Start();
        }

        /// <summary>
        /// Refreshes GPS state each cycle: marks stale readings as expired, updates the autoplot
        /// position, location cache, map, zone locator and the vehicle-moving flag.
        /// </summary>
        private void UpdateGpsPosition()
        {
            if (iCurrentInternalGpsData.DataExpired)
            {
                iCurrentInternalGpsData.SetState(GpsReader.GpsState.Expired);
            }

            if (iCurrentExternalGpsData.DataExpired)
            {
                iCurrentExternalGpsData.SetState(GpsReader.GpsState.Expired);
            }

            switch (iCurrentInternalGpsData.GpsState)
            {
                case GpsReader.GpsState.Full3D:
                case GpsReader.GpsState.Expired:
                    WarnNoGps();
                    break;

                default:
                    iWarnNoGps = false;
                    break;
            }

            AutoPlotPosition position = MaintainAutoplotGpsPosition();

            // Only positions within the configured DOP limit and with a valid time are cached.
            if ((iLocationCache != null) && position.IsDataValid(Configuration.Current.Gps.MaximumDop) && position.TimeValid)
            {
                iLocationCache.Add(position);
            }

            if (MapControl.Instance != null)
            {
                if (MapControl.Instance.CheckHealthy())
                {
                    if (position.HaveFix)
                    {
                        MapControl.Instance.UpdateGpsPosition(position.LatitudeMilliArcSeconds,
                                                               position.LongitudeMilliArcSeconds,
                                                               position.HeadingDegrees,
                                                               (int)position.SpeedInMetresPerSecond);
                        MapControl.Instance.SetReceivingValidGps(true);
                    }
                    else
                    {
                        MapControl.Instance.SetReceivingValidGps(false);
                    }
                }
                else if (!iMapError)  // do not spam the window title property
                {
                    iWindowManager.SetWindowTitle("MapScreen.MapUnavailable", true);
                    iMapError = true;
                }
            }

            if (position.HaveFix)
            {
                iZoneLocator.UpdatePosition(position.LatitudeMilliArcSeconds, position.LongitudeMilliArcSeconds);
            }

            // With a pulse meter, GPS does not decide whether the vehicle is moving. Otherwise a
            // fix at a speed equal to or above Minimum2DSpeed counts as moving.
            if (Configuration.Current.Meter.UsingPulseMeter == false)
            {
                VehicleMoving = position.HaveFix && !(position.Speed < Configuration.Current.Gps.Minimum2DSpeed);
            }
        }

        /// <summary>
        /// Must be called on the UI thread. The GPS states are compared by their enum order, and
        /// internal GPS is chosen only when its state is strictly higher, so a tie selects external
        /// GPS.
        /// </summary>
        private Boolean UseInternalGps()
        {
            MainForm.Instance.AssertSynchronized();
            return iCurrentInternalGpsData.GpsState > iCurrentExternalGpsData.GpsState;
        }

        #endregion GPS Handling
    }

    #endregion Class TaxiDataSource
}
