/*
 * Runs a taxi fare meter whose tariffs are downloaded from the base rather than built in. It asks
 * the base for a capability timetable, caches each tariff packet by id in iTariffs, and saves both
 * to the journey log. When the wanted tariff (set from job data or recovery) is present, it is
 * swapped into GhostMeterLogic. Every hire, distance, waiting, extras and charging change is
 * written to the journey log, so RecoverFromJourneyLogEntry can replay a hire after a restart.
 * Reset, run from OnInitialising, must come before most members, because they dereference
 * iMeterLogic and iTariffs without a null check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Zaltelio.Core.Data;
using Zaltelio.Metrology;
using Zaltelio.Metrology.Logic;
using Zaltelio.Metrology.SpeedDistance;
using Zaltelio.Metrology.Storage;
using Zaltelio.Metrology.Tariffs;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data.Jobs;

using Comms;

namespace Zaltelio.Taxi.Data.Meter
{
    class GhostMeterData: MeterData
    {
        /// <summary>
        /// These bytes are stored as the Id of ChargingMode journey entries and decoded again by
        /// SetChargingMode; kChargingModeFixedPrice is passed as the id argument of fixed-price
        /// entries instead.
        /// </summary>
        const byte kPaused = 0;
        const byte kPausedApplyMinimumFare = 1;
        const byte kCharging = 2;
        const byte kChargingModeFixedPrice = 255;

        /// <summary>
        /// Created by Reset and disposed by Dispose and AbortRecoverFromJourneyLog; most properties
        /// below use it unguarded.
        /// </summary>
        GhostMeterLogic iMeterLogic;
        MeterCapabilities iCapabilities;
        /// <summary>
        /// Keyed by the tariff id read from each packet; an id already present is never parsed
        /// again or replaced.
        /// </summary>
        Dictionary<long, GhostTariff> iTariffs;
        /// <summary>
        /// Last distance-in-tenths value that was logged; StartMeter sets -1 so the first distance
        /// change of a hire always differs and is written.
        /// </summary>
        int iDistanceTenths;
        /// <summary>
        /// Index of the selected entry in iCapabilities, moved by SelectNextManualTariff and
        /// SelectTariffByName and reset to 0 when a new timetable is shorter.
        /// </summary>
        int iCapabilityIndex;
        /// <summary>
        /// Both ids use 0 for no tariff; iWantedTariff is what the job or recovery asks for,
        /// iCurrentTariff what the logic has accepted.
        /// </summary>
        long iCurrentTariff;
        long iWantedTariff;

        internal GhostMeterData(MetrologyClient aMetrologyClient)
            : base(aMetrologyClient)
        {
        }

        public override bool TimetableReceived
        {
            get { return iCapabilities != null; }
        }

        public override bool CurrentTariffReceived
        {
            get { return iTariffs.ContainsKey(iCurrentTariff); }
        }

        public override bool WantedTariffReceived
        {
            get { return iTariffs.ContainsKey(iWantedTariff); }
        }

        public override bool ManualTariffChangeEnabled
        {
            get { return iCapabilities != null && iCapabilities.Count > 1; }
        }

        public override string TariffName
        {
            // With no downloaded tariff in use (id 0), the name shown falls back to the selected
            // capability's name.
            get { return iCurrentTariff == 0 ? GetCapabilityName() : GetTariffName(); }
        }

        public override bool MeterOn
        {
            get { return iMeterLogic != null && iMeterLogic.MeterOn; }
        }

        public override bool MeterCharging
        {
            get { return iMeterLogic != null && iMeterLogic.MeterCharging; }
        }

        public override bool ShowWaitingIndicator
        {
            // The waiting indicator shows only while charging, so waiting during a pause is
            // hidden.
            get { return iMeterLogic != null && iMeterLogic.CurrentState.Waiting && iMeterLogic.MeterCharging; }
        }

        public override bool UseMiles
        {
            get { return Zaltelio.Locales.Locale.Current.UseMiles; }
        }

        public override ulong DistanceInCm
        {
            get { return iMeterLogic.CurrentState.TotalDistance; }
        }

        public override int WaitingTimeMinutes
        {
            // Integer division truncates, so a total of 119 gives 1.
            get { return iMeterLogic.CurrentState.TotalWaitingTime / 60; }
        }

        public override uint Extras
        {
            get { return iMeterLogic.Extras; }
            set
            {
                // When the logic disallows extras MaxExtras is 0, so any value set here is stored
                // as 0.
                iMeterLogic.Extras = Math.Min(value, MaxExtras);
                WriteJourneyLogEntry(new JourneyLogEntry(JourneyLogEntry.Tag.Extras, Environment.TickCount, value));
            }
        }

        public override uint MaxExtras
        {
            // uint.MaxValue acts as no upper limit for the clamp in Extras.
            get { return iMeterLogic.AllowExtras ? uint.MaxValue : 0; }
        }

        public override ulong AdjustedFare
        {
            get { return AddSurge(iMeterLogic.AdjustedFare); }
        }

        public override ulong AdjustedTotal
        {
            // The surge is applied to the fare only; extras are added afterwards, unsurged.
            get { return AddSurge(iMeterLogic.AdjustedFare) + iMeterLogic.Extras; }
        }

        public override bool UsingFixedPrice
        {
            get { return iMeterLogic != null && iMeterLogic.CurrentState.UsingFixedPrice; }
        }

        public override bool ManualWaitingTime
        {
            // Depends on the charging method of the current tariff, which GetCurrentTariff returns
            // as null until its packet is cached.
            get { return iMeterLogic.GetChargingMethod(GetCurrentTariff()) == GhostMeterChargingMethod.Manual; }
        }

        public override bool AllowManualTariffChangeWhileHired
        {
            get { return ManualTariffChangeEnabled; }
        }

        public override bool GpsLost
        {
            get { return iMeterLogic.GpsLost; }
        }

        public override void EnableWaitingTime()
        {
            if (iMeterLogic != null)
                iMeterLogic.EnableWaitingTime();
        }

        public override void OnMeterMessageReceived(Packet aPacket)
        {
            // Byte 0 of the packet selects the handler; other message types are ignored here.
            switch ((Globals.BaseToMobileMessage)aPacket.data[0])
            {
                case Globals.BaseToMobileMessage.MeterCapabilities:
                    HandleMeterCapabilities(aPacket.data);
                    break;

                case Globals.BaseToMobileMessage.GhostTariff:
                case Globals.BaseToMobileMessage.GhostTariffEx:
                    HandleTariff(aPacket.data);
                    break;
            }
        }

        public override void RequestNextTariff()
        {
            // Only the timetable is requested here, and only once; individual tariffs are
            // requested through RequestWantedTariff.
            if (!TimetableReceived)
                RequestTimetable(MessageSource.SwitchOn);
        }

        public override void RequestTimetable(MessageSource aSource)
        {
            // A null payload asks for the plain capability timetable.
            TaxiDataSource.Current.TransmitMessage(Globals.MobileToBaseMessage.MeterCapabilities4, true, false, null,
                                                   Configuration.Current.AckRetry.MessageRetries, aSource);
        }

        public override bool RequestWantedTariff(bool aToHire, MessageSource aSource)
        {
            // A wanted tariff id takes priority: the same request carries the compressed id as its
            // payload. It returns true whenever something was sent and false otherwise.
            if (iWantedTariff != 0)
            {
                byte[] byteArray = StreamUtils.CompressInt64(iWantedTariff);
                TaxiDataSource.Current.TransmitMessage(Globals.MobileToBaseMessage.MeterCapabilities4, true, false, byteArray,
                                                       Configuration.Current.AckRetry.MessageRetries, aSource);

                return true;
            }

            // Without a wanted id, a capability tariff is requested only when going to hire with a
            // valid selected index.
            if (aToHire && 0 <= iCapabilityIndex && iCapabilityIndex < iCapabilities.Count)
            {
                RequestCapabilityTariff(aSource);
                return true;
            }

            return false;
        }

        public override bool SelectNextManualTariff()
        {
            if (iCapabilities != null)
            {
                // Cycles the index and wraps round: with 3 capabilities, index 2 goes to 0. The
                // method returns false on every path.
                if (iCapabilityIndex < iCapabilities.Count - 1)
                    ++iCapabilityIndex;
                else
                    iCapabilityIndex = 0;

                FireTariffChanged();
            }

            return false;
        }

        public override IList<string> GetAvailableTariffNames()
        {
            List<string> names = new List<string>();

            if (iCapabilities != null)
            {
                // Names are listed only when changing is allowed while hired or the meter is off;
                // otherwise the list is empty.
                if (AllowManualTariffChangeWhileHired || !MeterOn)
                    for (int i = 0; i < iCapabilities.Count; ++i)
                        names.Add(iCapabilities.GetAt(i).Name);
            }

            return names;
        }

        public override bool SelectTariffByName(string aTariffName)
        {
            if (iCapabilities != null)
            {
                if (AllowManualTariffChangeWhileHired || !MeterOn)
                {
                    for (int i = 0; i < iCapabilities.Count; ++i)
                    {
                        if (iCapabilities.GetAt(i).Name == aTariffName)
                        {
                            iCapabilityIndex = i;

                            // When a downloaded tariff is in use, the new capability's tariff is
                            // requested and the change appears once it arrives. When none is in
                            // use, only the shown name changes, so the event fires at once.
                            if (iCurrentTariff != 0)
                                RequestCapabilityTariff(MessageSource.SwitchOn);
                            else
                                FireTariffChanged();

                            break;
                        }
                    }
                }
            }

            return false;
        }

        public override void StartMeter()
        {
            // The order matters: the logic is hired with the current tariff before the opening
            // entries are logged, so they record the values the hire started with.
            SetRoofLightOff();

            // Forces the first distance check of the hire to log an entry.
            iDistanceTenths = -1;
            Gratuity = -1;

            iMeterLogic.Hire(GetCurrentTariff(), Parameters.DeviceSecurity.Current.SystemSettings.ApplyMinimumFare);

            // The journey id fills the time slot of these opening entries, where later entries
            // hold Environment.TickCount.
            int id = StartJourneyLog();
            WriteJourneyLogEntry(new JourneyLogEntry(id, kChargingModeFixedPrice, iMeterLogic.FixedPrice));
            WriteJourneyLogEntry(new JourneyLogEntry(JourneyLogEntry.Tag.GhostExtras, id, iMeterLogic.SystemExtras));
            WriteJourneyLogEntry(new JourneyLogEntry(JourneyLogEntry.Tag.FreeWaitingTime, id, (ulong)iMeterLogic.FreeWaitingTime));
            WriteJourneyLogEntry(new JourneyLogEntry(JourneyLogEntry.Tag.Tariff, id, (ulong)iCurrentTariff));

            FireOnOffChanged(true);
        }

        public override void StopMeter()
        {
            // The hire ends before the log closes; an IOException on close is swallowed so the
            // roof light and off event still follow.
            iMeterLogic.EndHire();

            try
            {
                JourneyLog.Close(true);
            }
            catch (IOException e)
            {
                string message = e.Message;
                // ignore for now - assume failure written to disk
            }

            SetRoofLightOn();
            FireOnOffChanged(false);
        }

        public override void UpdateJobMeterData(JobDataRow aJob)
        {
            base.UpdateJobMeterData(aJob);

            // Each job meter value is copied to the logic only when it differs, and each change is
            // logged with the same tick time.
            if (aJob != null && aJob.MeterInfo != null)
            {
                int time = Environment.TickCount;

                var info = aJob.MeterInfo;

                uint fixedPrice = aJob.FixedPrice;
                if (fixedPrice != iMeterLogic.FixedPrice)
                {
                    iMeterLogic.FixedPrice = fixedPrice;
                    WriteJourneyLogEntry(new JourneyLogEntry(time, kChargingModeFixedPrice, iMeterLogic.FixedPrice));
                }

                if (info.GhostExtras != iMeterLogic.SystemExtras)
                {
                    iMeterLogic.SystemExtras = info.GhostExtras;
                    WriteJourneyLogEntry(new JourneyLogEntry(JourneyLogEntry.Tag.GhostExtras, time, iMeterLogic.SystemExtras));
                }

                if (info.FreeWaitingTime != iMeterLogic.FreeWaitingTime)
                {
                    iMeterLogic.FreeWaitingTime = info.FreeWaitingTime;
                    WriteJourneyLogEntry(new JourneyLogEntry(JourneyLogEntry.Tag.FreeWaitingTime, time, (ulong)iMeterLogic.FreeWaitingTime));
                }

                // A new wanted tariff is applied at once if cached; otherwise it is requested, and
                // HandleTariff calls OnWantedTariffReceived when the packet arrives.
                if (info.GhostTariffID != iWantedTariff)
                {
                    iWantedTariff = info.GhostTariffID;

                    if (WantedTariffReceived)
                        OnWantedTariffReceived();
                    else
                        RequestWantedTariff(false, MessageSource.SwitchOn);
                }
            }
            else if (!MeterOn)
            {
                // Without job meter info and with the meter off, the logic returns to defaults and
                // both tariff ids drop to 0, firing TariffChanged only if a tariff was in use.
                iMeterLogic.FixedPrice = UInt32.MaxValue;
                iMeterLogic.SystemExtras = 0;
                iMeterLogic.FreeWaitingTime = 0;

                if (iCurrentTariff != 0)
                {
                    iCurrentTariff = 0;
                    iWantedTariff = 0;
                    FireTariffChanged();
                }
            }

            // Reached on every path, so the logic's change events fire after any update, even when
            // nothing changed.
            iMeterLogic.FireChangeEvents();
        }

        internal override bool OnMeterDisplayChanged(MeterChangeFlags aFlags)
        {
            if ((aFlags & MeterChangeFlags.Distance) != 0)
            {
                // Distance is compared in tenths: two readings that both give 12 tenths clear the
                // Distance flag, so no entry is written for them.
                int tenths = DistanceTenths;

                if (iDistanceTenths != tenths)
                    iDistanceTenths = tenths;
                else
                    aFlags &= ~MeterChangeFlags.Distance; // distance does not change enough to create a new entry
            }

            if (aFlags != MeterChangeFlags.None)
            {
                int time = Environment.TickCount;

                // A distance entry is written whenever any flag remains, even for a waiting-only
                // change; it is tagged DistanceCorrected when that flag is set.
                JourneyLogEntry.Tag logTag = aFlags.HasFlag(MeterChangeFlags.DistanceCorrected) ? JourneyLogEntry.Tag.DistanceCorrected : JourneyLogEntry.Tag.Distance;
                WriteJourneyLogEntry(new JourneyLogEntry(logTag, time, iMeterLogic.CurrentState.TotalDistance));

                if ((aFlags & MeterChangeFlags.Waiting) != 0)
                    WriteJourneyLogEntry(new JourneyLogEntry(JourneyLogEntry.Tag.Waiting, time, iMeterLogic.CurrentState.Waiting ? 1u : 0));

                // The entry stores the location where GPS was lost as a blob; recovery passes it
                // back to RecoverGpsLost.
                if (aFlags.HasFlag(MeterChangeFlags.GpsRecover))
                {
                    var location = GpsDistanceHandler.GpsLostLocation;
                    if (location != null)
                        WriteJourneyLogEntry(new JourneyLogEntry(JourneyLogEntry.Tag.GpsRecovered, time, location.ToBlob()));
                }

                // Returns true only when some change was logged and announced.
                FireDisplayChanged(aFlags);

                return true;
            }

            return false;
        }

        protected override void Dispose(bool aDisposing)
        {
            base.Dispose(aDisposing);
            DisposeUtils.DisposeIfNotNull(ref iMeterLogic);
        }

        protected override byte[] BuildTariffData()
        {
            byte[] data = null;

            GhostTariff tariff = GetCurrentTariff();
            if (tariff != null)
            {
                byte[] name = Encoding.UTF8.GetBytes(tariff.Name);
                byte nameLength = (byte)name.Length;

                // Layout: byte 0 is the constant 5, byte 1 the UTF-8 name length, then the name
                // bytes; it returns null when no current tariff is cached.
                data = new byte[nameLength + 2];
                data[0] = 5;
                data[1] = nameLength;

                Buffer.BlockCopy(name, 0, data, 2, nameLength);
            }

            return data;
        }

        protected override void OnTick()
        {
            // The logic is ticked only during a hire.
            if (MeterOn)
                iMeterLogic.OnTick();
        }

        protected override void OnInitialising()
        {
            // The speedometer is taken from the handler, Reset builds the logic and tariff map
            // before base initialisation, and the GPS state is updated last.
            GpsDistanceHandler handler = GpsDistanceHandler;
            Speedometer = handler.Speedometer;

            Reset();

            base.OnInitialising();

            handler.UpdateGpsState();
        }

        protected override int RecoverFromJourneyLogEntry(JourneyLogEntry aEntry, int aTime)
        {
            // Replays one log entry; timed entries first pass through RecoverTime, whose result is
            // returned as the new replay time. Any tag not listed throws NotSupportedException.
            switch (aEntry.Type)
            {
                case JourneyLogEntry.Tag.Tariff:
                    RecoverTariff((long)aEntry.Value);
                    break;

                case JourneyLogEntry.Tag.Distance:
                    aTime = iMeterLogic.RecoverTime(aTime, aEntry.Time);
                    iMeterLogic.RecoverDistance(aEntry.Value);
                    break;

                case JourneyLogEntry.Tag.Waiting:
                    aTime = iMeterLogic.RecoverTime(aTime, aEntry.Time);
                    iMeterLogic.RecoverWaiting(aEntry.Flag);
                    break;

                case JourneyLogEntry.Tag.ChargingMode:
                    aTime = iMeterLogic.RecoverTime(aTime, aEntry.Time);
                    // For ChargingMode entries the Id holds the charging-mode byte written by
                    // SetMeterCharging.
                    SetChargingMode(aEntry.Id);
                    break;

                case JourneyLogEntry.Tag.Extras:
                    aTime = iMeterLogic.RecoverTime(aTime, aEntry.Time);
                    iMeterLogic.Extras = (uint)aEntry.Value;
                    break;

                case JourneyLogEntry.Tag.GhostExtras:
                    aTime = iMeterLogic.RecoverTime(aTime, aEntry.Time);
                    iMeterLogic.SystemExtras = (uint)aEntry.Value;
                    break;

                case JourneyLogEntry.Tag.OldGhostFixedPrice:
                    // old MeterSwitch entry - superceeded by ChargingMode
                    iMeterLogic.FixedPrice = aEntry.FixedPrice;
                    break;

                case JourneyLogEntry.Tag.FreeWaitingTime:
                    iMeterLogic.FreeWaitingTime = (int)aEntry.Value;
                    break;

                case JourneyLogEntry.Tag.GpsRecovered:
                    aTime = iMeterLogic.RecoverTime(aTime, aEntry.Time);
                    GpsDistanceHandler.RecoverGpsLost(new GpsSample(aEntry.Blob));
                    break;

                case JourneyLogEntry.Tag.DistanceCorrected:
                    aTime = iMeterLogic.RecoverTime(aTime, aEntry.Time);

                    // The corrected total must not be below the current total; only the difference
                    // is applied, e.g. a logged 5000 against a current 4200 passes 800.
                    ulong distance = aEntry.Value;
                    if (distance < iMeterLogic.CurrentState.TotalDistance)
                        throw new Exception("Invalid GPS recovery distance");

                    GpsDistanceHandler.RecoverGpsRecovered(distance - iMeterLogic.CurrentState.TotalDistance);
                    break;

                default:
                    throw new NotSupportedException();
            }

            return aTime;
        }

        protected override void AbortRecoverFromJourneyLog()
        {
            // Drops the logic and capabilities, then Reset builds fresh logic with an empty tariff
            // map.
            DisposeUtils.DisposeIfNotNull(ref iMeterLogic);
            iCapabilities = null;
            iCapabilityIndex = 0;

            Reset();
        }

        protected override void SetMeterCharging(bool aCharging, bool aApplyMinimumFare)
        {
            // Charging maps to 2, paused with minimum fare to 1, any other pause to 0.
            byte chargingMode = aCharging ? kCharging : (aApplyMinimumFare ? kPausedApplyMinimumFare : kPaused);
            SetChargingMode(chargingMode);

            WriteJourneyLogEntry(new JourneyLogEntry(JourneyLogEntry.Tag.ChargingMode, Environment.TickCount, chargingMode));
        }

        private void RequestCapabilityTariff(MessageSource aSource)
        {
            // The selected capability's code is sent as a byte-length-prefixed UTF-8 string.
            byte[] byteArray = StreamUtils.BuildByteLengthPrefixedString(Encoding.UTF8, iCapabilities.GetAt(iCapabilityIndex).Code);
            TaxiDataSource.Current.TransmitMessage(Globals.MobileToBaseMessage.MeterCapabilitySelection, true, false, byteArray,
                                                   Configuration.Current.AckRetry.MessageRetries, aSource);
        }

        private void SetChargingMode(byte aChargingMode)
        {
            // The minimum fare also applies for mode 0 when the system setting is on; the setting
            // can only add it.
            bool applyMinimumFare = aChargingMode == kPausedApplyMinimumFare || Parameters.DeviceSecurity.Current.SystemSettings.ApplyMinimumFare;
            iMeterLogic.SetCharging(aChargingMode == kCharging, applyMinimumFare);
        }

        private void Reset()
        {
            // iCapabilities and iCapabilityIndex are left unchanged here.
            iMeterLogic = new GhostMeterLogic(MetrologyClient, GpsDistanceHandler);
            iTariffs = new Dictionary<long, GhostTariff>();

            iCurrentTariff = 0;
            iWantedTariff = 0;
        }

        private void RecoverTariff(long aId)
        {
            // During recovery the timetable comes from the journey log copy saved by
            // HandleMeterCapabilities.
            if (!TimetableReceived)
            {
                byte[] capabilities = JourneyLog.LoadCapabilities();
                iCapabilities = MeterCapabilities.Parse(capabilities);

                iMeterLogic.SetFlags(iCapabilities.Flags);
            }

            iWantedTariff = aId;
            if (!WantedTariffReceived)
            {
                // The saved bytes are the whole tariff packet, so the message byte and id are read
                // first; an id that differs from the logged one aborts recovery with an exception.
                byte[] tariff = JourneyLog.LoadGhostTariff(aId);
                using (MemoryStream stream = new MemoryStream(tariff))
                using (GhostTariffReader reader = new GhostTariffReader(stream))
                {
                    byte messageId = reader.ReadByte();
                    long id = reader.ReadCompressedInt64();

                    if (id != aId)
                        throw new Exception("Recovered tariff has wrong ID");

                    iTariffs[aId] = new GhostTariff(reader);
                }
            }

            GhostTariff newTariff = GetWantedTariff();

            // The first Tariff entry of a replay hires the logic with that tariff; later ones
            // change the tariff, and the id is adopted only if the logic accepts the change.
            if (!MeterOn)
            {
                iCurrentTariff = aId;
                iMeterLogic.Hire(newTariff, Parameters.DeviceSecurity.Current.SystemSettings.ApplyMinimumFare);
            }
            else if (iCurrentTariff != aId)
            {
                if (iMeterLogic.ChangeTariff(newTariff))
                    iCurrentTariff = aId;
            }
        }

        private void OnWantedTariffReceived()
        {
            // With the meter off the wanted tariff is adopted directly; during a hire the logic
            // must accept it. On success the change is logged and TariffChanged fires. The data
            // source is told only while the meter is off.
            if (iCurrentTariff != iWantedTariff)
            {
                bool success = true;

                if (MeterOn)
                {
                    // GhostTariffEx handling is not supported
                    GhostTariff tariff = GetWantedTariff();
                    success = iMeterLogic.ChangeTariff(tariff);
                }

                if (success)
                {
                    iCurrentTariff = iWantedTariff;

                    WriteJourneyLogEntry(new JourneyLogEntry(JourneyLogEntry.Tag.Tariff, Environment.TickCount, (ulong)iCurrentTariff));

                    FireTariffChanged();
                }

                if (!MeterOn)
                    TaxiDataSource.Current.OnMeterTariffReceived();
            }
        }

        private string GetCapabilityName()
        {
            // An index at or beyond the count gives an empty name.
            if (iCapabilities != null && iCapabilities.Count > iCapabilityIndex)
                return iCapabilities.GetAt(iCapabilityIndex).Name;
            else
                return String.Empty;
        }

        private GhostTariff GetCurrentTariff()
        {
            GhostTariff tariff;
            iTariffs.TryGetValue(iCurrentTariff, out tariff);
            return tariff;
        }

        private GhostTariff GetWantedTariff()
        {
            GhostTariff tariff;
            iTariffs.TryGetValue(iWantedTariff, out tariff);
            return tariff;
        }

        private string GetTariffName()
        {
            GhostTariff tariff = GetCurrentTariff();
            return tariff == null ? String.Empty : tariff.Name;
        }

        private void HandleMeterCapabilities(byte[] aData)
        {
            try
            {
                // A packet holding only the type byte is ignored, and any parse error is
                // swallowed.
                if (aData.Length > 1)
                {
                    iCapabilities = MeterCapabilities.Parse(aData);
                    iMeterLogic.SetFlags(iCapabilities.Flags);

                    // guard against changed capabilities on currently saved tariffs
                    if (iCapabilityIndex >= iCapabilities.Count)
                        iCapabilityIndex = 0;

                    // compare with recovered capabilities
                    byte[] savedCapabilities = JourneyLog.LoadCapabilities();
                    // The timetable is written to the journey log only when it differs from the
                    // saved copy.
                    if (savedCapabilities == null || !GpcBuffer.Equal(aData, savedCapabilities))
                        JourneyLog.SaveCapabilities(aData);

                    TaxiDataSource.Current.OnMeterTimetableReceived();
                }
            }
            catch (Exception e)
            {
                string message = e.Message;
            }
        }

        private void HandleTariff(byte[] aData)
        {
            try
            {
                if (aData.Length > 1)
                {
                    using (MemoryStream stream = new MemoryStream(aData))
                    using (GhostTariffReader reader = new GhostTariffReader(stream))
                    {
                        byte messageId = reader.ReadByte();

                        long id = reader.ReadCompressedInt64();

                        // A known id is still passed to the notification below, but is not parsed
                        // or saved again.
                        if (!iTariffs.ContainsKey(id))
                        {
                            iTariffs[id] = new GhostTariff(reader);

                            // tariffs never change, unless loaded using gprs and another tariff is loaded
                            byte[] savedTariff = JourneyLog.LoadGhostTariff(id);
                            if (savedTariff == null || !GpcBuffer.Equal(aData, savedTariff))
                            {
                                // Stored tariffs are tidied against the cached ids before the new
                                // one is saved.
                                JourneyLog.TidyGhostTariffs(iTariffs.Keys);
                                JourneyLog.SaveGhostTariff(id, aData);
                            }
                        }

                        // The wanted tariff is applied; any other tariff only tells the data
                        // source that a tariff arrived.
                        if (id == iWantedTariff)
                            OnWantedTariffReceived();
                        else
                            TaxiDataSource.Current.OnMeterTariffReceived();
                    }
                }
            }
            catch (Exception e)
            {
                string message = e.Message;
            }
        }
    }
}
