/*
 * Abstract base for a worker thread that owns one Bluetooth port for a device. Start launches a
 * thread running the subclass's ThreadFunction, which uses Connect, ReadFromPort, TransmitToPort
 * and Disconnect and polls IsStop to know when to exit. If ConnectionComplete has subscribers when
 * Start runs, the thread runs in connection-test mode. The first successful Connect raises the
 * event with true; otherwise, after 10 s, IsStop raises it with false and stops the thread.
 * iBluetoothPort is set only between a successful Connect and Disconnect.
 */
using System;
using System.Threading;

using Zaltelio.Core.Threading;
using Zaltelio.Devices;

namespace Zaltelio.Core.Bluetooth
{
    public abstract class BluetoothThread : BluetoothDevice
    {
        private const int KMaxConnectionTime = 10000;
        private const int KReadBufferLength = 256;

        public delegate void ConnectionCompleteDelegate(bool aSuccess, BluetoothPort.BluetoothDeviceType aType);
        public event ConnectionCompleteDelegate ConnectionComplete;

        public BluetoothThread(BluetoothDevice aDevice)
            : base(aDevice)
        {
            iBluetoothPort = null;
        }
        public bool Active
        {
            get { return iActive; }
        }
        public bool Started
        {
            get { return !iStop; }
        }
        public void Start()
        {
            iStop = false;
            // Test mode depends on subscribers being attached before Start. Ones added later never
            // see a test result.
            iTestConnection = ConnectionComplete != null;
            iConnectAttempts = 0;
            // Fixes the test deadline 10 s after Start.
            iConnectionTimeout = Environment.TickCount + KMaxConnectionTime;
            iThread = new ZaltelioThread("Bluetooth", new ThreadStart(ThreadMain));
            iThread.Start();
            iActive = true;
        }
        public void Stop()
        {
            // Only sets the flag. The thread exits the next time ThreadFunction checks IsStop, so
            // Started turns false at once while Active stays true until then.
            iStop = true;
        }
        #region Methods for implementing classes
        protected abstract void ThreadFunction();
        protected int TransmitToPort(byte[] aBuffer)
        {
            int bytesWritten;
            // The Write result is not checked; callers judge success by the byte count alone.
            iBluetoothPort.Write(aBuffer, out bytesWritten);
            return bytesWritten;
        }
        /// <summary>
        /// Needs a port from a successful Connect. iBluetoothPort is null before Connect and after
        /// Disconnect.
        /// </summary>
        protected int ReadFromPort(byte[] aBuffer)
        {
            int bytesRead;
            iBluetoothPort.Read(aBuffer, out bytesRead);
            return bytesRead;
        }
        protected int TransmitToPort(string aText)
        {
            return TransmitToPort(System.Text.Encoding.ASCII.GetBytes(aText));
        }
        /// <summary>
        /// Reads at most 256 bytes and decodes them as ASCII.
        /// </summary>
        protected string ReadFromPort()
        {
            byte[] buffer = new byte[KReadBufferLength];
            int bytesRead = ReadFromPort(buffer);
            return System.Text.Encoding.ASCII.GetString(buffer, 0, bytesRead);
        }
        protected void OnConnected()
        {
            if (iTestConnection)
            {
                iTestConnection = false;
                if (ConnectionComplete != null)
                {
                    ConnectionComplete(true, Type);
                }
            }
        }
        protected bool IsStop()
        {
            // The deadline is compared by subtraction, which keeps working when TickCount wraps.
            // For example, Start at 5000 sets the deadline to 15000, and a check at 15001 gives 1
            // > 0, so the test fails and the thread stops.
            if (iTestConnection && Environment.TickCount - iConnectionTimeout > 0)
            {
                iTestConnection = false;
                iStop = true;
                if (ConnectionComplete != null)
                {
                    ConnectionComplete(false, Type);
                }
            }
            return iStop;
        }
        protected bool IsTestConnection()
        {
            return iTestConnection;
        }
        protected bool Connect()
        {
            iConnectAttempts++;
            // The attempt count keeps rising across reconnects and starts again from 1 at each
            // Start. The stored address, type and port type are passed to the platform's
            // CreatePort.
            iBluetoothPort = Device.Current.Bluetooth.CreatePort(Type, Address, PortType, iConnectAttempts);
            if (iBluetoothPort != null && iBluetoothPort.Open())
            {
                // Records the kind of port actually opened.
                PortType = iBluetoothPort.PortType;
                if (iTestConnection)
                {
                    iTestConnection = false;
                    if (ConnectionComplete != null)
                    {
                        ConnectionComplete(true, Type);
                    }
                }
                return true;
            }
            return false;
        }
        protected void Disconnect()
        {
            if (iBluetoothPort != null)
            {
                // Disposing closes the port. The field is cleared so that a repeat Disconnect does
                // nothing.
                iBluetoothPort.Dispose();
                iBluetoothPort = null;
            }
        }
        #endregion

        #region Private methods
        private void ThreadMain()
        {
            // Active stays true until ThreadFunction returns, whether by stopping or by a failed
            // connection test.
            ThreadFunction();
            iActive = false;
        }
        #endregion

        #region Private items
        private ZaltelioThread iThread;
        protected BluetoothPort iBluetoothPort;
        private int iConnectionTimeout;
        private int iConnectAttempts;
        private bool iStop;
        private bool iTestConnection;
        private bool iActive;
        #endregion
    }
}
