/*
 * Runs card payments through an external ECR terminal on a serial port. Initialise starts a
 * background thread that sets up the ECR link and then polls it once a second. On a good poll the
 * thread marks the handler ready, turns terminal state changes into progress messages, pushes the
 * clock when the system time has changed, and prints pending receipt data. When polls keep
 * failing, it resets the connection. Transaction, time and print calls to the terminal are
 * serialised by the iEcr semaphore: a transaction waits for it, while time and print give up if it
 * is taken.
 */
using System;
using System.Text;
using System.Threading;
using Zaltelio.Core.Printing;
using System.Runtime.InteropServices;
using Zaltelio.Core.Threading;
using Zaltelio.OperatingSystems;
using Zaltelio.Debug;

namespace Zaltelio.Devices
{
    public class EcrCardHandler : ExternalCardHandler
    {
        private const int KMaxPrintLength = 250;

        /// <summary>
        /// Result code checked in DoTransaction: if a transaction returns no status together with
        /// this code, the card status becomes Error.
        /// </summary>
        private const int KEcrNotReady = unchecked((int)0x80070015);

        private ZaltelioThread iInitThread;

        /// <summary>
        /// Guards the transaction, time and print calls. The connection and state checks run
        /// outside it.
        /// </summary>
        private SimpleSemaphore iEcr = new SimpleSemaphore();

        private DebugLogger iLogger = new DebugLogger();

        [DllImport("Zaltelio.Win32.Mobile.dll", CharSet = CharSet.Unicode)]
        public static extern int CheckEcrConnection(string aName);

        [DllImport("Zaltelio.Win32.Mobile.dll", CharSet = CharSet.Unicode)]
        public static extern int DisconnectEcr(string aName);

        [DllImport("Zaltelio.Win32.Mobile.dll")]
        public static extern int GetEcrState(ref int aState);

        [DllImport("Zaltelio.Win32.Mobile.dll", CharSet = CharSet.Unicode)]
        public static extern int DoEcrTransaction(
            uint aAmount,
            uint aSurcharge,
            ref int aStatus,
            StringBuilder aReceiptNumber,
            int aReceiptNumberMaxLength,
            StringBuilder aPan,
            int aPanMaxLength,
            StringBuilder aDateTime,
            int aDateTimeMaxLength,
            StringBuilder aAuthCode,
            int aAuthCodeMaxLength);

        [DllImport("Zaltelio.Win32.Mobile.dll")]
        public static extern int SetEcrTime(int aYear, int aMonth, int aDay, int aHour, int aMinute, int aSecond);

        [DllImport("Zaltelio.Win32.Mobile.dll")]
        public static extern int EcrPrint(byte[] aData);

        /// <summary>
        /// The port is kept out of GPS use, and the handler does not require a separate printer;
        /// receipt data goes through its ExternalCardPrinter.
        /// </summary>
        public EcrCardHandler(string aPort) : base(aPort)
        {
            iLogger.Open(@"\EcrCardHandler.log");
            Device.Current.AddSerialPortToIgnoreForGps(aPort);
            iRequiresSeparatePrinter = false;
            iPrinter = new ExternalCardPrinter();
        }

        public override void Initialise()
        {
            iInitThread = new ZaltelioThread("EcrCardHandlerInit", InitialiseThreadFunc);
            iInitThread.Start();
        }

        protected override void DoTransaction()
        {
            iLogger.Log("Beginning transaction...");

            StringBuilder number  = new StringBuilder(10);
            StringBuilder pan     = new StringBuilder(20);
            StringBuilder dateTime= new StringBuilder(15);
            StringBuilder auth    = new StringBuilder(10);
            int status            = -1;

            // Blocks until any time or print call on the polling thread has finished.
            iEcr.WaitUntilAcquired();

            // Each buffer's capacity is passed as its maximum length, so the native side knows how
            // much it may write.
            int result = DoEcrTransaction(iTransaction.Fare, iTransaction.Surcharge, ref status, number, number.Capacity, pan, pan.Capacity, dateTime, dateTime.Capacity, auth, auth.Capacity);
            
            iEcr.Release();

            iLogger.Log("Transaction result 0x{0:X8}", result);
            iLogger.Log("Transaction status {0}", status);

            // Status stays -1 unless the native call sets it. Zero or above means the terminal
            // answered: 0 is accepted and anything else is declined. Otherwise the transaction is
            // left unchanged, unless the result is KEcrNotReady.
            if (-1 < status )
            {
                iTransaction.Status        = (0 == status) ? ExternalCardHandler.CardStatus.Accepted : ExternalCardHandler.CardStatus.Declined;
                iTransaction.ReceiptNumber = number.ToString();
                iTransaction.SetCardNumber(pan.ToString());
                iTransaction.AuthCode      = auth.ToString();
            }
            else if (KEcrNotReady == result)
            {
                iTransaction.Status = ExternalCardHandler.CardStatus.Error;
            }
        }

        protected override void DoDummyTransaction()
        {
        }

