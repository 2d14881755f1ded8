/*
 * Tracks the vehicle's GPS position and processes job offers, job updates and driver messages for
 * the terminal, moving data between radio packets, local history, storage and the user interface.
 * MaintainAutoplotGpsPosition picks the internal or external receiver, falls back to an emulated
 * backup location, holds the last plot during a configurable persist window and reports state
 * changes. Packet handlers parse incoming jobs, arrival, payment and fare messages, update
 * iJobsHistory and the job status fields, and notify iUserInterface. Outgoing requests first store
 * their input in fields, then pass a Do… callback to iAwaitResponseManager that builds the payload
 * and calls TransmitMessage. Job status and sequence number sit behind their own locks, and
 * history rows are inserted at index 0, truncated to a configured maximum and written to the
 * database on the thread pool.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Zaltelio.Taxi.Map;
using Zaltelio.Core.Bluetooth.Pia;
using Zaltelio.Core.Data;
using Zaltelio.Core.Gps;
using Zaltelio.Core.Sound;
using Zaltelio.Core.Speech;
using Zaltelio.Core.Threading;
using Zaltelio.Devices;
using Zaltelio.Locales;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using static Zaltelio.Parameters.Globals;
using Zaltelio.Taxi.Application;
using Zaltelio.Taxi.Data.Addresses;
using Zaltelio.Taxi.Data.CurrentJobActions;
using Zaltelio.Taxi.Data.Jobs;
using Zaltelio.Taxi.Data.Locales;
using Zaltelio.Taxi.Data.MapViews;
using Zaltelio.Taxi.Data.Messages;
using Zaltelio.Taxi.Data.Zones;
using Zaltelio.UI.Controls;
using Zaltelio.VirtualFileSystem;

namespace Zaltelio.Taxi.Data
{
    /// <summary>
    /// IO and business logic
    /// </summary>
    public partial class TaxiDataSource : TaxiLogic, Zaltelio.Comms.EventLog.IEventInitialiser
    {
        // ----------------------------------------------------------------------
        // Gps processing
        // ----------------------------------------------------------------------
        private AutoPlotPosition MaintainAutoplotGpsPosition()
        {
            // The chosen source's own state is the starting point. The backup location and persist
            // logic below can override it before it is compared with iGpsState.
            GpsData lGpsData = UseInternalGps() ? iCurrentInternalGpsData : iCurrentExternalGpsData;
            GpsReader.GpsState lState = lGpsData.GpsState;

            // Positions are resolved against the current zone number, so the same coordinates can
            // give different autoplot results as the zone changes.
            AutoPlotPosition lAutoplotPosition = lGpsData.GetPosition(iZoneLocator.CurrentZoneNumber);

            if (!lAutoplotPosition.HaveFix)
            {
                // No fix so try emulation
                ZaltelioLocation lEmulatedLocation = iInternalGpsReader.GetBackupLocation();
                // The backup location is used only when the real receiver has no fix. The state
                // then becomes Emulating, whatever the receiver reported.
                if (lEmulatedLocation != null)
                {
                    lAutoplotPosition = lEmulatedLocation.GetPosition(iZoneLocator.CurrentZoneNumber);
                    lState = GpsReader.GpsState.Emulating;
                }
            }

            if (!lAutoplotPosition.HaveFix)
            {
                // This relies on the order of the GpsState enum. Losing the fix from any state
                // ordered above FixPersist starts the persist window and stamps its start time,
                // but only when GpsPersistTime is positive. With a time of zero the new no-fix
                // state is published at once.
                if (iGpsState > GpsReader.GpsState.FixPersist)
                {
                    if (Configuration.Current.Gps.GpsPersistTime > 0)
                    {
                        lState = GpsReader.GpsState.FixPersist;
                        iGpsPersistTime = Environment.TickCount;
                    }
                }
                else if (iGpsState == GpsReader.GpsState.FixPersist)    // Already persistant
                {
                    // GpsPersistTime is in seconds and TickCount is in milliseconds. With a
                    // setting of 30, the plot holds for 30000 ms after the fix was lost. The int
                    // subtraction stays correct across a TickCount wrap, because unchecked
                    // arithmetic wraps too. Once the window expires, lState keeps the receiver's
                    // state and persist mode ends.
                    if (Environment.TickCount - iGpsPersistTime < Configuration.Current.Gps.GpsPersistTime * 1000)
                        // Still in persistant window
                        lState = GpsReader.GpsState.FixPersist;
                }
            }

            // We need to not update if we entered persist mode, because the plot will remain in place
            if (lState != GpsReader.GpsState.FixPersist)
            {
                // The shared position is written under iCurrentGpsAutoplotPosLock, so any reader
                // that takes the same lock sees a whole value. It is skipped in persist mode, so
                // the last good plot stays where it was.
                lock(iCurrentGpsAutoplotPosLock)
                {
                    iCurrentGpsAutoplotPos = lAutoplotPosition;
                }
            }

            // Side effects run only on a transition, so a steady state does not repeatedly log or
            // refresh the status indicator.
            if (iGpsState != lState)
            {
                // Limit callback to just fixes
                if (lState > GpsReader.GpsState.Emulating)
                    Devices.Device.Current.OnGpsFix();

                // Only states ordered above Emulating reach the OnGpsFix callback just above. The
                // stored state, the user interface and the log still see every change.
                iGpsState = lState;
                iUserInterface.UpdateGpsStatus(iGpsState);
                iLogger.Log("GPS state: " + iGpsState);
            }

            // The freshly computed position is returned even in persist mode, although the stored
            // shared position was left unchanged.
            return lAutoplotPosition;
        }

        private void SetSystemTimeZone()
        {
            // When the debug control file exists, the time zone is left alone.
            // OnGpsDataTimeReceived likewise skips setting the clock when this file exists.
            if (File.Exists(FileSystem.Current.DebugControlFile)) return;

            TimeZoneId lTimeZone = (TimeZoneId)Configuration.Current.Identity.TimeZone;

            // An identity time zone of None defers to the locale's default zone.
            if (lTimeZone == TimeZoneId.None)
                lTimeZone = Locale.Current.DefaultTimeZone;

            OpSystem.Current.SetTimeZone(lTimeZone);
        }

        private void WarnNoGps()
        {
            // NoGpsWarningTime is in seconds. A value of zero or less never arms the warning.
            int lNoGpsTime = Device.Current.NoGpsWarningTime;
            int lCurrentTime = Environment.TickCount;

            // The first call only arms the warning and stamps the time. Later calls show the popup
            // once the interval has passed. With 60 seconds, the popup appears 60000 ms after
            // arming and then every 60000 ms after that.
            if (iWarnNoGps)
            {
                if (lCurrentTime - iNoGpsDetectedTime > lNoGpsTime * 1000)
                {
                    if (MainForm.Instance != null && MainForm.Instance.PopUpError("Warning.NoGpsDetected", true))
                    {
                        // Play iError sound with volume of messages at max (to make sure it's audible, even above call volume)
                        SoundPlayer.Play(Sounds.Error, Volumes.Current.MessageAlert.Level);

                        // The timestamp is reset only when PopUpError returns true. If no popup
                        // was shown, the next call tries again immediately instead of waiting a
                        // full interval.
                        iNoGpsDetectedTime = lCurrentTime;
                    }
                }
            }
            else
            {
                if (lNoGpsTime > 0)
                {
                    iWarnNoGps = true;
                    iNoGpsDetectedTime = lCurrentTime;
                }
            }
        }

        void OnGpsDataStateChanged()
        {
            // The two diagnostics objects are always given opposite flags, so exactly one of them
            // is marked as in use.
            bool lUseInternalGps = UseInternalGps();
            iInternalGpsDiagnostics.UpdateUsing(lUseInternalGps);
            iExternalGpsDiagnostics.UpdateUsing(!lUseInternalGps);
        }

        void OnGpsDataTimeReceived(DateTime aTime)
        {
            // The clock is set at most once, from the first time received while the internal meter
            // is inactive. The flag is cleared before the debug-file check, so a debug run also
            // uses up that single chance.
            if (iUpdateSystemClock && !InternalMeterActive)
            {
                iUpdateSystemClock = false;
                if (!File.Exists(FileSystem.Current.DebugControlFile))
                {
                    OpSystem.Current.SetLocalTime(aTime.ToLocalTime());

                    // The card handler is told only when the clock was actually changed.
                    if (iExternalCardHandler != null)
                         iExternalCardHandler.SystemTimeChanged();
                }

            }
        }

        void ExternalGps_SerialPortChanged(string aSerialPort)
        {
            // The handler re-invokes itself on the UI thread through Window.Synchroniser and
            // returns. Only the marshalled call updates the diagnostics.
            if (Window.Synchroniser.InvokeRequired)
            {
                Window.Synchroniser.Invoke(new OnSerialPortChangedDelegate(ExternalGps_SerialPortChanged), aSerialPort);
                return;
            }

            iExternalGpsDiagnostics.UpdateComPort(aSerialPort);
        }

        void ExternalGps_BaudRateChanged(int aBaudRate)
        {
            if (Window.Synchroniser.InvokeRequired)
            {
                Window.Synchroniser.Invoke(new OnBaudRateChangedDelegate(ExternalGps_BaudRateChanged), aBaudRate);
                return;
            }

            iExternalGpsDiagnostics.UpdateBaudRate(aBaudRate);
        }

        void CommHandler_GpsRequestHandler(global::Comms.Packet aPacket)
        {
            // No prior payload is passed, so the response carries only what AttachGps builds. It
            // is sent with the standard message retry count.
            byte[] lData = AttachGps(null);

            TransmitMessage(MobileToBaseMessage.GpsResponse, false, true, lData, Configuration.Current.AckRetry.MessageRetries, MessageSource.TowerCommand);
        }

        // ----------------------------------------------------------------------

        public CurrentJobActionDataSource CurrentJobActions
        {
            get
            {
                return iCurrentJobActions;
            }
        }

        public void RestoreJobActions()
        {
            // Restore data stored in config
            iCurrentJobActions.Restore();
        }

        /// <summary>
        /// The order matters here. The config copy is written first, then the database copy that
        /// survives power loss, and only then is Update called on the in-memory actions.
        /// </summary>
        public void SaveJobActions()
        {
            // Store data in config
            iCurrentJobActions.Save();

            // Store data in database (persisted during power loss)
            iStorageDatabase.CurrentJobActions.Save(iCurrentJobActions);

            iCurrentJobActions.Update();
        }

        public void ResetJobActions()
        {
            // The reset state is written straight to the database, so a restart does not restore
            // the old actions.
            iCurrentJobActions.Reset();
            iStorageDatabase.CurrentJobActions.Save(iCurrentJobActions);
        }

        // ----------------------------------------------------------------------
        // Job processing
        // ----------------------------------------------------------------------

        public JobDataSource JobHistory
        {
            get
            {
                return iJobsHistory;
            }
        }

        // Access to job status is synchronised, since both radio and app need to set it
        public MdtJobStatus JobStatus
        {
            // Enter with a lockTaken flag and exit in finally gives the same effect as a lock
            // statement: the monitor is released only if it was acquired, even when an exception
            // occurs.
            get
            {
                bool aLockTaken = false;
                MdtJobStatus aJobStatus;

                try
                {
                    Monitor.Enter(iJobStatusLock, ref aLockTaken);

                    aJobStatus = iJobStatus;
                }
                finally
                {
                    if (aLockTaken)
                        Monitor.Exit(iJobStatusLock);
                }

                return aJobStatus;
            }

            set
            {
                bool aLockTaken = false;

                try
                {
                    Monitor.Enter(iJobStatusLock, ref aLockTaken);

                    iJobStatus = value;
                }
                finally
                {
                    if (aLockTaken)
                        Monitor.Exit(iJobStatusLock);
                }
            }
        }

        /// <summary>
        /// Holds the sequence number of the last job offer accepted as new. IsJobMessageRepeated
        /// compares incoming jobs against it under its own lock, separate from the status lock.
        /// </summary>
        public UInt16 MdtJobSequenceNum
        {
            get
            {
                bool aLockTaken = false;
                UInt16 aJobSeqNum;

                try
                {
                    Monitor.Enter(iMdtJobSequenceNumLock, ref aLockTaken);

                    aJobSeqNum = iMdtJobSequenceNum;
                }
                finally
                {
                    if (aLockTaken)
                        Monitor.Exit(iMdtJobSequenceNumLock);
                }

                return aJobSeqNum;
            }

            set
            {
                bool aLockTaken = false;

                try
                {
                    Monitor.Enter(iMdtJobSequenceNumLock, ref aLockTaken);

                    iMdtJobSequenceNum = value;
                }
                finally
                {
                    if (aLockTaken)
                        Monitor.Exit(iMdtJobSequenceNumLock);
                }
            }
        }

        public void EnableRejectTypes()
        {
            // Once set, this flag stays on. It changes how RejectJob classifies rejections that
            // were not made by hand.
            iEnableRejectTypes = true;
        }

        public void AcceptJob()
        {
            // Ringing stops first. The status is then Accepted before the vehicle is made busy and
            // the job enters history.
            StopRingingBluetoothHeadset();

            JobStatus = MdtJobStatus.Accepted;

            MdtStatus.Instance.MakeBusy(iJobsHistory.OfferedJob, false);

            byte[] lData = iJobsHistory.OfferedJobData;

            // Get reference since AddToJobHistory changes field, and we need access later
            JobDataRow lOfferedJob = iJobsHistory.OfferedJob;
            AddToJobHistory(lData, lOfferedJob);

            // The pickup and destination icons are drawn from the local reference, because
            // OfferedJob may have changed inside AddToJobHistory.
            ShowJobPickupAndDestination(lOfferedJob);

            // Job has been accepted, so cancel indication of passenger call out location received
            PassengerLocation = MapPoint.Invalid;

            if (Configuration.Current.Meter.UsingMeterOrFareCalculator)
            {
                // The meter takes the job's forced tariff and fixed price only when a meter or
                // fare calculator is configured. Surge is recalculated right after.
                iMeterData.SetForcedTariff(lOfferedJob.ForcedTariff, lOfferedJob.FixedPrice);
                UpdateMeterSurge();
            }

            // AddToJobHistory selected index 0, so the job spoken here is the one just accepted.
            SpeakCurrentJob();
        }

        /// <summary>
        /// The status becomes Offered only when reject types are enabled and the rejection was not
        /// manual. In every other case, including any manual rejection, it becomes
        /// MdtRejectNoPenalty.
        /// </summary>
        public void RejectJob(bool aManual)
        {
            // If driver rejected, then doesn't incur reject penalty
            JobStatus = iEnableRejectTypes && !aManual ? MdtJobStatus.Offered : MdtJobStatus.MdtRejectNoPenalty;

            // Trying rejections
            RetryRejectJob();
        }

        public void RetryRejectJob()
        {
            StopRingingBluetoothHeadset();

            // The RejectJobAck message carries no payload and uses the standard message retry
            // count.
            TransmitMessage(MobileToBaseMessage.RejectJobAck, true, false, null, Configuration.Current.AckRetry.MessageRetries, MessageSource.RejectJob);

            // Scan for additional areas if none available
            UpdateAutoplottingState(true);
        }

        public void RejectedJob()
        {
            // A rejected-job record is added only when special jobs are stored as messages. It
            // copies the offered job's time and pickup due date and enters history through the
            // same path as accepted jobs.
            if (Configuration.Current.Message.StoreSpecialJobAsMessage)
            {
                JobDataRow lOfferedJob = iJobsHistory.OfferedJob;
                JobRejectedDataRow lRejected = new JobRejectedDataRow(lOfferedJob.Time);
                lRejected.PickupDueDate = lOfferedJob.PickupDueDate;
                AddToJobHistory(lRejected.CreateMessage(), lRejected);
            }
        }

        public bool ForceRejectOfferedJob()
        {
            // Marshals to the UI thread and returns that call's result.
            if (Window.Synchroniser.InvokeRequired)
                return (bool)Window.Synchroniser.Invoke(new ForceRejectOfferedJobDelegate(ForceRejectOfferedJob));

            // Because of short-circuit evaluation, the user interface is asked to reject only when
            // RejectJobIfMeterOn is configured. The result is true only if that UI call reports a
            // rejection.
            return Configuration.Current.Job.RejectJobIfMeterOn && iUserInterface.RejectJob();
        }

        public void RecoverJobState()
        {
            JobDataRow lJob = iJobsHistory.CurrentJob;

            // Reapplies the current job's tariff and fixed price to the meter, as AcceptJob does.
            // This happens only when there is a current job and a meter or fare calculator is
            // configured.
            if (lJob != null && Configuration.Current.Meter.UsingMeterOrFareCalculator)
            {
                iMeterData.SetForcedTariff(lJob.ForcedTariff, lJob.FixedPrice);
                UpdateMeterSurge();
            }
        }

        public bool UpdateCurrentJobStage(byte[] aCompletedJobStages)
        {
            bool lValid = false;
            JobDataRow lCurrentJob = iJobsHistory.CurrentJob;

            if (lCurrentJob != null && lCurrentJob.IsMultiPickup)
            {
                // For a multi-pickup current job, the result is whatever SetCompletedStages
                // reports. The map icons and UI are refreshed in either case.
                lValid = lCurrentJob.SetCompletedStages(aCompletedJobStages);

                ShowJobPickupAndDestination(lCurrentJob);
                iUserInterface.OnJobStageCompleted(lCurrentJob);
            }
            else if (aCompletedJobStages == null && iJobsHistory.Count > 0)   // Restore top level job
            {
                // History has changed, so restore original stage info
                JobDataRow lJob = iJobsHistory[0];

                // Clearing the stages resets the top history job, unless it is not multi-pickup or
                // its CurrentStage is already 255. This branch always returns false.
                if (lJob.IsMultiPickup && lJob.CurrentStage != 255)
                {
                    lJob.SetCompletedStages(null);
                    iUserInterface.OnJobStageCompleted(lJob);
                }
            }

            return lValid;
        }

        public void PopUpSelectDestinationScreen(bool aMandatory)
        {
            SelectDestinationScreen lScreen = (SelectDestinationScreen)iWindowManager.GetPopUp("SelectDestinationScreen");

            // Nothing is shown if the popup is not registered or is already open.
            if (lScreen != null && !iWindowManager.IsPoppedUp(lScreen))
                lScreen.Show(aMandatory, iChosenDestination, iJobsHistory.CurrentJob);
        }

        public bool SelectDestination(FavouriteAddressDataRow aDestination)
        {
            JobDataRow lOfferedJob = iJobsHistory.CurrentJob;
            // The choice is kept in a field because DoSelectDestination reads it later, when the
            // await-response manager calls it.
            iChosenDestination = aDestination;
            
            if (lOfferedJob != null)
            {
                // The selected destination moves to the new coordinate only when it is the very
                // same object as the job's destination. A selection pointing anywhere else is left
                // alone.
                if (object.ReferenceEquals(iJobsHistory.SelectedDestination, lOfferedJob.Destination))
                    iJobsHistory.SelectedDestination = aDestination.Coordinate;

                lOfferedJob.SetDestination(aDestination);
                iUserInterface.OnJobDataChanged(lOfferedJob);
            }

            iWindowManager.HidePopUp("SelectDestinationScreen");

            // Only allowed to select destination who's zone is in normal user application range
            return aDestination.Zone >= 0
                && aDestination.Zone <= KMaxZone
                && iAwaitResponseManager.ShowAwaitResponseScreen(DoSelectDestination, MessageSource.TowerCommand);
        }

        public MapPoint GetCurrentJobPickupLocation()
        {
            JobDataRow lCurrentJob = iJobsHistory.CurrentJob;

            // With no current job, MapPoint.Invalid is returned instead of null.
            // GetCurrentJobDestinationLocation below follows the same pattern.
            if (lCurrentJob != null)
                return lCurrentJob.Pickup;

            return MapPoint.Invalid;
        }

        public MapPoint GetCurrentJobDestinationLocation()
        {
            JobDataRow lCurrentJob = iJobsHistory.CurrentJob;

            if (lCurrentJob != null)
                return lCurrentJob.Destination;

            return MapPoint.Invalid;
        }

        public void SpeakCurrentJob()
        {
            if (Configuration.Current.Job.EnableJobTTS && TextToSpeech.Initialised)
            {
                // This speaks the selected history item, which is not necessarily the current job.
                JobDataRow lJobInfo = iJobsHistory.SelectedItem;

                if (lJobInfo != null)
                    TextToSpeech.Speak(lJobInfo.CreateJobTTS());
            }
        }

        void AddToJobHistory(byte[] aData, JobDataRow aJob)
        {
            // Link with previous job
            iJobsHistory.Insert(0, aJob);
            // The newest job is at index 0, so truncating removes the oldest entries. With
            // MaxJobsStored of 20, a 21st job drops the last row.
            iJobsHistory.Truncate((int)Configuration.Current.Job.MaxJobsStored);

            // Refresh members that can't be pushed to database
            iJobsHistory.Update(-1, aJob);

            // Ensure first job selected
            iJobsHistory.DeselectAll();
            // Deselecting everything first leaves only the new job selected.
            iJobsHistory.SelectItem(0, true);

            // Copy out just the data we need
            ThreadPool.QueueUserWorkItem(StoreJob, aJob.BuildHistoryData(aData));
        }

        void StoreJob(object aData)
        {
            byte[] lData = (byte[])aData;

            // This runs on a thread pool thread, so blocking database writes do not stall the
            // caller.
            iStorageDatabase.JobHistory.Add(lData);
        }

        public bool IsJobMessageRepeated(global::Comms.Packet packet)
        {
            UInt16 lSeqNum = 0;
            bool lRepeated = false;
            bool lSendReject = true;

            // The job message type is read from the second payload byte. Each known type has its
            // own place for the sequence number.
            switch ((JobMessageTypes)packet.data[1])
            {
                case JobMessageTypes.NormalJob:
                case JobMessageTypes.SpecialJob:
                    lSeqNum = JobTextDataRow.ExtractSequenceNumber(packet.data);
                    break;

                case JobMessageTypes.ExtensionJob12:
                case JobMessageTypes.ExtensionJob8:
                    lSeqNum = packet.data[2];
                    break;

                case JobMessageTypes.CancelJob:
                    lSeqNum = packet.data[2];
                    // A cancel message still takes part in duplicate detection but skips the
                    // reject checks below.
                    lSendReject = false;
                    break;

                default:
                    // An unknown type is rejected and treated as repeated, so the caller does not
                    // process it. The warning is queued on the thread pool and later marshalled to
                    // the UI thread.
                    JobStatus = MdtJobStatus.MdtReject;

                    // Give user some indication of error
                    ThreadPool.QueueUserWorkItem(WrongTerminalTypeCallback);

                    return true;
            }

            // A sequence number of zero never counts as a repeat. If 42 is stored and job 42
            // arrives again while the status is Offered or Accepted, it is repeated. If the
            // earlier copy was rejected, the status returns to Offered and the reject checks run
            // again.
            if (lSeqNum != 0 && lSeqNum == MdtJobSequenceNum)
            {
                // Have already received this job
                if (JobStatus == MdtJobStatus.MdtReject || JobStatus == MdtJobStatus.MdtRejectNoPenalty)
                {
                    // Too late to reject job so transition to offered state
                    JobStatus = MdtJobStatus.Offered;
                }
                else
                    lRepeated = true;
            }
            else
            {
                JobStatus = MdtJobStatus.Offered;
                // A new sequence number is recorded, and the job starts as Offered.
                MdtJobSequenceNum = lSeqNum;
            }

            // If job message OK, check whether driver wants to rejct based on other state
            if (lSendReject && !lRepeated)
            {
                byte lRejectReason = (byte)JobRejectReasonCode.Unknown;
                MdtJobStatus lRejectType = MdtJobStatus.MdtReject;

                // The checks run in this order and the first match wins. Meter on, no GPS, no
                // external power and an external card transaction give a penalised reject. No
                // Bluetooth PIA and no card reader give a no-penalty reject.
                if (Configuration.Current.Job.RejectJobIfMeterOn && (iMeterEmulationOn || MeterActive))
                {
                    lRejectReason = (byte)JobRejectReasonCode.MeterOn;
                }
                else if (Configuration.Current.Job.RejectJobIfNoGps && !CurrentGpsAvailable)
                {
                    lRejectReason = (byte)JobRejectReasonCode.NoGps;
                }
                else if (Configuration.Current.Job.RejectJobIfNoExternalPower && !Device.Current.OnExternalPower())
                {
                    lRejectReason = (byte)JobRejectReasonCode.NoPower;
                }
                else if (Configuration.Current.Job.RejectJobIfNoBtPia && !BtPiaController.Instance.Configured)
                {
                    lRejectReason = (byte)JobRejectReasonCode.NoBtPia;
                    lRejectType = MdtJobStatus.MdtRejectNoPenalty;
                }
                else if (iExternalCardTransactionInProgress)
                {
                    lRejectReason = (byte)JobRejectReasonCode.ExternalCardTransactionInProgress;
                }
                else if (DeviceSecurity.Current.SystemSettings.RejectJobNoCardReader && !iExternalCardHandlerAvailable)
                {
                    lRejectReason = (byte)JobRejectReasonCode.NoCardReader;
                    lRejectType = MdtJobStatus.MdtRejectNoPenalty;
                }

                if (lRejectReason != (byte)JobRejectReasonCode.Unknown)
                {
                    JobStatus = lRejectType;
                    // An automatic rejection is also reported as repeated, so the caller does not
                    // offer the job to the driver.
                    lRepeated = true;

                    iUserInterface.OnMdtReject(lRejectReason);

                }
            }
            return lRepeated;
        }

        void WrongTerminalTypeCallback(object aNotUsed)
        {
            if (Window.Synchroniser.InvokeRequired)
            {
                Window.Synchroniser.Invoke(new System.Threading.WaitCallback(WrongTerminalTypeCallback), aNotUsed);
                return;
            }

            // The flag is set before MainForm is checked. The warning is attempted only once per
            // instance, even if no form existed to show it.
            if (!iWrongTerminalTypeWarningShown)
            {
                iWrongTerminalTypeWarningShown = true;

                if (MainForm.Instance != null)
                {
                    string lMessage = Locale.Current.Translations["Warning.WrongTerminalType1"] + "\n" +
                                      Locale.Current.Translations["Warning.WrongTerminalType2"];
                    MainForm.Instance.PopUpMessage(lMessage, false, UserMessagePopupMode.Normal);
                }
            }
        }

        void ShowJobPickupAndDestination(JobDataRow aJob)
        {
            // Both icons are always set. An invalid pickup or destination point is passed through
            // to ShowMapIcon unchanged.
            ShowMapIcon(MapControl.MapIconType.Pickup, aJob.Pickup);
            ShowMapIcon(MapControl.MapIconType.Destination, aJob.Destination);
        }

        bool DoSelectDestination(MessageSource aSource)
        {
            byte[] lData = iChosenDestination.BuildMessage();

            // GPS is attached whenever it is available, without the AppendGpsToCommand setting
            // that DoSendLoginPin checks. This always reports success to the await-response
            // manager.
            bool lAttachedGps = CurrentGpsAvailable;

            if (lAttachedGps)
                lData = AttachGps(lData);

            TransmitMessage(MobileToBaseMessage.SelectDestination, true, lAttachedGps
                , lData, Configuration.Current.Command.CommandRetries, aSource);

            return true;
        }


        void OnRejectJobAckorNak(bool aAck)
        {
            iUserInterface.OnRejectJobAckorNak(aAck);
        }

        void CommHandler_JobMessageReceived(global::Comms.Packet aPacket)
        {
            byte[] lData = aPacket.data;

            // Disallow zero length jobs which can occur
            if (lData.Length > 0)
            {
                // Parsing against the existing history decides whether the packet updates a known
                // job or offers a new one.
                JobParseResult lResult = new JobParseResult(lData, false, iJobsHistory);
                JobDataRow lJob = lResult.Job;

                if (lJob != null)
                {
                    if (lResult.ReplacesPrevious)
                    {
                        // Replace current job with new job info
                        lJob.SetCompletedStages(MdtStatus.Instance.CompletedJobStages ?? new byte[0]);

                        AddToJobHistory(lData, lJob);

                        iUserInterface.OnJobModified(lResult.Changes);
                    }
                    else
                    {
                        // A new offer is held only as OfferedJob and its raw data. It enters
                        // history when AcceptJob runs.
                        lJob.SetPickupDueToday();

                        lJob.SetCompletedStages(new byte[0]);

                        iJobsHistory.OfferedJobData = lData;
                        iJobsHistory.OfferedJob = lJob;

                        // Wake up MDT with job alert
                        WakeUp();

                        // Ring any paired BlueTooth headsets
                        StartRingingBluetoothHeadset();

                        // If another transmission was pending, then cancel because new message will override it
                        CancelTransmit();

                        // Let user interface know
                        iUserInterface.OnJobReceived(lJob);
                    }
                }
            }
        }

        void OnArrivedAtPickupReceived(global::Comms.Packet aPacket)
        {
            if (aPacket.data.Length > 2)
            {
                // Bytes 1 and 2 hold the delay in platform byte order. UInt16.MaxValue cancels a
                // scheduled start instead of setting one.
                UInt16 lTimeToEnterPickup = BitConverter.ToUInt16(aPacket.data, 1);
                if (lTimeToEnterPickup < UInt16.MaxValue)
                    MdtStatus.Instance.ScheduleStartWaiting(lTimeToEnterPickup);
                else
                    MdtStatus.Instance.CancelStartWaiting();

                // Any message attached?
                if (aPacket.data.Length > 3)
                {
                    // Byte 3 is the text length and the text starts at byte 4. With a 10-byte
                    // packet, a length of 6 just fits, because 6 <= 10 - 4. A zero length or a
                    // longer one shows no message.
                    int lLength = aPacket.data[3];

                    if (0 < lLength && lLength <= aPacket.data.Length - 4)
                    {
                        string lMessage = Locale.Current.Encoding.GetString(aPacket.data, 4, lLength);

                        MessageDataRow lMessageData = new MessageDataRow(lMessage,
                            MessageDataRow.MessageType.Normal);

                        UserMessageReceived(lMessageData, UserMessagePopupMode.Normal);
                    }
                }
            }
        }

        void OnPaymentRequiredReceived(global::Comms.Packet aPacket)
        {
            if (aPacket.data.Length > 5)
            {
                // Bytes 1 to 4 hold the grace period and byte 5 holds the text length, with the
                // text from byte 6. The grace period is forwarded even when the text length is
                // zero or does not fit.
                UInt32 lGracePeriodTime = BitConverter.ToUInt32(aPacket.data, 1);

                int lLength = aPacket.data[5];

                if (0 < lLength && lLength <= aPacket.data.Length - 6)
                {
                    string lMessage = Locale.Current.Encoding.GetString(aPacket.data, 6, lLength);

                    MessageDataRow lMessageData = new MessageDataRow(lMessage,
                        MessageDataRow.MessageType.Urgent);

                    UserMessageReceived(lMessageData, UserMessagePopupMode.Normal);
                }

                MdtStatus.Instance.OnPaymentRequired(lGracePeriodTime);
            }
        }

        void OnFareUpdateReceived(global::Comms.Packet aPacket)
        {
            // The fare update is applied to the current job when there is one, but the user
            // interface is notified either way.
            FareUpdateMessage lFareUpdate = new FareUpdateMessage(aPacket.data);

            JobDataRow lCurrentJob = iJobsHistory.CurrentJob;
            if (lCurrentJob != null)
                lCurrentJob.UpdateFare(lFareUpdate);

            // Let user interface know
            iUserInterface.OnFareUpdated(lFareUpdate);
        }

        public LocalesDataSource Locales
        {
            get
            {
                return iLocales;
            }
            set
            {
                iLocales = value;
            }
        }

        public bool SendLoginPin(string aPin)
        {
            // The PIN is stored so that DoSendLoginPin can build the message when the
            // await-response manager calls it.
            iLoginPin = aPin;

            return iAwaitResponseManager.ShowAwaitResponseScreen(DoSendLoginPin, MessageSource.TowerResponse);
        }

        bool DoSendLoginPin(MessageSource aSource)
        {
            if (iLoginPin != null)
            {
                // The payload is a length byte followed by one byte per character. A PIN of "1234"
                // becomes 5 bytes: 4 and then the four character codes.
                byte[] iPinNumberData = new byte[iLoginPin.Length + 1];
                // The first byte of the data for the Driver Login pin is the length of this driver login pin.
                iPinNumberData[0] = (byte)iLoginPin.Length;
                for (int i = 0; i < iLoginPin.Length; i++)
                    iPinNumberData[i + 1] = (byte)iLoginPin[i];

                // GPS is attached only when configured and currently available. The device stamp
                // is added after it so that the stamp stays last.
                bool lAttachedGps = Configuration.Current.Gps.AppendGpsToCommand && CurrentGpsAvailable;
                if (lAttachedGps)
                    iPinNumberData = AttachGps(iPinNumberData);
                // QA - Device stamping should be the last thing attached to the message.
                iPinNumberData = AttachDeviceStamp(iPinNumberData);
                TransmitMessage(MobileToBaseMessage.LoginWithPin, true, lAttachedGps, iPinNumberData, Configuration.Current.Command.CommandRetries, aSource);
                return true;
            }
            // With no stored PIN, nothing is sent and false is returned.
            return false;
        }

        void CommHandler_LoginPinRequested(global::Comms.Packet aPacket)
        {
            using (MemoryStream lStream = new MemoryStream(aPacket.data))
            {
                using (BinaryReader lReader = new BinaryReader(lStream))
                {
                    // Skip message ID
                    lReader.ReadByte();

                    // Byte 1 is a count passed to the user interface. A count of zero is ignored
                    // and leaves any pending transmission in place.
                    byte lCount = lReader.ReadByte();

                    if (lCount > 0)
                    {
                        // Cancel transmission of LoginWithPin message if there is one blocked
                        CancelTransmit();

                        iUserInterface.OnLoginPinRequest(lCount);
                    }
                }
            }
        }

        // ----------------------------------------------------------------------

        public bool MapAvailable
        {
            get
            {
                // Either an external navigation app or the built-in map control counts as an
                // available map.
                return NavigationAppController.Instance != null
                    || MapControl.Instance != null;
            }
        }

        public MapViewDataSource MapViews
        {
            get
            {
                return iMapViews;
            }
        }

        public void SetMapLockState(MapViewDataRow.MapView aMapViewId)
        {
            // The lock-to-vehicle flag is saved even when no map control exists. Views not listed
            // in the switch change nothing on the map.
            iMapConfig.LockToVehicle = MapViewDataRow.MapView.LockToVehicle == aMapViewId;

            // Note that the main driver app doesn't support map moving
            if (MapControl.Instance != null)
            {
                switch (aMapViewId)
                {
                    case MapViewDataRow.MapView.Unlocked:
                        MapControl.Instance.UnlockMap();
                        break;
                    case MapViewDataRow.MapView.LockToVehicle:
                        MapControl.Instance.LockToVehicle();
                        break;
                    case MapViewDataRow.MapView.Pickup:
                        LockMapToPoint(GetCurrentJobPickupLocation());
                        break;
                    case MapViewDataRow.MapView.Destination:
                        LockMapToPoint(GetCurrentJobDestinationLocation());
                        break;
                    case MapViewDataRow.MapView.Emergency:
                        LockMapToPoint(GetEmergencyLocation());
                        break;
                    case MapViewDataRow.MapView.Passenger:
                        LockMapToPoint(PassengerLocation);
                        break;
                }
            }
        }

        void LockMapToPoint(MapPoint aPoint)
        {
            if (MapControl.Instance != null)
            {
                // The map control takes coordinates in milli-arc-seconds, with longitude first.
                MapControl.Instance.LockMapTo(aPoint.LongitudeMilliArcSeconds, aPoint.LatitudeMilliArcSeconds);
            }
        }

        public MessageDataSource MessageHistory
        {
            get
            {
                return iMessageHistory;
            }
        }

        public string VehicleCallsign
        {
            get
            {
                // Both callsign getters and FullStatusNeeded share iCallsignLock, so they read a
                // consistent pair.
                bool aLockTaken = false;
                string lVehicleCallsign;

                try
                {
                    Monitor.Enter(iCallsignLock, ref aLockTaken);

                    // Copy to temp in case of change is progress
                    lVehicleCallsign = iVehicleCallsign;
                }
                finally
                {
                    if (aLockTaken)
                        Monitor.Exit(iCallsignLock);
                }

                return lVehicleCallsign;
            }
        }

        public string DriverCallsign
        {
            get
            {
                bool aLockTaken = false;
                string lDriverCallsign;

                try
                {
                    Monitor.Enter(iCallsignLock, ref aLockTaken);

                    // Copy to temp in case of change is progress
                    lDriverCallsign = iDriverCallsign;
                }
                finally
                {
                    if (aLockTaken)
                        Monitor.Exit(iCallsignLock);
                }

                return lDriverCallsign;
            }
        }

        public bool FullStatusNeeded
        {
            get
            {
                bool aLockTaken = false;
                bool lFullStatusNeeded;

                try
                {
                    Monitor.Enter(iCallsignLock, ref aLockTaken);

                    // A full status is needed when either callsign is empty or the driver is not
                    // working.
                    lFullStatusNeeded = iDriverCallsign.Length == 0
                                     || iVehicleCallsign.Length == 0
                                     || !MdtStatus.Instance.Working;
                }
                finally
                {
                    if (aLockTaken)
                        Monitor.Exit(iCallsignLock);
                }

                return lFullStatusNeeded;
            }
        }

        public MapPoint PassengerLocation
        {
            get
            {
                return iPassengerLocation;
            }
            private set
            {
                // Every assignment also refreshes the passenger map icon. AcceptJob's Invalid
                // value is passed through to ShowMapIcon to update the icon.
                iPassengerLocation = value;
                ShowMapIcon(MapControl.MapIconType.Passenger, value);
            }
        }

        public bool SendEnquiryResponse(int aSequenceNumber, byte aResponse)
        {
            // A response is sent only for the current enquiry's sequence number and only when it
            // differs from iEnquiryExpectedResponse. Otherwise false is returned and nothing is
            // queued.
            if (aSequenceNumber == iEnquirySequenceNumber && aResponse != iEnquiryExpectedResponse)
            {
                iEnquiryResponse = new byte[5];
                // The payload is the 4-byte sequence number in platform byte order plus the
                // response byte. On a little-endian device, sequence 7 with response 2 gives 7, 0,
                // 0, 0, 2.
                BitConverter.GetBytes(aSequenceNumber).CopyTo(iEnquiryResponse, 0);
                iEnquiryResponse[4] = aResponse;

                return iAwaitResponseManager.ShowAwaitResponseScreen(DoSendEnquiryResponse, MessageSource.TowerResponse);
            }

            return false;
        }

        // ----------------------------------------------------------------------
        // Message processing
        // ----------------------------------------------------------------------

        void UserMessageReceived(MessageDataRow aMessage, UserMessagePopupMode aMode)
        {
            // Ignore duplicates
            if (aMessage.Type == MessageDataRow.MessageType.Global && DuplicateMessage(aMessage))
                return;

            // Only Global messages go through duplicate suppression. Every other type is always
            // stored and shown.
            AddToMessageHistory(aMessage);

            // Let user interface know
            iUserInterface.ShowUserMessage(aMessage, aMode);
        }

        bool DuplicateMessage(MessageDataRow aMessage)
        {
            int lTime = Environment.TickCount;

            // A message counts as a duplicate when it is identical to the last one cached and
            // arrives within KDuplicateMessageTimeout milliseconds. A duplicate does not refresh
            // the timestamp, so the window runs from the first copy.
            if (lTime - iLastMsgReceiveTime < KDuplicateMessageTimeout
                && iLastMessage.IsIdenticalTo(aMessage))
            {
                return true;
            }

            // Cache for time-out
            iLastMessage = aMessage;
            iLastMsgReceiveTime = lTime;

            return false;
        }

        void AddToMessageHistory(MessageDataRow aMessage)
        {
            iMessageHistory.Insert(0, aMessage);
            // The newest message sits at index 0, so truncating to MaxMessagesStored drops the
            // oldest.
            iMessageHistory.Truncate((int)Configuration.Current.Message.MaxMessagesStored);

            // Update database (might require blocking operations)
            ThreadPool.QueueUserWorkItem(StoreMessage, aMessage);
        }

        void StoreMessage(object aMsg)
        {
            MessageDataRow lMessage = (MessageDataRow)aMsg;

            // Unlike job history, the row is turned into bytes here on the pool thread and not by
            // the caller.
            iStorageDatabase.MessageHistory.Add(lMessage.ToBytes());
        }

    }

}
