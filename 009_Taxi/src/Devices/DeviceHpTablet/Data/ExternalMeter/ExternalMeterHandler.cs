/*
 * Base for external meter handlers. Start runs a dedicated thread that calls Init once and, if it
 * succeeds, calls HandleMeter every iSleepPeriod ms until Stop; the thread then releases the
 * serial port. Subclasses decode meter input and pass commands to ReceivedMeterCommand. That
 * method sets the data source's meter-active flag, resets MDT extras on hire, transmits through
 * the overridable SendMessage, and reconciles meter extras with MDT extras when a fare arrives.
 * Extras and surcharge set from outside are held under iLock, and the change flags are left for
 * subclasses to poll.
 */
using Zaltelio.Core.Gps;
using Zaltelio.Core.Ports;
using Zaltelio.Core.Printing;
using Zaltelio.Core.Threading;
using Zaltelio.Debug;
using Zaltelio.Parameters;
using Zaltelio.Devices;

namespace Zaltelio.Taxi.Data.Meter
{
    public abstract class ExternalMeterHandler
    {
        public delegate void PanicButtonPressedDelegate();
        public event PanicButtonPressedDelegate PanicButtonPressed;

        private ZaltelioThread iHandlerThread;
        /// <summary>
        /// Volatile so that the worker loop sees a Stop made on another thread.
        /// </summary>
        private volatile bool iStop;

        protected DebugLogger iLogger = new DebugLogger();
        /// <summary>
        /// Set by Enable; nothing in this class reads it.
        /// </summary>
        protected volatile bool iEnableMeter = true;
        protected int iSerialPortBaudRate = 9600;
        protected const byte MaxAuxCommsRxMessageLength = 100;
        protected ExternalCardPrinter iPrinter;
        protected int iSleepPeriod = 10;
        private MySerialPort iExternalMeterPort;

        /// <summary>
        /// Raised by RequestFare, SetExtras and AddSurcharge for a subclass's HandleMeter to act
        /// on; they are not cleared here.
        /// </summary>
        protected bool iFareRequested = false;
        protected bool iExtrasChanged = false;
        protected bool iSurchargeChanged = false;

        private uint iExtras = 0;
        private uint iSurcharge = 0;
        private bool iMdtExtras;
        /// <summary>
        /// Guards iExtras and iSurcharge.
        /// </summary>
        private object iLock = new object();

        public ExternalMeterHandler()
        {
            iLogger.Open("\\ExternalMeterHandler.log");

            // Read once at construction. When it is false, RequestFare, SetExtras and AddSurcharge
            // do nothing.
            iMdtExtras = Configuration.Current.Meter.MeterMdtExtras;
        }

        public void Start()
        {
            // Cleared first so that a handler that was stopped can be started again with a fresh
            // thread.
            iStop = false;
            iHandlerThread = new ZaltelioThread("ExternalMeter", HandlerThreadProc);
            iHandlerThread.Start();
        }

        public void Stop(bool aWait)
        {
            // Only raises the flag, so the loop ends after its current HandleMeter and sleep; Join
            // is skipped if Start was never called.
            iStop = true;
            if (aWait && iHandlerThread != null)
            {
                iHandlerThread.Join();
            }
        }

        public void Enable(bool aEnable)
        {
            iEnableMeter = aEnable;
        }

        public Printer Printer
        {
            get { return iPrinter; }
        }

        public void RequestFare()
        {
            if (iMdtExtras)
            {
                iFareRequested = true;
            }
        }

        public void SetExtras(uint aAmount)
        {
            if (iMdtExtras)
            {
                lock (iLock)
                {
                    // SetExtras replaces the amount, while AddSurcharge accumulates. Both are
                    // zeroed on Hired.
                    iExtras = aAmount;
                    iExtrasChanged = true;
                }
            }
        }

        public void AddSurcharge(uint aAmount)
        {
            if (iMdtExtras)
            {
                lock (iLock)
                {
                    iSurcharge += aAmount;
                    iSurchargeChanged = true;
                }
            }
        }

        protected uint GetExtras()
        {
            lock (iLock)
            {
                return iExtras;
            }
        }

        protected uint GetSurcharge()
        {
            lock (iLock)
            {
                return iSurcharge;
            }
        }

        public virtual void BluetoothDataReceived(byte[] aData, uint aDataLength)
        {
        }

        protected abstract void HandleMeter();

        protected virtual bool Init()
        {
            return InitPort();
        }

        protected bool InitPort()
        {
            iLogger.Log("Opening port {0} at {1} baud", Configuration.Current.Meter.ComPort, iSerialPortBaudRate);
            // Reserve yields null on failure, which makes Init fail so that the worker thread
            // skips its loop.
            iExternalMeterPort = MySerialPort.Reserve(Configuration.Current.Meter.ComPort, iSerialPortBaudRate, 0, -1, 1000, 0);
            return iExternalMeterPort != null;
        }

