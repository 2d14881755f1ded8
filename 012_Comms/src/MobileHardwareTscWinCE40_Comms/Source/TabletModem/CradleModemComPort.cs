/*
 * Owns the serial link to the cradle modem. Open starts a receive thread that feeds bytes to a
 * MessageBuilder, passes completed messages to the observer, and calls Watchdog at least two
 * seconds apart. Send frames a message with PacketCoder and level-0 security, and writes are
 * serialised by a lock. A one-shot response timer reports OnResponseTimeout. Close stops the timer
 * and joins the thread before closing the port.
 */
using System;
using System.Threading;
using Zaltelio.Core.Ports;
using Zaltelio.Core.Threading;
using Zaltelio.Debug;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;

namespace Comms
{
    /// <summary>
    /// The serial port to the cradle's modem MCU: messages are framed as packets (STX/DLE/ETX/CRC),
    /// received ones are handed to the observer, which is also called on response timeouts and
    /// every couple of seconds as a watchdog.
    /// </summary>
    public class CradleModemComPort
    {
        /// <summary>
        /// This is the number of milliseconds between Watchdog calls. It is checked once per loop
        /// pass after the read, so the real gap can be longer.
        /// </summary>
        private const int KWatchdogInterval = 2000;

        private ICradleModemComPortObserver iObserver;
        private MySerialPort iSerialPort;
        private MessageBuilder iMessageBuilder = new MessageBuilder(0);
        private CommsSecurity iSecurity = CommsSecurity.Create(0);
        private ZaltelioTimer iResponseTimer;
        private ZaltelioThread iReceiveThread;
        private bool iRunning;
        private object iWriteLock = new object();
        private DebugLogger iLogger = new DebugLogger();

        public CradleModemComPort(ICradleModemComPortObserver aObserver)
        {
            iObserver = aObserver;
            iResponseTimer = OpSystem.Current.CreateThreadSafeTimer(ResponseTimerExpired, Timeout.Infinite);
        }

        public DebugLogger Logger
        {
            get { return iLogger; }
        }

        public void Open()
        {
            iSerialPort = MySerialPort.Create(Configuration.Current.Radio.ComPort);
            // On failure nothing is started: iRunning stays false, so SendDirect drops data and
            // Close skips the join.
            if (!iSerialPort.Open(Configuration.Current.Radio.ComPortBaudRate, 100, 10))
            {
                iLogger.Log("CradleModemComPort: cannot open {0}", Configuration.Current.Radio.ComPort);
                return;
            }

            iMessageBuilder.Reset();
            iRunning = true;
            iReceiveThread = new ZaltelioThread("CradleModemComPort", ReceiveLoop);
            iReceiveThread.Start();
            iObserver.OnComPortOpened();
        }

        public void Close()
        {
            StopResponseTimer();
            if (iRunning)
            {
                iRunning = false;
                // The join waits for ReceiveLoop to notice iRunning is false after its current
                // read and sleep, so the port is not closed under it.
                iReceiveThread.Join();
                iSerialPort.Close();
            }
        }

        public void Send(byte[] aMsg)
        {
            SendDirect(PacketCoder.Encode(aMsg, iSecurity));
        }

        public void SendDirect(byte[] aData)
        {
            lock (iWriteLock)
            {
                if (iRunning)
                {
                    iSerialPort.Write(aData, 0, aData.Length);
                }
            }
        }

        public int ReadDirect(byte[] aBuffer)
        {
            int count = iSerialPort.Read(aBuffer);
            // Negative results from Read are mapped to 0, so the loop treats them as no data and
            // sleeps.
            return count > 0 ? count : 0;
        }

        public void StartResponseTimer(int aTimeout)
        {
            // Disabling first makes the new interval count from this call. The timer is one-shot,
            // because expiry disables it again.
            iResponseTimer.Enabled = false;
            iResponseTimer.SetInterval(aTimeout);
            iResponseTimer.Enabled = true;
        }

        public void StopResponseTimer()
        {
            iResponseTimer.Enabled = false;
        }

        private void ResponseTimerExpired(object aState)
        {
            iResponseTimer.Enabled = false;
            iObserver.OnResponseTimeout();
        }

        private void ReceiveLoop()
        {
            byte[] buffer = new byte[256];
            int watchdogTime = Environment.TickCount;

            while (iRunning)
            {
                int count = ReadDirect(buffer);
                for (int i = 0; i < count; i++)
                {
                    if (iMessageBuilder.ProcessReceivedByte(buffer[i]) == MessageBuilder.DecodeResult.MessageComplete)
                    {
                        iObserver.OnComPortRxMessage(iMessageBuilder.DecodedMessage);
                    }
                }

                // With unchecked int arithmetic, the difference stays correct when TickCount wraps
                // around.
                if (Environment.TickCount - watchdogTime >= KWatchdogInterval)
                {
                    watchdogTime = Environment.TickCount;
                    iObserver.Watchdog();
                }

                // Sleeping only when nothing arrived stops the loop spinning, while bursts of data
                // are still drained without delay.
                if (count == 0)
                {
                    Thread.Sleep(10);
                }
            }
        }
    }
}
