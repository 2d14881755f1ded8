/*
 * Keeps the state of a taxi fare meter and turns its byte messages into a running fare. A tariff
 * timetable and its tariffs arrive through the Handle methods and are stored. A MeterLogic,
 * rebuilt for each accepted timetable, computes the fare from a GPS or pulse speedometer. The
 * public properties turn that fare into display strings, applying a decimal shift and an optional
 * surge. A 500 ms UI timer ticks the speedometer and the meter logic, and re-checks the
 * timetable's time-driven tariff. Each hire is written to a journey log that RecoverFromJourneyLog
 * can replay after a restart. A forced tariff or fixed price overrides timetable selection, with a
 * fixed price carried as a built tariff with id 254.
 */
namespace Zaltelio.Taxi.Data.Meter
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Zaltelio.Comms;
    using Zaltelio.Core.Bluetooth.Pia;
    using Zaltelio.Core.Data;
    using Zaltelio.Core.Ports;
    using Zaltelio.Devices;
    using Zaltelio.Locales;
    using Zaltelio.Metrology;
    using Zaltelio.Metrology.Logic;
    using Zaltelio.Metrology.SpeedDistance;
    using Zaltelio.Metrology.Storage;
    using Zaltelio.Metrology.Tariffs;
    using Zaltelio.OperatingSystems;
    using Zaltelio.Parameters;
    using Zaltelio.Taxi.Data.SpeedDistance;

    /// <summary>
    /// Also serves as the IGpsEstimatedDistance source handed to the GPS speedometer, which can
    /// then ask whether estimation is enabled and which no-GPS speed the current tariff allows.
    /// </summary>
    public class MeterData : IDisposable, IGpsEstimatedDistance
    {
        /// <summary>
        /// Bit flags that make up the first byte of a request message; Class and Timetable are ORed
        /// together when the class is still unknown.
        /// </summary>
        private enum MeterDataRequest : byte
        {
            Class = 1,
            Timetable = 2,
            Tariff = 4,
        }

        /// <summary>
        /// Shared "none" marker for the timetable class, the forced tariff id and the tariff ids
        /// returned by the timetable's iteration methods.
        /// </summary>
        private const byte InvalidMeterTimetableClass = 255;

        public delegate void OnMeterOnOffDelegate(bool aMeterOn);
        public delegate void OnMeterTimetableChangedDelegate();

        public event Action<MeterChangeFlags> MeterDisplayChanged;

        public event OnMeterTimetableChangedDelegate MeterTimetableChanged;

        public event OnMeterOnOffDelegate MeterOnOff;

        private MetrologyClient iMetrologyClient;
        private Speedometer iSpeedometer;
        private TariffTimetable iMeterTimetable;
        /// <summary>
        /// Tariffs received or recovered so far, at most one per Id, because StoreTariff replaces
        /// an entry with the same Id instead of adding another.
        /// </summary>
        private List<Tariff> iTariffList;
        private MeterLogic iMeterLogic;
        private JourneyLog iJourneyLog;
        /// <summary>
        /// Must be set, by a class message, SetTimetableClass or recovery, before
        /// HandleMeterTimetableMessage accepts a timetable.
        /// </summary>
        private byte iTimetableClass;
        /// <summary>
        /// Cached formatted distance, so OnMeterDisplayChanged can drop a Distance change that does
        /// not alter the shown text.
        /// </summary>
        private string iDistanceDisplay;
        /// <summary>
        /// Fixed price in unshifted units, meaning divided by 10^FareDecimalShift; uint.MaxValue
        /// means no fixed price is active.
        /// </summary>
        private uint iFixedPrice;
        private float iSurgePercentage;
        /// <summary>
        /// Rounding unit for surged fares, applied to the shifted value in AddSurge; zero or less
        /// means no rounding.
        /// </summary>
        private int iRoundUpTo;
        private bool iReceiptPrinted;
        private ZaltelioTimer iTimer;
        /// <summary>
        /// Position in the timetable's list of used tariff ids; BuildRequestNextTariffMessage
        /// advances it past each id it visits.
        /// </summary>
        private int iNextTariffRequestIndex;
        /// <summary>
        /// Tariff id imposed by a change-tariff message; cleared whenever a fixed price is set,
        /// since GetForcedTariff then reports 254 instead.
        /// </summary>
        private byte iForcedTariff = InvalidMeterTimetableClass;
        /// <summary>
        /// Set back to true by ResetForcedTariff and cleared by OnTariffQueryComplete;
        /// IsTariffQueryRequired also checks the other conditions.
        /// </summary>
        private bool iTariffQueryRequired = true;
        /// <summary>
        /// Starts at -1, which matches no real minute, so the first CheckTimetableForTariffChange
        /// call always refreshes the timetable tariff.
        /// </summary>
        private int iTimetableCheckMinute = -1;

        /// <summary>
        /// When the configuration selects neither a GPS nor a pulse meter, no speedometer is made,
        /// so no timer is started and no meter logic is created here.
        /// </summary>
        internal MeterData(MetrologyClient aMetrologyClient)
        {
            this.iMetrologyClient = aMetrologyClient;
            this.iTimetableClass = InvalidMeterTimetableClass;
            this.iDistanceDisplay = string.Empty;
            this.iFixedPrice = uint.MaxValue;

            // The journey log lives on removable storage; the configuration flag decides whether
            // logging is enabled.
            this.iJourneyLog = new JourneyLog(
                Device.Current.GetRemovableStorageRootFolder(),
                Configuration.Current.Meter.EnableJourneyLog);

            if (Configuration.Current.Meter.UsingGpsMeterOrFareCalculator)
            {
                this.iSpeedometer = new SpeedDistance.GpsSpeedometer(this.iMetrologyClient, this);
            }
            else if (Configuration.Current.Meter.UsingPulseMeter)
            {
                var pulseConverterSerialNumber = Device.Current.GetCradleUniqueId();
                // Pulse calibration is stored per pulse converter, keyed by the cradle's unique
                // id.
                double pulseCalibration = TaxiDataSource.Current.StorageDatabase.PulseCalibration.Load(pulseConverterSerialNumber);
                this.iSpeedometer = new PulseSpeedometer(this.iMetrologyClient, pulseCalibration);
            }

            this.iMeterTimetable = null;
            this.iMeterLogic = null;

            this.iTariffList = new List<Tariff>();

            if (null != this.iSpeedometer)
            {
                // The tick handler drives the speedometer, the running meter logic and the
                // minute-based timetable check.
                this.iTimer = OpSystem.Current.CreateUiTimer(this.OnTimerTick, 500);
                this.iTimer.Enabled = true;
                // Runs with iMeterTimetable still null; a timetable-backed logic replaces this one
                // once HandleMeterTimetableMessage accepts a timetable.
                this.CreateMeterLogic();
            }
        }


        public bool TimetableReceived
        {
            get
            {
                return null != this.iMeterTimetable;
            }
        }

        /// <summary>
        /// True only once the tariff currently chosen by the timetable has also been received; the
        /// timetable alone is not enough.
        /// </summary>
        public bool TariffReceived
        {
            get
            {
                return null != this.iMeterTimetable && this.HaveTariff(this.iMeterTimetable.CurrentTariffId);
            }
        }


        public TariffTimetable MeterTimetable
        {
            get
            {
                return this.iMeterTimetable;
            }
        }

        public Tariff Tariff
        {
            get
            {
                if (null == this.iMeterTimetable)
                {
                    return null;
                }

                return this.GetTariff(this.iMeterTimetable.CurrentTariffId);
            }
        }

        /// <summary>
        /// Falls back to the name held in the timetable when the tariff's own data has not arrived
        /// yet, and to an empty string before any timetable.
        /// </summary>
        public string TariffName
        {
            get
            {
                Tariff tariff = this.Tariff;
                if (null != tariff)
                {
                    return tariff.Name;
                }
                else if (null != this.iMeterTimetable)
                {
                    return this.iMeterTimetable.CurrentTariffName;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string DistanceDisplay
        {
            get
            {
                return this.iDistanceDisplay;
            }
        }

        /// <summary>
        /// Shows extras after the decimal shift and without surge, formatted by the locale as
        /// money.
        /// </summary>
        public string ExtrasDisplay
        {
            get
            {
                if (null != this.iMeterLogic)
                {
                    return Locale.Current.ToMoneyString(this.Extras.ToString());
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Uses AdjustedFare, so the shown fare includes surge and any minimum fare, but not
        /// extras.
        /// </summary>
        public string FareDisplay
        {
            get
            {
                if (null != this.iMeterLogic)
                {
                    return Locale.Current.ToMoneyString(this.AdjustedFare.ToString());
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string TotalDisplay
        {
            get
            {
                if (null != this.iMeterLogic)
                {
                    return Locale.Current.ToMoneyString(this.AdjustedTotal.ToString());
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public bool MeterOn
        {
            get
            {
                return null != this.iMeterLogic && this.iMeterLogic.MeterOn;
            }
        }

        public bool MeterCharging
        {
            get
            {
                return null != this.iMeterLogic && this.iMeterLogic.MeterCharging;
            }
        }

        /// <summary>
        /// The indicator needs the logic to be waiting and charging at the same time, and the
        /// timetable must ask for the indicator.
        /// </summary>
        public bool ShowWaitingIndicator
        {
            get
            {
                return null != this.iMeterLogic
                       && null != this.iMeterTimetable
                       && this.iMeterLogic.Waiting
                       && this.iMeterLogic.MeterCharging
                       && this.iMeterTimetable.ShowWaitingIndicator;
            }
        }

        /// <summary>
        /// True whenever no pulse meter is configured, so the timetable gate in
        /// HandleMeterTimetableMessage only waits for calibration on pulse meters.
        /// </summary>
        public bool LoadedPulseCalibration
        {
            get
            {
                return
                    !Configuration.Current.Meter.UsingPulseMeter
                    || null != this.iSpeedometer && this.iSpeedometer.LoadedPulseCalibration;
            }
        }

        public double SpeedInCmPerSecond
        {
            get
            {
                if (null == this.iSpeedometer)
                {
                    return 0.0;
                }
                else
                {
                    return this.iSpeedometer.Speed;
                }
            }
        }

        /// <summary>
        /// Unlike the display properties, this and the next three members read iMeterLogic without
        /// a null check, so they need meter logic to exist.
        /// </summary>
        public int DistanceTenths
        {
            get
            {
                return Locale.Current.DistanceToTenths(this.iMeterLogic.TotalDistance);
            }
        }

        public ulong DistanceInCm
        {
            get
            {
                return this.iMeterLogic.TotalDistance;
            }
        }

        public int WaitingTimeMinutes
        {
            get
            {
                // The division truncates, so 119 gives 1 minute.
                return (int)(this.iMeterLogic.TotalWaitingTime / 60);
            }
        }

        /// <summary>
        /// Takes extras in unshifted units. It also marks the receipt as out of date and logs an
        /// Extras entry, so recovery can restore the same extras.
        /// </summary>
        public ulong UnshiftedExtras
        {
            set
            {
                this.iMeterLogic.Extras = value;
                this.iReceiptPrinted = false;
                this.iJourneyLog.WriteEntry(new JourneyLogEntry(JourneyLogEntry.Tag.Extras, Environment.TickCount, value));
            }
        }

        /// <summary>
        /// Reads shift the stored value up and writes divide it down. With FareDecimalShift 2,
        /// writing 250 stores 2 and a read then returns 200.
        /// </summary>
        public uint Extras
        {
            get
            {
                return (uint)this.ShiftFare(this.iMeterLogic.Extras);
            }
            set
            {
                this.UnshiftedExtras = this.UnshiftFare(value);
            }
        }

        /// <summary>
        /// Limit from the current tariff, shifted like Extras; 0 when the current tariff has not
        /// been received.
        /// </summary>
        public uint MaxExtras
        {
            get
            {
                var tariff = this.Tariff;
                if (null != tariff)
                {
                    return (uint)this.ShiftFare(tariff.GetMaxExtras());
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the minimum fare applies while the meter is on and
        /// either paused or, on settings version above 4, enabled by ApplyMinimumFare.
        /// </summary>
        private ulong UnshiftedAdjustedFare
        {
            get
            {
                bool aApplyMinimumFare = this.iMeterLogic.MeterOn
                                         && (!this.iMeterLogic.MeterCharging
                                             || DeviceSecurity.Current.SystemSettings.Version > 4
                                             && DeviceSecurity.Current.SystemSettings.ApplyMinimumFare);
                return this.iMeterLogic.GetAdjustedFare(aApplyMinimumFare);
            }
        }

        /// <summary>
        /// Surge is applied to the shifted fare with zero extras.
        /// </summary>
        public ulong AdjustedFare
        {
            get
            {
                return this.GetResultingFare(this.UnshiftedAdjustedFare, 0);
            }
        }

        /// <summary>
        /// Extras are added after surge, so they are never surged.
        /// </summary>
        public ulong AdjustedTotal
        {
            get
            {
                return this.GetResultingFare(this.UnshiftedAdjustedFare, this.iMeterLogic.Extras);
            }
        }

        /// <summary>
        /// uint.MaxValue is the no-fixed-price marker set in the constructor and in
        /// ResetForcedTariff.
        /// </summary>
        public bool UsingFixedPrice
        {
            get
            {
                return this.iFixedPrice != uint.MaxValue;
            }
        }

        public float SurgePercentage
        {
            get
            {
                return this.iSurgePercentage;
            }
        }

        /// <summary>
        /// The global configuration switch wins; otherwise the current tariff decides, and with no
        /// tariff the answer is false.
        /// </summary>
        public bool ManualWaitingTime
        {
            get
            {
                if (Configuration.Current.Meter.ManualWaitingTime)
                {
                    return true;
                }
                else
                {
                    Tariff tariff = this.Tariff;
                    return null != tariff && tariff.ManualWaitingTime;
                }
            }
        }

        /// <summary>
        /// Needs a timetable with progressive tariffing, plus permission from either the timetable
        /// or the configuration.
        /// </summary>
        public bool AllowManualTariffChangeWhileHired
        {
            get
            {
                return null != this.iMeterTimetable && this.iMeterTimetable.ProgressiveTariffing
                       && (this.iMeterTimetable.ManualTariffWhenHired
                           || Configuration.Current.Meter.AllowManualTariffChangeWhileHired);
            }
        }

        public bool ReceiptPrinted
        {
            get
            {
                return this.iReceiptPrinted;
            }
        }


        /// <summary>
        /// A class of zero is ignored and the previous class is kept.
        /// </summary>
        public void SetTimetableClass(byte aClass)
        {
            if (aClass != 0)
            {
                this.iTimetableClass = aClass;
            }
        }

        public void EnableWaitingTime()
        {
            if (null != this.iMeterLogic)
            {
                this.iMeterLogic.EnableWaitingTime();
            }
        }

        /// <summary>
        /// Replays the journey log of an interrupted hire, rebuilding timetable, tariffs, forced
        /// tariff, fare, distance, waiting and extras. Any failure, including a log older than 120
        /// seconds, throws into the catch. The catch discards everything, so class, timetable and
        /// tariffs are requested afresh. Open(false) returning false skips recovery entirely.
        /// </summary>
        public void RecoverFromJourneyLog()
        {
            if (this.iJourneyLog.Open(false))
            {
                // currentTime follows the tick count of the latest entry; RecoverTime receives it
                // with each entry's own time.
                DateTime logDateTime = DateTime.MinValue;
                int logTickCount = 0;
                int currentTime = 0;

                try
                {
                    JourneyLogEntry entry;
                    while (null != (entry = this.iJourneyLog.ReadEntry()))
                    {
                        switch (entry.Type)
                        {
                        case JourneyLogEntry.Tag.Timetable:
                            // A LocalTime entry has to come before the timetable, because the
                            // final age check adds tick differences to its timestamp.
                            if (DateTime.MinValue == logDateTime)
                            {
                                throw new Exception("Missing timestamp");
                            }
                            this.iTimetableClass = entry.Id;
                            currentTime = entry.Time;
                            this.RecoverTimetable();
                            break;

                        case JourneyLogEntry.Tag.Tariff:
                            this.RecoverTariff(entry.Id);
                            // A Tariff entry seen while the replayed meter is already on is a
                            // mid-hire change; otherwise it is the starting tariff and begins the
                            // fare.
                            if (this.MeterOn)
                            {
                                currentTime = this.iMeterLogic.RecoverTime(currentTime, entry.Time);
                                if (!this.ChangeTariffWhileHired(entry.Id))
                                {
                                    throw new Exception("Progressive tariffing not allowed");
                                }
                                this.iMeterTimetable.SelectTariff(entry.Id);
                            }
                            else
                            {
                                this.iMeterTimetable.SelectTariff(entry.Id);
                                this.iMeterLogic.Tariff = this.Tariff;
                                this.iMeterLogic.StartFare();
                            }
                            break;

                        case JourneyLogEntry.Tag.Distance:
                            currentTime = this.iMeterLogic.RecoverTime(currentTime, entry.Time);
                            this.iMeterLogic.RecoverDistance(entry.Value);
                            break;

                        case JourneyLogEntry.Tag.Waiting:
                            currentTime = this.iMeterLogic.RecoverTime(currentTime, entry.Time);
                            this.iMeterLogic.RecoverWaiting(entry.Flag);
                            break;

                        case JourneyLogEntry.Tag.Charging:
                            currentTime = this.iMeterLogic.RecoverTime(currentTime, entry.Time);
                            this.iMeterLogic.SetCharging(entry.Flag);
                            break;

                        case JourneyLogEntry.Tag.Extras:
                            currentTime = this.iMeterLogic.RecoverTime(currentTime, entry.Time);
                            this.iMeterLogic.Extras = entry.Value;
                            break;

                        // A fixed price rebuilds tariff 254; otherwise a forced tariff id is
                        // restored, clearing any fixed price.
                        case JourneyLogEntry.Tag.Fixed:
                            if (uint.MaxValue != entry.FixedPrice)
                            {
                                this.RecoverTariff(254);
                                this.SetFixedPrice(entry.FixedPrice);
                            }
                            else if (InvalidMeterTimetableClass != entry.Id)
                            {
                                this.iForcedTariff = entry.Id;
                                this.iFixedPrice = uint.MaxValue;
                                this.RecoverTariff(this.iForcedTariff);
                            }
                            break;

                        // Anchors wall-clock time: later tick counts are measured against this
                        // tick and timestamp.
                        case JourneyLogEntry.Tag.LocalTime:
                            logTickCount = entry.Time;
                            logDateTime = entry.Timestamp;
                            currentTime = logTickCount;
                            break;

                        default:
                            throw new NotSupportedException();
                        }
                    }

                    // Wall time of the last replayed entry. Example: a log stamped 10:00:00 at
                    // tick 5000 with the last entry at tick 65000 gives 10:01:00. If now is
                    // 10:02:30, 150 s exceeds the 120 s limit and the log is discarded.
                    DateTime recoveredDateTime = logDateTime + TimeSpan.FromMilliseconds(currentTime - logTickCount);
                    DateTime now = OpSystem.Current.GetSystemTime();
                    if (recoveredDateTime > now || now > recoveredDateTime + TimeSpan.FromSeconds(120))
                    {
                        throw new Exception("Log too old");
                    }

                    // Writing stays off during the replay; only after it succeeds is a fresh
                    // LocalTime entry appended to anchor the continued hire.
                    this.iJourneyLog.Writing = true;
                    this.iJourneyLog.WriteEntry(new JourneyLogEntry(Environment.TickCount, now));
                }
                catch (Exception e)
                {
                    string message = e.Message;

                    // Resetting the class to 255 makes BuildRequestClassAndTimetableMessage
                    // request the class again, and the timetable and tariff list are cleared for
                    // reloading.
                    this.iJourneyLog.Close(true);

                    this.iTimetableClass = InvalidMeterTimetableClass;
                    this.iMeterTimetable = null;
                    this.iTariffList.Clear();
                    this.ResetForcedTariff();
                    this.CreateMeterLogic();
                }
            }
        }

        /// <summary>
        /// Run after recovery: when the replayed meter is on, it restores the hired side effects
        /// (roof light off, MDT busy, meter message hidden, MeterOnOff raised) and returns true.
        /// </summary>
        public bool HandleRecoveredMeterState()
        {
            if (this.MeterOn)
            {
                this.SetRoofLightOff();
                MdtStatus.Instance.MakeBusy(
                    null,
                    DeviceSecurity.Current.SystemSettings.MeterOnImpliesPob);
                TaxiDataSource.Current.HideMeterMessage();
                if (null != this.MeterOnOff)
                {
                    this.MeterOnOff(true);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Needs a timetable and a received current tariff, since this.Tariff.Id is read without a
        /// check. The new log starts with LocalTime, Timetable, the forced/fixed state and Tariff,
        /// in the order RecoverFromJourneyLog needs.
        /// </summary>
        public void StartMeter()
        {
            int now = Environment.TickCount;
            DateTime dateTime = OpSystem.Current.GetSystemTime();

            this.SetRoofLightOff();

            this.iMeterLogic.Tariff = this.Tariff;
            this.iMeterLogic.StartFare();

            // Open(true) starts the log for this hire; every later entry in the hire is appended
            // to it.
            this.iJourneyLog.Open(true);
            this.iJourneyLog.WriteEntry(new JourneyLogEntry(now, dateTime));
            this.iJourneyLog.WriteEntry(new JourneyLogEntry(
                JourneyLogEntry.Tag.Timetable, now, this.iTimetableClass));
            this.iJourneyLog.WriteEntry(new JourneyLogEntry(now, this.iForcedTariff, this.iFixedPrice));
            this.iJourneyLog.WriteEntry(new JourneyLogEntry(
                JourneyLogEntry.Tag.Tariff, now, this.Tariff.Id));

            this.iReceiptPrinted = false;

            if (null != this.MeterOnOff)
            {
                this.MeterOnOff(true);
            }
        }

        public void PauseMeter()
        {
            this.SetMeterCharging(false);
        }

        public void ResumeMeter()
        {
            this.SetMeterCharging(true);
        }

        /// <summary>
        /// Surge is not stored in the meter logic, so the part of the fare that comes from surge is
        /// reported to the totals separately, before the fare ends. Afterwards the log is closed,
        /// and a failure to close it does not stop the meter. Forced state is cleared, the
        /// timetable's own tariff is selected again and the roof light comes back on.
        /// </summary>
        public void StopMeter()
        {
            // Calculate difference between non-surged fare and surged fare.
            ulong unsurgedFare = this.ShiftFare(this.iMeterLogic.GetAdjustedFare(true /* aApplyMinimumFare */ ));
            // Example: an unsurged 1234 at 10% gives 1357.4, and rounding up to 50 gives 1400, so
            // 166 is added to the totals.
            long surgeAdjustment = (long)(this.AddSurge(unsurgedFare) - unsurgedFare);

            // Add surge adjustment to taxi totals.
            this.iMetrologyClient.AddSurgeToTotals(surgeAdjustment);

            this.iMeterLogic.EndFare();
            try
            {
                this.iJourneyLog.Close(true);
            }
            catch (IOException e)
            {
                string message = e.Message;
                // ignore failure
            }

            this.ResetForcedTariff();

            this.iMeterTimetable.SelectTimetableTariff();

            this.SetRoofLightOn();

            if (null != this.MeterOnOff)
            {
                this.MeterOnOff(false);
            }
        }

        /// <summary>
        /// Fare and extras are narrowed to int for the receipt; the flag is cleared again by later
        /// changes to extras, distance or tariff.
        /// </summary>
        public void PrintReceipt()
        {
            TaxiDataSource.Current.PrintReceipt(
                this.DistanceTenths,
                this.WaitingTimeMinutes,
                (int)this.AdjustedFare,
                (int)this.Extras,
                true);
            this.iReceiptPrinted = true;
        }

        /// <summary>
        /// Moves to the timetable's next manual tariff, but only while no forced tariff or fixed
        /// price applies. It returns true only when that tariff must first be fetched during a
        /// hire, after recording it as WantedTariffId. HandleMeterTariffMessage applies it once it
        /// arrives. When hired and the tariff is held, the meter logic may refuse the change.
        /// </summary>
        public bool SelectNextManualTariff()
        {
            if (null != this.iMeterTimetable && GetForcedTariff() == InvalidMeterTimetableClass)
            {
                byte nextTariffId = this.iMeterTimetable.GetNextManualTariffId();
                if (nextTariffId != InvalidMeterTimetableClass)
                {
                    if (this.MeterOn)
                    {
                        if (!this.HaveTariff(nextTariffId))
                        {
                            // We do not have this tariff, request it.
                            this.iMeterTimetable.WantedTariffId = nextTariffId;
                            return true;
                        }
                        else if (this.ChangeTariffWhileHired(nextTariffId))
                        {
                            this.SelectTariff(nextTariffId);
                        }
                    }
                    else
                    {
                        this.SelectTariff(nextTariffId);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Lists manual tariff names by stepping the timetable through them with its own
        /// SelectTariff until the ids return to the start or hit 255. It then reselects the first,
        /// so no MeterTimetableChanged event is raised. It returns an empty list when hired or with
        /// no timetable.
        /// </summary>
        public IList<string> GetAvailableTariffNames()
        {
            var names = new List<string>();
            if (null != this.iMeterTimetable && !this.MeterOn)
            {
                byte firstTariffId = this.iMeterTimetable.CurrentTariffId;
                names.Add(this.iMeterTimetable.CurrentTariffName);

                byte nextTariffId = this.iMeterTimetable.GetNextManualTariffId();
                while (nextTariffId != InvalidMeterTimetableClass && nextTariffId != firstTariffId)
                {
                    this.iMeterTimetable.SelectTariff(nextTariffId);
                    names.Add(this.iMeterTimetable.CurrentTariffName);

                    nextTariffId = this.iMeterTimetable.GetNextManualTariffId();
                }

                this.iMeterTimetable.SelectTariff(firstTariffId);
            }

            return names;
        }

        /// <summary>
        /// Uses the same walk as GetAvailableTariffNames. A match is selected through SelectTariff,
        /// which raises MeterTimetableChanged; with no match the first tariff is restored and false
        /// is returned. A hired meter always returns false.
        /// </summary>
        public bool SelectTariffByName(string aTariffName)
        {
            if (null != this.iMeterTimetable && !this.MeterOn)
            {
                byte firstTariffId = this.iMeterTimetable.CurrentTariffId;

                if (this.iMeterTimetable.CurrentTariffName == aTariffName)
                {
                    return true;
                }

                byte nextTariffId = this.iMeterTimetable.GetNextManualTariffId();
                while (nextTariffId != InvalidMeterTimetableClass && nextTariffId != firstTariffId)
                {
                    this.iMeterTimetable.SelectTariff(nextTariffId);
                    if (this.iMeterTimetable.CurrentTariffName == aTariffName)
                    {
                        this.SelectTariff(nextTariffId);
                        return true;
                    }

                    nextTariffId = this.iMeterTimetable.GetNextManualTariffId();
                }

                this.iMeterTimetable.SelectTariff(firstTariffId);
            }

            return false;
        }

        /// <summary>
        /// aFixedPrice arrives in shifted units and is divided down before use, so it matches
        /// iFixedPrice. The Fixed entry is logged before applying, whatever the outcome. A price
        /// other than uint.MaxValue wins over aTariff. Tariff 255 with no price changes nothing
        /// beyond that log entry.
        /// </summary>
        public void SetForcedTariff(byte aTariff, uint aFixedPrice)
        {
            if (uint.MaxValue != aFixedPrice)
            {
                aFixedPrice = this.UnshiftFare(aFixedPrice);
            }
            this.iJourneyLog.WriteEntry(new JourneyLogEntry(Environment.TickCount, aTariff, aFixedPrice));

            if (uint.MaxValue != aFixedPrice)
            {
                // Set fixed price
                this.SetFixedPrice(aFixedPrice);

                // If we do not have a tariff, then we need to fake a tariff now.
                if (null != this.iMeterTimetable)
                {
                    // 254 is the id of the fixed-price tariff that UpdateFixedPriceTariff builds
                    // or refreshes.
                    this.TryToChangeTariff(254);
                }

                if (null != this.MeterDisplayChanged)
                {
                    this.MeterDisplayChanged(MeterChangeFlags.Tariff);
                }
            }
            else if (InvalidMeterTimetableClass != aTariff)
            {
                // Set Forced tariff
                this.iForcedTariff = aTariff;
                this.iFixedPrice = uint.MaxValue;

                // Select or request tariff
                if (null != this.iMeterTimetable)
                {
                    this.TryToChangeTariff(aTariff);
                }
            }
        }

        /// <summary>
        /// Clearing also re-arms the tariff query. The timetable's own tariff is reselected only
        /// when the meter is off, so a running hire keeps its tariff.
        /// </summary>
        public void ResetForcedTariff()
        {
            this.iForcedTariff = InvalidMeterTimetableClass;
            this.iFixedPrice = uint.MaxValue;
            this.iTariffQueryRequired = true;

            if (null != this.iMeterTimetable && !this.MeterOn)
            {
                this.iMeterTimetable.SelectTimetableTariff();
            }
        }

        /// <summary>
        /// Takes effect on every later fare read and on StopMeter's surge adjustment; nothing is
        /// logged, so recovery does not restore surge.
        /// </summary>
        public void SetSurge(float aSurgePercentage, int aRoundUpTo)
        {
            this.iSurgePercentage = aSurgePercentage;
            this.iRoundUpTo = aRoundUpTo;
        }


        /// <summary>
        /// The class is taken from the second byte of the message.
        /// </summary>
        public void HandleMeterClassMessage(byte[] aData)
        {
            this.iTimetableClass = aData[1];
        }

        /// <summary>
        /// Only accepted when the class is known, pulse calibration is ready and the meter is off.
        /// After a one-byte field, a count and a 16-bit field, it parses up to that many timetables
        /// one after another. The first one TariffTimetable.Create accepts is adopted and true is
        /// returned. If none is accepted, false is returned and nothing changes.
        /// </summary>
        public bool HandleMeterTimetableMessage(byte[] aData)
        {
            if (this.iTimetableClass != InvalidMeterTimetableClass && this.LoadedPulseCalibration && !this.MeterOn)
            {
                using (var byteStream = new MemoryStream(aData))
                {
                    using (var byteReader = new BinaryReader(byteStream))
                    {
                        // Skip header
                        byteReader.ReadByte();
                        byte tariffCount = byteReader.ReadByte();
                        byteReader.ReadUInt16();

                        for (int timetableIndex = 0; timetableIndex < tariffCount; timetableIndex++)
                        {
                            // Start offset of this timetable, so its exact bytes can be copied
                            // into RawData and later compared or saved.
                            int timetableStart = (int)byteStream.Position;

                            TariffTimetable timetable = TariffTimetable.Create(
                                this.iTimetableClass,
                                byteReader,
                                Locale.Current.Encoding,
                                this.GetForcedTariff(),
                                OpSystem.Current.GetSystemTime());

                            if (null != timetable)
                            {
                                int timetableLength = (int)byteStream.Position - timetableStart;
                                timetable.RawData = GpcBuffer.Copy(aData, timetableStart, timetableLength);

                                // Only save and log the timetable when it has changed
                                if (null == this.iMeterTimetable
                                    || !GpcBuffer.Equal(timetable.RawData, this.iMeterTimetable.RawData))
                                {
                                    this.iJourneyLog.SaveTimetable(timetable.MeterClass, timetable.RawData);
                                    MetrologyLib.LogTimetable(OpSystem.Current.GetLocalTime(), timetable);
                                }

                                this.iMeterTimetable = timetable;
                                this.CreateMeterLogic();

                                this.iDistanceDisplay = this.BuildDistanceDisplayString(0);

                                // A fixed price may have been set before any timetable existed, in
                                // which case tariff 254 could not be built until now.
                                if (this.iFixedPrice != uint.MaxValue)
                                {
                                    this.UpdateFixedPriceTariff();
                                }

                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads a count from the second byte, then fixed 72-byte tariff records from offset 2. It
        /// stops at the count or when fewer than 72 bytes remain: a 146-byte message with count 2
        /// yields offsets 2 and 74. Only new or changed tariffs are saved and logged. While hired,
        /// a tariff that was waited for is then applied if the logic allows.
        /// </summary>
        public void HandleMeterTariffMessage(byte[] aData)
        {
            int count = aData[1];
            for (int offset = 2, index = 0; index < count && offset + 72 <= aData.Length; offset += 72, index++)
            {
                byte[] tariffData = GpcBuffer.Copy(aData, offset, 72);
                // A received tariff 254 has the current fixed price written into it before
                // parsing, as in recovery, so it carries the local price.
                if (254 == tariffData[0])
                {
                    this.UpdateFixedPriceTariffData(tariffData);
                }

                Tariff tariff = new Tariff(tariffData, Locale.Current.Encoding);
                if (this.StoreTariff(tariff))
                {
                    this.iJourneyLog.SaveTariff(tariff.Id, tariff.RawData);
                    MetrologyLib.LogTariff(OpSystem.Current.GetLocalTime(), tariff);
                }
            }

            if (this.MeterOn && null != this.iMeterTimetable)
            {
                // Arrival of tariffs is also a chance to follow a clock-driven tariff change, in
                // addition to the timer tick.
                this.CheckTimetableForTariffChange();

                byte wantedTariffId = this.iMeterTimetable.WantedTariffId;
                // A forced tariff or fixed price overrides whichever tariff the timetable was
                // waiting for.
                if (this.GetForcedTariff() != InvalidMeterTimetableClass)
                {
                    wantedTariffId = this.GetForcedTariff();
                }

                if (wantedTariffId != this.iMeterTimetable.CurrentTariffId && this.HaveTariff(wantedTariffId)
                    && this.ChangeTariffWhileHired(wantedTariffId))
                {
                    this.SelectTariff(wantedTariffId);
                }
            }
        }

        /// <summary>
        /// The second byte is a tariff id; 255 means a fixed price follows in bytes 2 to 5, most
        /// significant byte first. For example 00 00 04 D2 gives 1234, still in shifted units.
        /// Returns false when a meter or fare calculator is not in use, or when the message is too
        /// short.
        /// </summary>
        public bool HandleChangeTariffMessage(byte[] aData)
        {
            if (aData.Length > 1 && Configuration.Current.Meter.UsingMeterOrFareCalculator)
            {
                byte tariff = aData[1];
                if (InvalidMeterTimetableClass == tariff)
                {
                    if (aData.Length > 5)
                    {
                        uint fixedPrice = (uint)aData[2] << 24 | (uint)aData[3] << 16 | (uint)aData[4] << 8 | aData[5];
                        this.SetForcedTariff(InvalidMeterTimetableClass, fixedPrice);
                        return true;
                    }
                }
                else
                {
                    this.SetForcedTariff(tariff, uint.MaxValue);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A tariff query is needed only once per reset, without a fixed price, while the MDT is
        /// busy and when the configuration asks for it.
        /// </summary>
        public bool IsTariffQueryRequired()
        {
            return this.iTariffQueryRequired && this.iFixedPrice == uint.MaxValue && MdtStatus.Instance.Busy
                   && Configuration.Current.Meter.QueryTariff;
        }

        public void OnTariffQueryComplete()
        {
            this.iTariffQueryRequired = false;
        }

        /// <summary>
        /// Two-byte request with a response-length byte of 0: 2 when the class is known, 3 (class
        /// plus timetable) while it is still 255.
        /// </summary>
        public byte[] BuildRequestClassAndTimetableMessage()
        {
            MeterDataRequest request = MeterDataRequest.Timetable;
            byte responseMaxLength = 0;

            if (this.iTimetableClass == InvalidMeterTimetableClass)
            {
                request |= MeterDataRequest.Class;
            }

            return new byte[2] { (byte)request, responseMaxLength };
        }

        /// <summary>
        /// Requires a timetable, because WantedTariffId is read from it without a check.
        /// </summary>
        public byte[] BuildRequestTariffMessage()
        {
            return this.BuildRequestTariffMessage(this.iMeterTimetable.WantedTariffId);
        }

        /// <summary>
        /// Falls back to a class/timetable request until a timetable exists. Then it walks the used
        /// tariff ids from the saved cursor, skipping any already held. It returns null once the
        /// timetable reports 255. The cursor ends just past the id requested, so repeated calls ask
        /// for each missing tariff in turn.
        /// </summary>
        public byte[] BuildRequestNextTariffMessage()
        {
            if (!this.TimetableReceived)
            {
                return this.BuildRequestClassAndTimetableMessage();
            }

            byte nextTariffId;
            do
            {
                nextTariffId = this.iMeterTimetable.GetUsedTariffId(this.iNextTariffRequestIndex);
                if (InvalidMeterTimetableClass == nextTariffId)
                {
                    return null;
                }
                else
                {
                    this.iNextTariffRequestIndex++;
                }
            }
            while (this.HaveTariff(nextTariffId));

            return this.BuildRequestTariffMessage(nextTariffId);
        }

        public byte[] BuildHiredMessage()
        {
            return this.BuildTariffData();
        }

        /// <summary>
        /// Fare, distance, waiting minutes and extras are the same values the displays and receipt
        /// use, together with the BuildTariffData bytes; null with no meter logic.
        /// </summary>
        public byte[] BuildFareMessage()
        {
            if (null != this.iMeterLogic)
            {
                int fare = (int)this.AdjustedFare;
                int distance = this.DistanceTenths;
                int waitingTime = this.WaitingTimeMinutes;
                int extras = (int)this.Extras;
                byte[] totals = new byte[] { 0x30, 0x30, 0x30, 0x30, 0x30, 0 };
                byte[] handoffData = this.BuildTariffData();

                return ExternalMeterCommand.BuildFareMessage(
                    fare,
                    distance,
                    waitingTime,
                    extras,
                    totals,
                    handoffData);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// A Distance flag is dropped when the formatted distance text is unchanged, so changes too
        /// small to show are neither logged nor reported. Any remaining flag logs the total
        /// distance, plus the waiting state when Waiting is set, and raises MeterDisplayChanged.
        /// Returns whether anything was reported.
        /// </summary>
        internal bool OnMeterDisplayChanged(MeterChangeFlags aFlags)
        {
            if ((aFlags & MeterChangeFlags.Distance) != 0)
            {
                string display = this.BuildDistanceDisplayString(this.iMeterLogic.TotalDistance);
                if (display != this.iDistanceDisplay)
                {
                    this.iDistanceDisplay = display;
                    this.iReceiptPrinted = false;
                }
                else
                {
                    aFlags &= ~MeterChangeFlags.Distance;
                }
            }

            if (aFlags != 0)
            {
                int now = Environment.TickCount;
                // Distance is logged for every reported change, not only distance ones, so
                // recovery always has the latest total.
                this.iJourneyLog.WriteEntry(new JourneyLogEntry(JourneyLogEntry.Tag.Distance, now, this.iMeterLogic.TotalDistance));
                if ((aFlags & MeterChangeFlags.Waiting) != 0)
                {
                    this.iJourneyLog.WriteEntry(new JourneyLogEntry(JourneyLogEntry.Tag.Waiting, now, this.iMeterLogic.Waiting));
                }
                if ((aFlags & MeterChangeFlags.Tariff) != 0)
                {
                    this.iReceiptPrinted = false;
                }

                if (null != this.MeterDisplayChanged)
                {
                    this.MeterDisplayChanged(aFlags);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Stops the timer first so no tick reaches the meter logic while it is being closed.
        /// </summary>
        void IDisposable.Dispose()
        {
            DisposeUtils.DisposeIfNotNull(ref iTimer);

            this.iSpeedometer = null;
            if (null != this.iMeterLogic)
            {
                this.iMeterLogic.Close();
                this.iMeterLogic = null;
            }

            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// GPS distance estimation runs only during a hire with a timetable loaded.
        /// </summary>
        bool IGpsEstimatedDistance.IsEnabled()
        {
            return this.MeterOn && this.TimetableReceived;
        }

        /// <summary>
        /// Zero is returned when the current tariff has not been received.
        /// </summary>
        ushort IGpsEstimatedDistance.NoGpsSpeed()
        {
            Tariff tariff = this.Tariff;
            if (null != tariff)
            {
                return tariff.NoGpsSpeed;
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// Three bytes: the Tariff flag (4), a response-length byte of 1, and the wanted tariff id.
        /// </summary>
        private byte[] BuildRequestTariffMessage(byte aTariffId)
        {
            MeterDataRequest request = MeterDataRequest.Tariff;
            byte responseMaxLength = 1;

            return new byte[3] { (byte)request, responseMaxLength, aTariffId };
        }

        /// <summary>
        /// Encodes how the current tariff was chosen. With a fixed price: type 3, the current id
        /// and the shifted price as an 8-byte ulong, 10 bytes in all. With a forced tariff: type 2,
        /// the current id and the forced id. Otherwise: type 1 and the current id. Returns null
        /// with no timetable.
        /// </summary>
        private byte[] BuildTariffData()
        {
            if (null != this.iMeterTimetable)
            {
                using (var byteStream = new MemoryStream())
                {
                    using (var byteWriter = new BinaryWriter(byteStream))
                    {
                        if (this.iFixedPrice != uint.MaxValue)
                        {
                            byteWriter.Write((byte)3);
                            byteWriter.Write(this.iMeterTimetable.CurrentTariffId);
                            byteWriter.Write(this.ShiftFare(this.iFixedPrice));
                        }
                        else if (this.iForcedTariff != InvalidMeterTimetableClass)
                        {
                            byteWriter.Write((byte)2);
                            byteWriter.Write(this.iMeterTimetable.CurrentTariffId);
                            byteWriter.Write(this.iForcedTariff);
                        }
                        else
                        {
                            byteWriter.Write((byte)1);
                            byteWriter.Write(this.iMeterTimetable.CurrentTariffId);
                        }

                        return byteStream.ToArray();
                    }
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The saved bytes are the slice copied in HandleMeterTimetableMessage, so they are parsed
        /// directly with no message header to skip. An invalid timetable aborts the whole recovery.
        /// </summary>
        private void RecoverTimetable()
        {
            byte[] timetableData = this.iJourneyLog.LoadTimetable(this.iTimetableClass);
            using (var byteStream = new MemoryStream(timetableData))
            {
                using (var byteReader = new BinaryReader(byteStream))
                {
                    TariffTimetable timetable = TariffTimetable.Create(
                        this.iTimetableClass,
                        byteReader,
                        Locale.Current.Encoding,
                        this.GetForcedTariff(),
                        OpSystem.Current.GetSystemTime());
                    if (null == timetable)
                    {
                        throw new Exception("Recovered timetable was invalid");
                    }
                    timetable.RawData = timetableData;

                    this.iMeterTimetable = timetable;

                    this.CreateMeterLogic();

                    this.iDistanceDisplay = this.BuildDistanceDisplayString(0);
                }
            }
        }

        /// <summary>
        /// Does nothing when the tariff is already held. A loaded tariff must carry the requested
        /// id, or the recovery is abandoned.
        /// </summary>
        private void RecoverTariff(byte aId)
        {
            if (!this.HaveTariff(aId))
            {
                byte[] tariffData = this.iJourneyLog.LoadTariff(aId);
                if (254 == aId)
                {
                    this.UpdateFixedPriceTariffData(tariffData);
                }
                Tariff tariff = new Tariff(tariffData, Locale.Current.Encoding);
                if (tariff.Id != aId)
                {
                    throw new Exception("Recovered tariff has wrong ID");
                }
                this.StoreTariff(tariff);
            }
        }

        /// <summary>
        /// Closes any previous logic before making a new one, so only one MeterLogic is ever live.
        /// The timetable's class and CRC are reported to diagnostics. A null timetable is passed
        /// through to MeterLogic.Create as is.
        /// </summary>
        private void CreateMeterLogic()
        {
            if (null != this.iMeterLogic)
            {
                this.iMeterLogic.Close();
                this.iMeterLogic = null;
            }

            if (null != this.iMeterTimetable)
            {
                TaxiDataSource.Current.MeterDiagnostics.UpdateClass(
                    this.iMeterTimetable.MeterClass,
                    this.iMeterTimetable.Crc);
            }

            MeterConfig config = new MeterConfig(
                Configuration.Current.Meter.ChargeDistanceWhenStopped,
                Configuration.Current.Meter.ManualWaitingTime);

            this.iMeterLogic = MeterLogic.Create(
                this.iMeterTimetable,
                config,
                this.iMetrologyClient,
                this.iSpeedometer);

            // Roof light on when new meter logic is created (G4-415)
            if (null != this.iMeterLogic)
            {
                this.SetRoofLightOn();
            }
        }

        /// <summary>
        /// Logged so recovery can replay pauses and resumes at their original tick times.
        /// </summary>
        private void SetMeterCharging(bool aCharging)
        {
            this.iMeterLogic.SetCharging(aCharging);
            this.iJourneyLog.WriteEntry(new JourneyLogEntry(JourneyLogEntry.Tag.Charging, Environment.TickCount, aCharging));
        }

        /// <summary>
        /// Needs a timetable; the timetable decides whether distance is hidden or shown in tenths.
        /// </summary>
        private string BuildDistanceDisplayString(ulong aDistance)
        {
            if (this.iMeterTimetable.DistanceDisplay == TariffTimetable.DistanceDisplays.None)
            {
                return string.Empty;
            }
            else
            {
                bool tenths = this.iMeterTimetable.DistanceDisplay == TariffTimetable.DistanceDisplays.Tenths;
                return Locale.Current.ToDistanceString(aDistance, tenths);
            }
        }

        private bool HaveTariff(byte aTariffId)
        {
            foreach (Tariff tariff in this.iTariffList)
            {
                if (tariff.Id == aTariffId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when the tariff is new or its bytes differ from the held copy; callers use
        /// that to decide whether to save and log it. Identical data leaves the list unchanged and
        /// returns false.
        /// </summary>
        private bool StoreTariff(Tariff aTariff)
        {
            for (int index = 0; index < this.iTariffList.Count; index++)
            {
                if (this.iTariffList[index].Id == aTariff.Id)
                {
                    if (!GpcBuffer.Equal(aTariff.RawData, this.iTariffList[index].RawData))
                    {
                        this.iTariffList[index] = aTariff;
                        this.UpdateDiagnosticsTariff(aTariff);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            this.iTariffList.Add(aTariff);
            this.UpdateDiagnosticsTariff(aTariff);
            return true;
        }

        /// <summary>
        /// Tariff 254 is left out of diagnostics because it is built locally for fixed prices.
        /// </summary>
        private void UpdateDiagnosticsTariff(Tariff aTariff)
        {
            if (254 != aTariff.Id)
            {
                TaxiDataSource.Current.MeterDiagnostics.UpdateTariff(aTariff.Id, aTariff.Name, aTariff.Crc);
            }
        }

        private Tariff GetTariff(byte aTariffId)
        {
            foreach (Tariff tariff in this.iTariffList)
            {
                if (tariff.Id == aTariffId)
                {
                    return tariff;
                }
            }

            return null;
        }

        /// <summary>
        /// Called on every 500 ms tick, but does its work once per minute value. It switches to the
        /// timetable's time-driven tariff only when that differs from the current one, the current
        /// one is not a manual choice and nothing is forced.
        /// </summary>
        private void CheckTimetableForTariffChange()
        {
            DateTime now = OpSystem.Current.GetSystemTime();

            int minute = now.Minute;
            if (minute != this.iTimetableCheckMinute)
            {
                this.iTimetableCheckMinute = minute;
                this.iMeterTimetable.RefreshTimetableTariff(now);
                if (this.iMeterTimetable.TimetableTariffId != this.iMeterTimetable.CurrentTariffId
                    && !this.iMeterTimetable.IsManualTariff
                    && this.GetForcedTariff() == InvalidMeterTimetableClass)
                {
                    this.TryToChangeTariff(this.iMeterTimetable.TimetableTariffId);
                }
            }
        }

        /// <summary>
        /// With the meter off, the tariff is simply selected. When hired and the tariff is held,
        /// the meter logic decides. When hired and it is missing, a request is sent and the id
        /// recorded as wanted, and HandleMeterTariffMessage finishes the change later.
        /// </summary>
        private void TryToChangeTariff(byte aTariffId)
        {
            bool itSucceeded = false;
            if (this.MeterOn)
            {
                if (this.HaveTariff(aTariffId))
                {
                    itSucceeded = this.ChangeTariffWhileHired(aTariffId);
                }
                else
                {
                    byte[] changeMessage = this.BuildRequestTariffMessage(aTariffId);
                    TaxiDataSource.Current.TransmitMessage(
                        Zaltelio.Parameters.Globals.MobileToBaseMessage.MeterRequest,
                        true,
                        false,
                        changeMessage,
                        Configuration.Current.AckRetry.MessageRetries,
                        Zaltelio.Parameters.MessageSource.Default);
                    this.iMeterTimetable.WantedTariffId = aTariffId;
                }
            }
            else
            {
                itSucceeded = true;
            }

            if (itSucceeded)
            {
                this.SelectTariff(aTariffId);
            }
        }

        /// <summary>
        /// The journey log gets a Tariff entry only when the meter logic accepts the change, so
        /// recovery replays accepted changes only.
        /// </summary>
        private bool ChangeTariffWhileHired(byte aTariffId)
        {
            if (null != this.iMeterLogic && this.iMeterLogic.ChangeTariffWhileHired(this.GetTariff(aTariffId)))
            {
                this.iJourneyLog.WriteEntry(new JourneyLogEntry(JourneyLogEntry.Tag.Tariff, Environment.TickCount, aTariffId));
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Selects in the timetable and tells listeners; the internal walks in the name methods
        /// bypass this to avoid events.
        /// </summary>
        private void SelectTariff(byte aTariffId)
        {
            this.iMeterTimetable.SelectTariff(aTariffId);
            if (null != this.MeterTimetableChanged)
            {
                this.MeterTimetableChanged();
            }
        }

        /// <summary>
        /// A fixed price and a forced tariff exclude each other; tariff 254 is rebuilt with the new
        /// price.
        /// </summary>
        private void SetFixedPrice(uint aFixedPrice)
        {
            this.iFixedPrice = aFixedPrice;
            this.iForcedTariff = InvalidMeterTimetableClass;
            this.UpdateFixedPriceTariff();
        }

        /// <summary>
        /// Starts from the stored tariff 254 when there is one. Otherwise a new 72-byte record is
        /// built with id 254 and the listed fields set to 1 or 255. Only a newly built record is
        /// saved to the journey log; an existing one is just refreshed in the tariff list.
        /// </summary>
        private void UpdateFixedPriceTariff()
        {
            const byte idOffset = 0;
            const byte descType = 4;
            const byte currentState = 8;
            const byte offState = 9;
            const byte voidState = 10;
            const byte chargeState = 11;
            const byte freeState = 12;
            const byte busyState = 13;
            const byte poStateFree = 14;
            const byte poStateBusy = 15;
            const byte extrasOffset = 20;
            const byte extrasInterval = 21;

            byte[] newTariffData = new byte[72];
            bool timetableIsNew = false;

            Tariff oldTariff = this.GetTariff(254);
            if (null != oldTariff)
            {
                Buffer.BlockCopy(oldTariff.RawData, 0, newTariffData, 0, 72);
            }
            else
            {
                // Nothing is built without a timetable, or when the timetable itself already
                // provides tariff 254.
                if (null == this.iMeterTimetable || this.iMeterTimetable.IsTariffAvailable(254))
                {
                    return;
                }

                newTariffData[idOffset] = 254;
                newTariffData[descType] = 1;
                newTariffData[currentState] = 255;
                newTariffData[offState] = 255;
                newTariffData[voidState] = 255;
                newTariffData[chargeState] = 255;
                newTariffData[freeState] = 255;
                newTariffData[busyState] = 255;
                newTariffData[poStateFree] = 255;
                newTariffData[poStateBusy] = 255;
                newTariffData[extrasOffset] = 255;
                newTariffData[extrasInterval] = 255;

                timetableIsNew = true;
            }

            this.UpdateFixedPriceTariffData(newTariffData);

            Tariff tariff = new Tariff(newTariffData, Locale.Current.Encoding);
            this.StoreTariff(tariff);
            if (timetableIsNew)
            {
                this.iJourneyLog.SaveTariff(tariff.Id, tariff.RawData);
            }
        }

        /// <summary>
        /// Writes the fixed price into the four bytes at offset 16 in the order bits 16–23, 24–31,
        /// 0–7, 8–15. For example 1234 (0x000004D2) becomes 00 00 D2 04.
        /// </summary>
        private void UpdateFixedPriceTariffData(byte[] aData)
        {
            const byte fixedPriceOffset = 16;

            aData[fixedPriceOffset + 0] = (byte)(this.iFixedPrice >> 16);
            aData[fixedPriceOffset + 1] = (byte)(this.iFixedPrice >> 24);
            aData[fixedPriceOffset + 2] = (byte)(this.iFixedPrice >> 0);
            aData[fixedPriceOffset + 3] = (byte)(this.iFixedPrice >> 8);
        }

        /// <summary>
        /// While a fixed price is set, the forced tariff is reported as 254, the built fixed-price
        /// tariff.
        /// </summary>
        private byte GetForcedTariff()
        {
            if (this.iFixedPrice != uint.MaxValue)
            {
                return 254;
            }
            else
            {
                return this.iForcedTariff;
            }
        }

        /// <summary>
        /// Polarity decides the level: ActiveHigh drives true for on, otherwise false;
        /// SetRoofLightOff uses the opposite.
        /// </summary>
        private void SetRoofLightOn()
        {
            this.SetRoofLight(Configuration.Current.Meter.MeterRoofLightPolarity == MeterRoofLightPolarity.ActiveHigh);
        }

        private void SetRoofLightOff()
        {
            this.SetRoofLight(
                Configuration.Current.Meter.MeterRoofLightPolarity != MeterRoofLightPolarity.ActiveHigh);
        }

        /// <summary>
        /// The radio's DTR line follows aSet directly, while both hardware outputs receive the
        /// inverted value. Any other output setting does nothing.
        /// </summary>
        private void SetRoofLight(bool aSet)
        {
            switch (Configuration.Current.Meter.MeterRoofLightOutput)
            {
            case MeterRoofLightOutput.RadioSerialPortDtr:
                MySerialPort radio = Device.Current.RadioSerialPort;
                if (null != radio)
                {
                    radio.SetDtr(aSet ? 1 : 0);
                }
                break;

            case MeterRoofLightOutput.ZeusMinos:
                Device.Current.HardwareInputMonitor.SetRoofLight(!aSet);
                break;

            case MeterRoofLightOutput.BtPia:
                BtPiaController.Instance.SetRoofLight(!aSet);
                break;
            }
        }


        /// <summary>
        /// Multiplies by 10 once per decimal shift step; with a shift of 2, 15 becomes 1500.
        /// </summary>
        private ulong ShiftFare(ulong aValue)
        {
            for (int i = Configuration.Current.Meter.FareDecimalShift; i > 0; i--)
            {
                aValue *= 10;
            }
            return aValue;
        }

        /// <summary>
        /// Inverse of ShiftFare, using integer division that truncates: with a shift of 2, 1599
        /// becomes 15.
        /// </summary>
        private uint UnshiftFare(uint aValue)
        {
            uint factor = 1;
            for (int i = Configuration.Current.Meter.FareDecimalShift; i > 0; i--)
            {
                factor *= 10;
            }
            return aValue / factor;
        }

        /// <summary>
        /// Example with a 10% surge and no rounding: fare 1000 and extras 200, both already
        /// shifted, give 1100 + 200 = 1300.
        /// </summary>
        private ulong GetResultingFare(ulong aFare, ulong aExtras)
        {
            ulong shifted = this.ShiftFare(aFare);
            return this.AddSurge(shifted) + this.ShiftFare(aExtras);
        }

        /// <summary>
        /// The fare is multiplied by 1 + percentage/100 and then rounded up to a multiple of
        /// iRoundUpTo when that is positive. A result of zero or below returns 0; for example a
        /// -150% surge gives a negative value and therefore 0.
        /// </summary>
        private ulong AddSurge(ulong aFare)
        {
            if (this.iSurgePercentage == 0f)
            {
                return aFare;
            }

            double surgedFare = aFare * (1.0 + this.iSurgePercentage / 100f);
            if (surgedFare > 0.0)
            {
                if (this.iRoundUpTo > 0)
                {
                    surgedFare = Math.Ceiling(surgedFare / this.iRoundUpTo) * this.iRoundUpTo;
                }
                return (ulong)surgedFare;
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// Does nothing without a speedometer. The meter logic only ticks while the meter is on,
        /// but the timetable tariff check runs whenever a timetable is loaded.
        /// </summary>
        private void OnTimerTick(object aSender, EventArgs aArgs)
        {
            if (null != this.iSpeedometer)
            {
                this.iSpeedometer.OnTick();

                if (this.MeterOn)
                {
                    this.iMeterLogic.OnTick();
                }

                if (null != this.iMeterTimetable)
                {
                    this.CheckTimetableForTariffChange();
                }
            }
        }
    }
}