        /// <summary>
        /// Default routing: EndTrip goes with retry as a fare record, a command with a tariff goes
        /// as MeterWithTariff, and any other command goes as Fare with no payload.
        /// </summary>
        protected virtual void SendMessage(ExternalMeterCommand aMeterCmd)
        {
            if (aMeterCmd.Id == ExternalMeterCommands.EndTrip)
            {
                TaxiDataSource.Current.TransmitMeterMessageWithRetry(Zaltelio.Parameters.Globals.MobileToBaseMessage.Fare, aMeterCmd.ToFareMessage());
            }
            else if (aMeterCmd.IncludesTariff)
            {
                TaxiDataSource.Current.TransmitMeterMessage(Zaltelio.Parameters.Globals.MobileToBaseMessage.MeterWithTariff, aMeterCmd.Tariff());
            }
            else
            {
                TaxiDataSource.Current.TransmitMeterMessage(Zaltelio.Parameters.Globals.MobileToBaseMessage.Fare, null);
            }
        }

        protected void SendAck()
        {
            byte[] lData = new byte[1];

            lData[0] = 0x06;
            // Writes the single ASCII ACK byte; the port must already be open, since
            // iExternalMeterPort is not checked for null.
            iExternalMeterPort.Write(lData);
        }

        protected void SendNak()
        {
            byte[] lData = new byte[1];

            lData[0] = 0x15;
            iExternalMeterPort.Write(lData);
        }

        protected void ReceivedMeterCommand(ExternalMeterCommand aMeterCmd)
        {
            switch (aMeterCmd.Id)
            {
                case ExternalMeterCommands.Hired:
                    // Time to start the clock...
                    TaxiDataSource.Current.MeterActive = true;
                    lock (iLock)
                    {
                        iExtras = 0;
                        iSurcharge = 0;
                    }
                    // ForceRejectOfferedJob runs first and is called on every hire, even when
                    // SendMeterOn is off.
                    if (!TaxiDataSource.Current.ForceRejectOfferedJob() && Configuration.Current.Meter.SendMeterOn)
                    {
                        SendMessage(aMeterCmd);
                    }
                    // The MDT is made busy on every hire, whether or not a message was sent.
                    MdtStatus.Instance.MakeBusy(null, DeviceSecurity.Current.SystemSettings.MeterOnImpliesPob);
                    break;

                case ExternalMeterCommands.EndTrip:
                    TaxiDataSource.Current.MeterActive = false;
                    if (Configuration.Current.Meter.SendMeterOff)
                    {
                        SendMessage(aMeterCmd);
                    }
                    TaxiDataSource.Current.UpdateAutoplottingState(true);
                    break;

                case ExternalMeterCommands.FareReceived:
                    {
                        // Only the meter extras above the MDT's own extras and surcharge are
                        // passed on. For example, MDT 150 + 50 = 200: a meter reading of 350
                        // passes 150, and a reading of 180 passes 0.
                        int lExtras = (int)(GetExtras() + GetSurcharge());
                        int lMeterExtras = (int)aMeterCmd.Fare.ExtrasValue;

                        TaxiDataSource.Current.UpdateFareFromMeter(aMeterCmd.Fare.FareValue, lMeterExtras > lExtras ? lMeterExtras - lExtras : 0);
                        break;
                    }

                // Success and Failed are accepted and ignored.
                case ExternalMeterCommands.Success:
                    break;

                case ExternalMeterCommands.Failed:
                    break;
            }
        }

        protected void MeterPortWrite(byte[] aData)
        {
            iExternalMeterPort.Write(aData);
        }

        protected int MeterPortWrite(byte[] aData, int aOffset, int aCount)
        {
            uint lLength = 0;
            // Returns the count the port reports as written, which may be less than aCount.
            lLength = (uint)iExternalMeterPort.Write(aData, aOffset, aCount);
            iLogger.Log("Wrote {0} bytes to serial port", lLength);
            return (int)lLength;
        }

        protected int MeterPortRead(byte[] aBuffer)
        {
            uint lLength;
            // The port reports the byte count through its out parameter; zero-length reads are not
            // logged, which keeps polling quiet.
            iExternalMeterPort.Read(aBuffer, out lLength);
            if (lLength != 0)
            {
                iLogger.Log("Read {0} bytes from serial port", lLength);
            }
            return (int)lLength;
        }

        protected void OnPanicButtonPressed()
        {
            if (PanicButtonPressed != null)
            {
                PanicButtonPressed();
            }
        }

        private void HandlerThreadProc()
        {
            if (Init())
            {
                iLogger.Log("Init() succeeded");
                while (!iStop)
                {
                    // Exceptions from HandleMeter are not caught here, so one would end the thread
                    // before the port release below.
                    HandleMeter();
                    System.Threading.Thread.Sleep(iSleepPeriod);
                }
            }
            // The port is released even when Init failed, in case it was reserved before the
            // failure.
            if (iExternalMeterPort != null)
            {
                iExternalMeterPort.Release();
                iExternalMeterPort = null;
            }
        }

    }
}
