/*
 * Records communications events (transmissions, acknowledgements, pings, modem state, signal
 * strength) into hourly binary log files. A caller builds an Event subclass and passes it to
 * EventLogger.Log, which hands it to the configured initialiser and then queues it. A single
 * background thread drains the queue and passes each event to EventLogWriter. The writer
 * serialises each event through the virtual Write chain, where each subclass appends its fields
 * after its base's, and frames the bytes with a start byte and an XOR checksum. Log has no effect
 * until Open has run, and CategoryMap reduces message identifiers to the coarse categories stored
 * in some events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Zaltelio.Core.Threading;
using Zaltelio.Debug;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using Zaltelio.Storage;

namespace Zaltelio.Comms.EventLog
{
    /// <summary>
    /// Base record for every event. The constructor stamps the system time, the configured MdtId
    /// and the channel. Position and speed stay zero unless they are set through the write-only
    /// properties before Write runs.
    /// </summary>
    public class Event
    {
        /// <summary>
        /// Time origin for the four-byte timestamp; ConvertTime counts whole seconds from this
        /// instant.
        /// </summary>
        private static readonly DateTime iEpoch = new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
        private EventType iType;
        private DateTime iUtcTime;
        private ushort iMdtId;
        private int iLatitude;
        private int iLongitude;
        private byte iSpeedInKnots;
        private byte iChannel;

        /// <summary>
        /// The time is captured here at construction, not when the event is logged. That
        /// construction time is therefore what decides the timestamp and the hourly file
        /// EventLogWriter chooses.
        /// </summary>
        public Event(EventType aType, byte aChannel)
        {
            iType     = aType;
            iUtcTime  = OpSystem.Current.GetSystemTime();
            iMdtId    = Configuration.Current.Identity.MdtId;
            iChannel  = aChannel;
        }

        public DateTime UtcTime
        {
            get { return iUtcTime; }
        }

        public int Latitude
        {
            set { iLatitude = value; }
        }

        public int Longitude
        {
            set { iLongitude = value; }
        }

        public byte SpeedInKnots
        {
            set { iSpeedInKnots = value; }
        }

        /// <summary>
        /// Emits the 17-byte common header in this order: type (1), timestamp (4), MdtId (2),
        /// latitude (4), longitude (4), speed (1), channel (1). BinaryWriter writes multibyte
        /// values little-endian. Overrides call this first and append their own fields, so the
        /// header always leads the record.
        /// </summary>
        public virtual void Write(BinaryWriter aWriter)
        {
            aWriter.Write((byte)iType);
            aWriter.Write(ConvertTime(iUtcTime));
            aWriter.Write(iMdtId);
            aWriter.Write(iLatitude);
            aWriter.Write(iLongitude);
            aWriter.Write(iSpeedInKnots);
            aWriter.Write(iChannel);
        }

        /// <summary>
        /// Truncates to whole seconds since the epoch, and any time at or before the epoch becomes
        /// 0. Example: 1 minute 30.7 seconds after the epoch gives 90.
        /// </summary>
        private uint ConvertTime(DateTime aUtcTime)
        {
            if (aUtcTime > iEpoch)
            {
                return (uint)((aUtcTime - iEpoch).TotalSeconds);
            }
            return 0U;
        }
    }

    /// <summary>
    /// Adds the attempt number (1 byte) and a two-byte length after the header, giving 20 bytes
    /// before any subclass fields.
    /// </summary>
    public class SystemEventBase : Event
    {
        private byte iAttempt;
        private ushort iLength;

        public SystemEventBase(EventType aType, byte aChannel, byte aAttempt, ushort aLength)
            : base(aType, aChannel)
        {
            iAttempt  = aAttempt;
            iLength   = aLength;
        }

        public override void Write(BinaryWriter aWriter)
        {
            base.Write(aWriter);
            aWriter.Write(iAttempt);
            aWriter.Write(iLength);
        }
    }

    public class SystemAckEvent : SystemEventBase
    {
        private int iRTT;

        public SystemAckEvent(byte aChannel, byte aAttempt, ushort aLength, int aRTT)
            : base(EventType.SystemAck, aChannel, aAttempt, aLength)
        {
            iRTT = aRTT;
        }

        /// <summary>
        /// Appends the round-trip time as a four-byte int, so the record is 24 bytes.
        /// </summary>
        public override void Write(BinaryWriter aWriter)
        {
            base.Write(aWriter);
            aWriter.Write(iRTT);
        }
    }

    public class SystemNakEvent : SystemEventBase
    {
        /// <summary>
        /// Carries only the SystemEventBase fields, so its record is 20 bytes.
        /// </summary>
        public SystemNakEvent(byte aChannel, byte aAttempt, ushort aLength)
            : base(EventType.SystemNak, aChannel, aAttempt, aLength)
        {
        }
    }

    public class SystemTxEvent : SystemEventBase
    {
        private SystemMessageCategory iCategory;

        public SystemTxEvent(byte aChannel, byte aAttempt, ushort aLength, SystemMessageCategory aCategory)
            : base(EventType.SystemTx, aChannel, aAttempt, aLength)
        {
            iCategory = aCategory;
        }

        /// <summary>
        /// Only the low byte of the category is written, giving a 21-byte record.
        /// </summary>
        public override void Write(BinaryWriter aWriter)
        {
            base.Write(aWriter);
            aWriter.Write((byte)iCategory);
        }
    }

    /// <summary>
    /// Derives from Event directly, so it has no attempt field. The length and then the category
    /// follow the header, for 20 bytes in all.
    /// </summary>
    public class SystemRxEvent : Event
    {
        private ushort iLength;
        private SystemMessageCategory iCategory;

        public SystemRxEvent(byte aChannel, ushort aLength, SystemMessageCategory aCategory)
            : base(EventType.SystemRx, aChannel)
        {
            iLength   = aLength;
            iCategory = aCategory;
        }

        public override void Write(BinaryWriter aWriter)
        {
            base.Write(aWriter);
            aWriter.Write(iLength);
            aWriter.Write((byte)iCategory);
        }
    }

    public class PingAckEvent : Event
    {
        private int iRTT;

        public PingAckEvent(byte aChannel, int aRTT)
            : base(EventType.PingAck, aChannel)
        {
            iRTT = aRTT;
        }

        /// <summary>
        /// Appends the round-trip time as a four-byte int, giving 21 bytes.
        /// </summary>
        public override void Write(BinaryWriter aWriter)
        {
            base.Write(aWriter);
            aWriter.Write(iRTT);
        }
    }

    /// <summary>
    /// Header-only record of 17 bytes.
    /// </summary>
    public class PingNakEvent : Event
    {
        public PingNakEvent(byte aChannel)
            : base(EventType.PingNak, aChannel)
        {
        }
    }

    /// <summary>
    /// Header-only record of 17 bytes.
    /// </summary>
    public class PingTxEvent : Event
    {
        public PingTxEvent(byte aChannel)
            : base(EventType.PingTx, aChannel)
        {
        }
    }

    public class ModemStateChangeEvent : Event
    {
        private byte iNewState;

        public ModemStateChangeEvent(byte aChannel, byte aNewState)
            : base(EventType.ModemStateChange, aChannel)
        {
            iNewState   = aNewState;
        }

        /// <summary>
        /// Appends the new state byte, giving 18 bytes.
        /// </summary>
        public override void Write(BinaryWriter aWriter)
        {
            base.Write(aWriter);
            aWriter.Write(iNewState);
        }
    }

    public class SignalStrengthEvent : Event
    {
        private byte   iRssi;
        private byte   iRegistration;
        private byte   iNetworkType;
        private byte[] iOperator;

        public SignalStrengthEvent(byte aChannel, byte aRssi, byte aRegistration, byte aNetworkType, string aOperator)
            : base(EventType.SignalStrength, aChannel)
        {
            iRssi         = aRssi;
            iRegistration = aRegistration;
            iNetworkType  = aNetworkType;
            // ASCII encoding turns any character outside that range into a '?' byte.
            iOperator     = System.Text.Encoding.ASCII.GetBytes(aOperator);
        }

        public override void Write(BinaryWriter aWriter)
        {
            base.Write(aWriter);
            aWriter.Write(iRssi);
            aWriter.Write(iRegistration);
            aWriter.Write(iNetworkType);
            // The operator name is written as exactly six bytes: shorter names are zero-padded and
            // longer ones are cut off, so the record is always 26 bytes. Example: a
            // three-character name gives its three bytes followed by three zeros.
            for (int i = 0; i < 6; i++)
            {
                byte b = 0;
                if (i < iOperator.Length)
                {
                    b = iOperator[i];
                }
                aWriter.Write(b);
            }
        }
    }

    /// <summary>
    /// Queue between any number of logging threads and one writer thread. iLock guards the queue,
    /// and iEvent wakes the writer thread.
    /// </summary>
    public class EventLogger
    {
        /// <summary>
        /// Shared instance. The public constructor still allows separate loggers, each with its own
        /// thread and writer.
        /// </summary>
        public static EventLogger Instance = new EventLogger();

        /// <summary>
        /// An event that arrives while 100 are already queued is dropped without notice, which
        /// bounds memory if the writer falls behind.
        /// </summary>
        private const int KQueueLimit = 100;
        private object iLock = new object();
        private Queue<Event> iQueue = new Queue<Event>();
        /// <summary>
        /// Auto-reset, so several Set calls made before the thread wakes collapse into a single
        /// wake-up. That is why ThreadLoop empties the whole queue each time it wakes.
        /// </summary>
        private AutoResetEvent iEvent = new AutoResetEvent(false);
        private IEventInitialiser iInitialiser;
        private EventLogWriter iWriter;
        private ZaltelioThread iThread;
        private bool iRun;

        public EventLogger()
        {
        }

        /// <summary>
        /// Does nothing if a thread already exists, so a second Open keeps the first root directory
        /// and initialiser. The writer opens its first hourly file here, on the caller's thread.
        /// </summary>
        public void Open(string aRootDir, IEventInitialiser aInitialiser)
        {
            if (iThread == null)
            {
                iInitialiser = aInitialiser;
                iWriter      = new EventLogWriter(aRootDir, OpSystem.Current.GetSystemTime());
                iRun         = true;
                iThread      = new ZaltelioThread("EventLogger", ThreadLoop);
                iThread.Start();
            }
        }

        /// <summary>
        /// Only requests a stop: it clears iRun so that new Log calls are ignored, and wakes the
        /// thread so it can leave its loop and close the writer. It does not wait for that to
        /// happen.
        /// </summary>
        public void Close()
        {
            if (iThread != null)
            {
                iRun = false;
                iEvent.Set();
            }
        }

        /// <summary>
        /// Blocks until the thread has exited and closed the writer. Clearing iThread afterwards
        /// lets a later Open start a fresh thread.
        /// </summary>
        public void WaitUntilStopped()
        {
            if (iThread != null)
            {
                Close();
                iThread.Join();
                iThread = null;
            }
        }

        public void Log(Event aEvent)
        {
            if (iRun)
            {
                // Runs on the caller's thread before the lock is taken, so other loggers never
                // wait on the initialiser.
                iInitialiser.Initialise(aEvent);

                lock (iLock)
                {
                    if (iQueue.Count < KQueueLimit)
                    {
                        iQueue.Enqueue(aEvent);
                    }
                }

                // Signalled even when the event was dropped; the thread then drains whatever is
                // queued.
                iEvent.Set();
            }
        }

        /// <summary>
        /// After each signal, dequeues one event at a time under the lock and writes it with the
        /// lock released, so Log callers are never held up by file I/O. The writer is closed once
        /// the loop ends.
        /// </summary>
        private void ThreadLoop()
        {
            while (iRun)
            {
                iEvent.WaitOne();

                for (;;)
                {
                    Event iEvt;

                    lock (iLock)
                    {
                        // An empty queue ends this drain and returns the thread to the wait.
                        if (iQueue.Count == 0)
                        {
                            break;
                        }

                        iEvt = iQueue.Dequeue();
                    }

                    iWriter.Add(iEvt);
                }
            }

            if (iWriter != null)
            {
                iWriter.Close();
                iWriter = null;
            }
        }
    }

    #region EventLogWriter

    /// <summary>
    /// Writes framed event records to one file per hour in a Zaltelio subdirectory of the root,
    /// pruning old files. Its own lock serialises Add and Close across threads.
    /// </summary>
    class EventLogWriter
    {
        private const int KMaxLogsToKeep = 120;
        private const byte SOH = 1;

        private string     iDirectory;
        private FileStream iStream;
        private object     iLock = new object();
        /// <summary>
        /// Hour of the open file, or -1 before the first open. Add compares each event's hour with
        /// it to decide when to switch files.
        /// </summary>
        private int        iHour = -1;

        public EventLogWriter(string aRootDir, DateTime aDate)
        {
            iDirectory = aRootDir + Path.DirectorySeparatorChar + "Zaltelio";
            DoOpen(aDate);
        }

        /// <summary>
        /// Flushes before closing. After this, Add discards events because no stream is open.
        /// </summary>
        public void Close()
        {
            lock (iLock)
            {
                if (iStream != null)
                {
                    Flush();
                    iStream.Close();
                    iStream = null;
                }
            }
        }

        /// <summary>
        /// When the event's hour differs from the open file's, closes that file and opens the one
        /// for the event's hour. The nested Close call takes iLock again, which works because C#
        /// locks are re-entrant. Append mode means returning to an earlier hour adds to that hour's
        /// existing file. With no file open the event is discarded, and write exceptions are caught
        /// so they do not reach the logger thread.
        /// </summary>
        public void Add(Event aEvent)
        {
            lock (iLock)
            {
                if (iStream != null)
                {
                    if (aEvent.UtcTime.Hour != iHour)
                    {
                        Close();
                        DoOpen(aEvent.UtcTime);
                    }

                    try
                    {
                        if (iStream != null)
                        {
                            Write(aEvent);
                        }
                    }
                    catch (Exception e)
                    {
                        string s = e.Message;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the directory if needed, prunes old logs, then opens the file for aDate's hour.
        /// Any exception is caught, leaving iStream and iHour as they were before the call.
        /// </summary>
        private void DoOpen(DateTime aDate)
        {
            try
            {
                if (!Directory.Exists(iDirectory))
                {
                    Directory.CreateDirectory(iDirectory);
                }

                // Retention example: with 125 .cel files, n is 5, and the five names that sort
                // first are deleted. The zero-padded date and hour in names made here make
                // alphabetical order chronological. Pruning runs before the new file is created,
                // so 121 files can exist afterwards.
                string[] list = Directory.GetFiles(iDirectory, "*.cel");
                int n = list.Length - KMaxLogsToKeep;
                if (n > 0)
                {
                    Array.Sort(list);
                    for (int i = 0; i < n; i++)
                    {
                        PersistentStorage.Delete(list[i]);
                    }
                }

                // Name pattern is CommsEvent-YYYYMMDD-HH.cel: a four-digit year, then two-digit
                // month, day and hour, all taken from aDate.
                string s = iDirectory + Path.DirectorySeparatorChar + string.Format("CommsEvent-{0:D4}{1:D2}{2:D2}-{3:D2}.cel", aDate.Year, aDate.Month, aDate.Day, aDate.Hour);
                // Append mode continues an existing file for the same hour instead of truncating
                // it.
                iStream  = File.Open(s, FileMode.Append, FileAccess.Write);
                iHour    = aDate.Hour;
            }
            catch (Exception e)
            {
                string s = e.Message;
            }
        }

        private void Flush()
        {
            try
            {
                iStream.Flush();
            }
            catch (Exception e)
            {
                string s = e.Message;
            }
        }

        /// <summary>
        /// Serialises the event into memory first so the checksum covers exactly its bytes. It then
        /// writes SOH, the payload, and a one-byte XOR of all payload bytes; no length is stored.
        /// Example: payload bytes 0x05 0x03 0x0C give checksum 0x0A.
        /// </summary>
        private void Write(Event aEvent)
        {
            using (MemoryStream iMStream = new MemoryStream())
            {
                using (BinaryWriter iWriter = new BinaryWriter(iMStream))
                {
                    aEvent.Write(iWriter);
                }

                // Disposing the BinaryWriter also closed the MemoryStream, but ToArray still
                // returns the contents after close.
                var iData = iMStream.ToArray();
                byte iChk = 0;
                foreach (var b in iData)
                {
                    iChk ^= b;
                }

                iStream.WriteByte(SOH);
                iStream.Write(iData, 0, iData.Length);
                iStream.WriteByte(iChk);
            }
        }
    }

    #endregion

    /// <summary>
    /// Maps message identifiers to the SystemMessageCategory values stored in Tx and Rx events. Any
    /// identifier not listed maps to Other.
    /// </summary>
    public class CategoryMap
    {
        public static SystemMessageCategory FromTx(global::Comms.TransmitMessage aMessage)
        {
            switch (aMessage.MessageId)
            {
                case Globals.MobileToBaseMessage.RrpResponse:
                case Globals.MobileToBaseMessage.RrpUpdateResponse:
                    return SystemMessageCategory.RRP;
                case Globals.MobileToBaseMessage.DriverMessage:
                    return SystemMessageCategory.Message;
                case Globals.MobileToBaseMessage.FormResponse_0x67:
                case Globals.MobileToBaseMessage.FormResponse_0x68:
                    return SystemMessageCategory.Form;
                case Globals.MobileToBaseMessage.AutoPlot:
                    return SystemMessageCategory.Autoplot;
                case Globals.MobileToBaseMessage.AutoPlotInvalid:
                    return SystemMessageCategory.AutoplotInvalid;
                case Globals.MobileToBaseMessage.Fare:
                case Globals.MobileToBaseMessage.Meter:
                case Globals.MobileToBaseMessage.ExternalMeter:
                case Globals.MobileToBaseMessage.ExternalMeterDataOn:
                case Globals.MobileToBaseMessage.MeterQueryTariff:
                case Globals.MobileToBaseMessage.ChangeTariffAck:
                case Globals.MobileToBaseMessage.MeterRequest:
                    return SystemMessageCategory.Meter;
                case Globals.MobileToBaseMessage.RejectJob:
                case Globals.MobileToBaseMessage.SelectDestination:
                    return SystemMessageCategory.Job;
                case Globals.MobileToBaseMessage.Gps:
                    return SystemMessageCategory.Locate;
                case Globals.MobileToBaseMessage.ActivationRequest:
                    return SystemMessageCategory.Activation;
                case Globals.MobileToBaseMessage.ChipAndPinTransaction:
                case Globals.MobileToBaseMessage.ChipAndPinRequest:
                case Globals.MobileToBaseMessage.LoyaltyCard:
                case Globals.MobileToBaseMessage.CreditCard:
                    return SystemMessageCategory.Swipe;
                case Globals.MobileToBaseMessage.Bid:
                case Globals.MobileToBaseMessage.BidJobListResponse:
                    return SystemMessageCategory.Bid;
                case Globals.MobileToBaseMessage.ChannelChange:
                    return SystemMessageCategory.ChannelChange;
            }

            // Commands (compressed or with a plot)
            if (aMessage.MessageId == Globals.MobileToBaseMessage.CommandPlot ||
                (aMessage.MessageId >= Globals.MobileToBaseMessage.CompressedCommandFirst &&
                 aMessage.MessageId <= Globals.MobileToBaseMessage.CompressedCommandLast))
            {
                // Covers CommandPlot and the compressed command range, whose bounds are inclusive.
                // Commands from the Panic source are logged as Emergency; all others as
                // CommandOrPlot.
                if (aMessage.Source == MessageSource.Panic)
                {
                    return SystemMessageCategory.Emergency;
                }
                return SystemMessageCategory.CommandOrPlot;
            }
            return SystemMessageCategory.Other;
        }

        /// <summary>
        /// Takes the message type from the first byte of the packet data, so the packet must carry
        /// at least one byte. A byte with no matching case yields Other.
        /// </summary>
        public static SystemMessageCategory FromRx(global::Comms.Packet aPacket)
        {
            switch ((Globals.BaseToMobileMessage)aPacket.data[0])
            {
                case Globals.BaseToMobileMessage.Job:
                    return SystemMessageCategory.Job;
                case Globals.BaseToMobileMessage.UrgentMessage:
                case Globals.BaseToMobileMessage.UserMessage:
                case Globals.BaseToMobileMessage.UserMessageWithHashCode:
                case Globals.BaseToMobileMessage.DriverMessageUpdate:
                case Globals.BaseToMobileMessage.DriverMessageDelete:
                    return SystemMessageCategory.Message;
                case Globals.BaseToMobileMessage.GpsRequest:
                    return SystemMessageCategory.Locate;
                case Globals.BaseToMobileMessage.ZoneInfoLevel1Col1:
                case Globals.BaseToMobileMessage.ZoneInfoLevel1Col2:
                case Globals.BaseToMobileMessage.ZoneInfoLevel2Col1:
                case Globals.BaseToMobileMessage.ZoneInfoLevel2Col2:
                case Globals.BaseToMobileMessage.ZonePageUpdate:
                case Globals.BaseToMobileMessage.ZoneUpdateLongFormat:
                case Globals.BaseToMobileMessage.ZoneUpdateShortFormat:
                case Globals.BaseToMobileMessage.ZoneUpdateJobTypeFormat:
                case Globals.BaseToMobileMessage.QueuePositionUpdate:
                    return SystemMessageCategory.ZoneBroadcast;
                case Globals.BaseToMobileMessage.VoiceRequest:
                    return SystemMessageCategory.Voice;
                case Globals.BaseToMobileMessage.RrpRequest:
                case Globals.BaseToMobileMessage.RrpRequestNoResponse:
                case Globals.BaseToMobileMessage.RrpUpdateRequest:
                    return SystemMessageCategory.RRP;
                case Globals.BaseToMobileMessage.FormRequest_0x67:
                case Globals.BaseToMobileMessage.FormRequest_0x68:
                    return SystemMessageCategory.Form;
                case Globals.BaseToMobileMessage.LoggedOff:
                case Globals.BaseToMobileMessage.NewStatusBusy:
                case Globals.BaseToMobileMessage.NewStatusClear:
                case Globals.BaseToMobileMessage.CancelUserEnquiry:
                case Globals.BaseToMobileMessage.UserEnquiry:
                case Globals.BaseToMobileMessage.StatusBusy:
                case Globals.BaseToMobileMessage.StatusClear:
                case Globals.BaseToMobileMessage.StatusBusyNoPlot:
                case Globals.BaseToMobileMessage.StatusClearNoPlot:
                case Globals.BaseToMobileMessage.StatusHidden:
                case Globals.BaseToMobileMessage.ExtStatusBusy:
                case Globals.BaseToMobileMessage.ExtStatusClear:
                case Globals.BaseToMobileMessage.ExtStatusBusyNoPlot:
                case Globals.BaseToMobileMessage.ExtStatusClearNoPlot:
                case Globals.BaseToMobileMessage.Notification:
                case Globals.BaseToMobileMessage.ShortStatus:
                case Globals.BaseToMobileMessage.ShortStatusHighZone:
                    return SystemMessageCategory.Status;
                case Globals.BaseToMobileMessage.Emergency:
                    return SystemMessageCategory.Emergency;
                case Globals.BaseToMobileMessage.ActivationResponse:
                case Globals.BaseToMobileMessage.ActivationChallenge:
                case Globals.BaseToMobileMessage.ActivationSuccessCode:
                    return SystemMessageCategory.Activation;
                case Globals.BaseToMobileMessage.BidJobList:
                    return SystemMessageCategory.Bid;
                case Globals.BaseToMobileMessage.FareUpdate:
                case Globals.BaseToMobileMessage.ChangeTariff:
                case Globals.BaseToMobileMessage.MeterClass:
                case Globals.BaseToMobileMessage.EnableMeter:
                    return SystemMessageCategory.Meter;
                case Globals.BaseToMobileMessage.MeterTimetable:
                case Globals.BaseToMobileMessage.MeterTariff:
                    return SystemMessageCategory.TimetableOrTariff;
                case Globals.BaseToMobileMessage.ChipAndPinResponse:
                case Globals.BaseToMobileMessage.CC_CreditCardMessage:
                case Globals.BaseToMobileMessage.CD_CreditCardMessage:
                    return SystemMessageCategory.Swipe;
                case Globals.BaseToMobileMessage.StartUpInfo:
                    return SystemMessageCategory.Startup;
                case Globals.BaseToMobileMessage.MultiPacketMessage:
                    return SystemMessageCategory.MultiPacket;
            }
            return SystemMessageCategory.Other;
        }
    }
}