        private void InitialiseThreadFunc()
        {
            // Example: a port of COM2 gives COM2: and the connection name Serial Cable on COM2:.
            string port      = iPort + ":";
            string connection= "Serial Cable on " + port;

            // The outer loop sets the link up again after the inner loop ends on a failed reset. A
            // failed setup reports RestartRequired and ends the thread.
            while (!iShutDown)
            {
                int result = (int)OpSystem.Current.InitialiseEcr(port, connection);
                
                if (0 != result)
                {
                    iLogger.Log("Initialisation failed, error 0x{0:X8}", result);
                    OnHandlerStatusChanged(ExternalCardHandler.HandlerStatus.RestartRequired);
                    return;
                }

                int prevState = -1;
                // Time of the last good poll; it starts the timeout window for the reconnect
                // branch.
                int connTime  = Environment.TickCount;
                bool fail     = false;

                iLogger.Log("Initialisation successful");
                OnHandlerStatusChanged(ExternalCardHandler.HandlerStatus.CheckConnection);

                while (!fail && !iShutDown)
                {
                    Thread.Sleep(1000);

                    iPrinter.CheckActive();

                    int state = -1;

                    // The state is read only if the connection check succeeds. Either failure
                    // leads to the reconnect branch.
                    result = CheckEcrConnection(connection);

                    if (0 == result)
                    {
                        result = GetEcrState(ref state);
                    }

                    if (0 == result)
                    {
                        connTime = Environment.TickCount;

                        // The first good poll after start, or after a reset, reports Ready.
                        if (!iInitialised)
                        {
                            iInitialised = true;
                            OnHandlerStatusChanged(ExternalCardHandler.HandlerStatus.Ready);
                        }

                        if (state != prevState)
                        {
                            prevState = state;
                            iLogger.Log("New state {0}", prevState);

                            // A progress message is sent only when the state changes: 3 shows
                            // insert card, 6 shows remove card, and any other state shows please
                            // wait.
                            switch (prevState)
                            {
                                case 3: OnProgressMessage("ExternalCreditCardProgress.InsertCard",  true); break;
                                case 6: OnProgressMessage("ExternalCreditCardProgress.RemoveCard",  true); break;
                                default: OnProgressMessage("ExternalCreditCardProgress.PleaseWait", true); break;
                            }
                        }

                        // The flag stays set until SetTime succeeds, so the clock is retried on
                        // each good poll while the semaphore is busy or the call fails.
                        if (iSystemTimeChanged)
                        {
                            if (SetTime(OpSystem.Current.GetLocalTime()))
                            {
                                iSystemTimeChanged = false;
                            }
                        }

                        if (iPrinter.CheckActive())
                        {
                            Print();
                        }
                    }
                    else
                    {
                        iLogger.Log("Failed to get state, error 0x{0:X8}", result);
                        // Example: before the first good poll, failures must last over 60 s to
                        // trigger a reset; once initialised, over 20 s.
                        int interval = (iInitialised ? 20000 : 60000); // Allow 20 seconds to reconnect once initialised, 60 before that
                        
                        if (Environment.TickCount - connTime > interval)
                        {
                            iLogger.Log("Connection reset");
                            // A failed disconnect ends the inner loop, and the outer loop sets the
                            // link up again unless shutting down.
                            result = DisconnectEcr(connection);
                            if ( 0 != result )
                            {
                                iLogger.Log("Failed to reset PPP connection, error 0x{0:X8}", result);
                                fail = true;
                            }

                            // Drops back to CheckConnection, so the next good poll reports Ready
                            // again.
                            if (iInitialised)
                            {
                                iInitialised = false;
                                OnHandlerStatusChanged(ExternalCardHandler.HandlerStatus.CheckConnection);
                            }

                            // Restarts the timeout window, so the next reset waits a full
                            // interval.
                            connTime = Environment.TickCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false without calling the terminal when the semaphore is held, for example
        /// during a transaction. Any non-negative result counts as success.
        /// </summary>
        private bool SetTime(DateTime aTime)
        {
            bool done = false;

            if (iEcr.TryAcquire())
            {
                int result = SetEcrTime(aTime.Year, aTime.Month, aTime.Day, aTime.Hour, aTime.Minute, aTime.Second);
                iEcr.Release();
                iLogger.Log("Set time result 0x{0:X8}", result);
                done = ( result >= 0 );
            }

            return done;
        }

        private void Print()
        {
            if (iEcr.TryAcquire())
            {
                // The buffer holds KMaxPrintLength + 1 bytes, so a terminating zero can follow the
                // extracted data.
                byte[] data = new byte[KMaxPrintLength + 1];
                // Data is taken from the printer only once the semaphore is held; if it is busy,
                // printing waits for a later poll.
                int length = iPrinter.Data.ExtractWholeLines(data);
                data[length] = 0;
                iLogger.Log("Printing {0} bytes", length);
                int result = EcrPrint(data);
                iEcr.Release();
                iLogger.Log("Print result 0x{0:X8}", result);
            }
        }
    }
}
