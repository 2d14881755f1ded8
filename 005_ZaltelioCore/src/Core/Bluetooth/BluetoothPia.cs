/*
 * Carries the BTPIA link for BtPiaController.Instance. The worker thread connects, tells the
 * controller, then every 100 ms passes each read to the controller's OnReceive. When OnReceive
 * reports a lost connection, the thread disconnects and retries after 3 s. Send is called from the
 * controller and only transmits while the worker holds a live connection.
 */
using System;
using System.Threading;

using Zaltelio.Core.Bluetooth.Pia;

namespace Zaltelio.Core.Bluetooth
{
    public class BluetoothPia : BluetoothThread
    {
        public BluetoothPia(BluetoothDevice aDevice)
            : base(aDevice)
        {}
        public void Send(byte[] aData, int aLength)
        {
            lock (iSendLock)
            {
                // Checking iConnected under the same lock the worker uses to clear it means no
                // write starts once the worker has left the connected loop.
                if (iConnected && !IsStop())
                {
                    byte[] data = new byte[aLength];
                    // Copies exactly aLength bytes, because the caller's buffer may be larger than
                    // the message.
                    Buffer.BlockCopy(aData, 0, data, 0, aLength);
                    TransmitToPort(data);
                }
            }
        }
        #region BluetoothThread implementation
        protected override void ThreadFunction()
        {
            byte[] readBuffer = new byte[500];
            while (!IsStop())
            {
                bool lostConnection = false;
                if (Connect())
                {
                    iConnected = true;
                    BtPiaController.Instance.OnConnected();
                    while (!IsStop() && !lostConnection)
                    {
                        int bytesRead = ReadFromPort(readBuffer);
                        // Called even when bytesRead is 0, so the controller can run its receive
                        // timeout and periodic sends on every pass. A true result ends this
                        // connection.
                        lostConnection = BtPiaController.Instance.OnReceive(readBuffer, bytesRead);
                        Thread.Sleep(100);
                    }
                    // Cleared before Disconnect disposes the port, so a concurrent Send sees the
                    // link as down first.
                    lock (iSendLock)
                    {
                        iConnected = false;
                    }
                }

                Disconnect();

                if (!IsStop())
                {
                    Thread.Sleep(3000);
                }
            }
        }
        #endregion

        #region Private items
        private bool iConnected;
        private object iSendLock = new object();
        #endregion
    }
}
