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
    public class Event
    {
        private static readonly DateTime iEpoch = new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
        private EventType iType;
        private DateTime iUtcTime;
        private ushort iMdtId;
        private int iLatitude;
        private int iLongitude;
        private byte iSpeedInKnots;
        private byte iChannel;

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

        private uint ConvertTime(DateTime aUtcTime)
        {
            if (aUtcTime > iEpoch)
            {
                return (uint)((aUtcTime - iEpoch).TotalSeconds);
            }
            return 0U;
        }
    }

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

        public override void Write(BinaryWriter aWriter)
        {
            base.Write(aWriter);
            aWriter.Write(iRTT);
        }
    }

    public class SystemNakEvent : SystemEventBase
    {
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

        public override void Write(BinaryWriter aWriter)
        {
            base.Write(aWriter);
            aWriter.Write((byte)iCategory);
        }
    }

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

        public override void Write(BinaryWriter aWriter)
        {
            base.Write(aWriter);
            aWriter.Write(iRTT);
        }
    }

    public class PingNakEvent : Event
    {
        public PingNakEvent(byte aChannel)
            : base(EventType.PingNak, aChannel)
        {
        }
    }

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
            iOperator     = System.Text.Encoding.ASCII.GetBytes(aOperator);
        }

        public override void Write(BinaryWriter aWriter)
        {
            base.Write(aWriter);
            aWriter.Write(iRssi);
            aWriter.Write(iRegistration);
            aWriter.Write(iNetworkType);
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

    public class EventLogger
    {
        public static EventLogger Instance = new EventLogger();

        private const int KQueueLimit = 100;
        private object iLock = new object();
        private Queue<Event> iQueue = new Queue<Event>();
        private AutoResetEvent iEvent = new AutoResetEvent(false);
        private IEventInitialiser iInitialiser;
        private EventLogWriter iWriter;
        private ZaltelioThread iThread;
        private bool iRun;

        public EventLogger()
        {
        }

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

        public void Close()
        {
            if (iThread != null)
            {
                iRun = false;
                iEvent.Set();
            }
        }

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
                iInitialiser.Initialise(aEvent);

                lock (iLock)
                {
                    if (iQueue.Count < KQueueLimit)
                    {
                        iQueue.Enqueue(aEvent);
                    }
                }

                iEvent.Set();
            }
        }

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

    class EventLogWriter
    {
        private const int KMaxLogsToKeep = 120;
        private const byte SOH = 1;

        private string     iDirectory;
        private FileStream iStream;
        private object     iLock = new object();
        private int        iHour = -1;

        public EventLogWriter(string aRootDir, DateTime aDate)
        {
            iDirectory = aRootDir + Path.DirectorySeparatorChar + "Zaltelio";
            DoOpen(aDate);
        }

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

        private void DoOpen(DateTime aDate)
        {
            try
            {
                if (!Directory.Exists(iDirectory))
                {
                    Directory.CreateDirectory(iDirectory);
                }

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

                string s = iDirectory + Path.DirectorySeparatorChar + string.Format("CommsEvent-{0:D4}{1:D2}{2:D2}-{3:D2}.cel", aDate.Year, aDate.Month, aDate.Day, aDate.Hour);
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

        private void Write(Event aEvent)
        {
            using (MemoryStream iMStream = new MemoryStream())
            {
                using (BinaryWriter iWriter = new BinaryWriter(iMStream))
                {
                    aEvent.Write(iWriter);
                }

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

    public class CategoryMap
    {
        public static SystemMessageCategory FromTx(global::Comms.TransmitMessage aMessage)
        {
            switch (aMessage.MessageId)
            {
                case Globals.MobileToBaseMessage.JobRejectMessage:
                case Globals.MobileToBaseMessage.CarMessage:
                case Globals.MobileToBaseMessage.JobCancelMessage:
                    return SystemMessageCategory.RRP;
                case Globals.MobileToBaseMessage.GeneralMessage:
                    return SystemMessageCategory.Message;
                case Globals.MobileToBaseMessage.FormMessage:
                case Globals.MobileToBaseMessage.FormUpdateMessage:
                case Globals.MobileToBaseMessage.FormResponseMessage:
                    return SystemMessageCategory.Form;
                case Globals.MobileToBaseMessage.VoiceRequestMessage:
                    return SystemMessageCategory.Autoplot;
                case Globals.MobileToBaseMessage.VoiceRequestInvalidMessage:
                    return SystemMessageCategory.AutoplotInvalid;
                case Globals.MobileToBaseMessage.MeterMessage:
                case Globals.MobileToBaseMessage.LowCreditMeterMessage:
                case Globals.MobileToBaseMessage.MeterInfoMessage:
                    return SystemMessageCategory.Meter;
                case Globals.MobileToBaseMessage.JobOfferAcceptMessage:
                case Globals.MobileToBaseMessage.JobActionMessage:
                case Globals.MobileToBaseMessage.JobFeeMessage:
                    return SystemMessageCategory.Job;
                case Globals.MobileToBaseMessage.ClearToLocateMessage:
                    return SystemMessageCategory.Locate;
                case Globals.MobileToBaseMessage.EmergencyMessage:
                    if (aMessage.Source == MessageSource.Button)
                    {
                        return SystemMessageCategory.Emergency;
                    }
                    return SystemMessageCategory.CommandOrPlot;
                case Globals.MobileToBaseMessage.TicketMessage:
                    return SystemMessageCategory.Activation;
                case Globals.MobileToBaseMessage.OutOfServiceReasonMessage:
                    return SystemMessageCategory.TimetableOrTariff;
                case Globals.MobileToBaseMessage.SwipedCardMessage:
                case Globals.MobileToBaseMessage.SwipedLoggedInCardMessage:
                case Globals.MobileToBaseMessage.VoucherMessage:
                case Globals.MobileToBaseMessage.SwipedRFIDMessage:
                case Globals.MobileToBaseMessage.SwipedVoudcherDataMessage:
                case Globals.MobileToBaseMessage.SwipedVoudcherDataAndVersionMessage:
                case Globals.MobileToBaseMessage.SwipedVoudcherDataAndVersionMessage2:
                    return SystemMessageCategory.Swipe;
                case  Globals.MobileToBaseMessage.JobBidMessage:
                    return SystemMessageCategory.Bid;
                case Globals.MobileToBaseMessage.ChannelChangeRequestMessage:
                    return SystemMessageCategory.ChannelChange;
            }
            return SystemMessageCategory.Other;
        }

        public static SystemMessageCategory FromRx(global::Comms.Packet aPacket)
        {
            switch ((Globals.BaseToMobileMessage)aPacket.data[0])
            {
                case Globals.BaseToMobileMessage.JobMessage:
                case Globals.BaseToMobileMessage.ComplexJobMessage:
                case Globals.BaseToMobileMessage.JobOfferMessage:
                    return SystemMessageCategory.Job;
                case Globals.BaseToMobileMessage.GeneralMessageMessage:
                    return SystemMessageCategory.Message;
                case Globals.BaseToMobileMessage.ClearToLocateMessage:
                    return SystemMessageCategory.Locate;
                case Globals.BaseToMobileMessage.ZoneBroadcastMessage:
                case Globals.BaseToMobileMessage.ZoneEventAcceptedMessage:
                case Globals.BaseToMobileMessage.ZoneEventCancelledMessage:
                case Globals.BaseToMobileMessage.ZoneEventCostMessage:
                case Globals.BaseToMobileMessage.DriverOfferRejectMessage:
                    return SystemMessageCategory.ZoneBroadcast;
                case Globals.BaseToMobileMessage.PlayVoiceMessage:
                    return SystemMessageCategory.Voice;
                case Globals.BaseToMobileMessage.CarMessageMessage:
                case Globals.BaseToMobileMessage.JobCancelMessage:
                case Globals.BaseToMobileMessage.JobCancelJobNoMessage:
                    return SystemMessageCategory.RRP;
                case Globals.BaseToMobileMessage.FormRequestMessage:
                case Globals.BaseToMobileMessage.FormCancelMessage:
                    return SystemMessageCategory.Form;
                case Globals.BaseToMobileMessage.LocationRequestMessage:
                case Globals.BaseToMobileMessage.CurrentLocationRequestMessage:
                case Globals.BaseToMobileMessage.StatusRequestMessage:
                case Globals.BaseToMobileMessage.InactiveMessage:
                case Globals.BaseToMobileMessage.ActiveMessage:
                case Globals.BaseToMobileMessage.SocMessage:
                case Globals.BaseToMobileMessage.EocMessage:
                case Globals.BaseToMobileMessage.PaymentCardResponse:
                case Globals.BaseToMobileMessage.JobOfferComnpleteMessage:
                    return SystemMessageCategory.Status;
                case Globals.BaseToMobileMessage.EmergencyCallMessage:
                    return SystemMessageCategory.Emergency;
                case Globals.BaseToMobileMessage.ActivationMessage:
                    return SystemMessageCategory.Activation;
                case Globals.BaseToMobileMessage.MeterMessage:
                case Globals.BaseToMobileMessage.SecureMeterMessage:
                case Globals.BaseToMobileMessage.MeterRequestMessage:
                case Globals.BaseToMobileMessage.TimedOutMessage:
                    return SystemMessageCategory.Meter;
                case Globals.BaseToMobileMessage.TimetableOrTariffMessage:
                case Globals.BaseToMobileMessage.TimetableMessage:
                case Globals.BaseToMobileMessage.TariffMessage:
                    return SystemMessageCategory.TimetableOrTariff;
                case Globals.BaseToMobileMessage.RequirePlotUpdateMessage:
                case Globals.BaseToMobileMessage.VoucherResponse:
                    return SystemMessageCategory.Swipe;
                case Globals.BaseToMobileMessage.StartupMessage:
                    return SystemMessageCategory.Startup;
                case Globals.BaseToMobileMessage.ChunkMessage:
                    return SystemMessageCategory.MultiPacket;
            }
            return SystemMessageCategory.Other;
        }
    }
}
