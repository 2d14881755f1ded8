/*
 * Runs a worker thread for the meter that shares one port between reading and writing. Every 10 ms
 * it reads, hands the bytes to ReceivedData subscribers and TaxiLogic, then sends whatever Write
 * has queued since the last pass. On failure the port is released and the connection is retried
 * every 3 s until stopped.
 */
using System.Threading;

using Zaltelio.Core.Data;
using Zaltelio.Core.Printing;

namespace Zaltelio.Core.Bluetooth
{
    public class BluetoothMeter : BluetoothThread
    {
        public delegate void OnReceivedDataDelegate(byte[] aData, uint aDataLength);
        public event OnReceivedDataDelegate ReceivedData;

        public BluetoothMeter(BluetoothDevice aDevice)
            : base(aDevice)
        {
            iReadBuffer = new byte[1024];
        }
        public void Write(byte[] aData, int aCount)
        {
            // Only queues the bytes; the worker thread sends them on its next pass. Bytes queued
            // while disconnected wait for the next connection.
            iWriteBuffer.Append(aData, 0, aCount);
        }
        #region BluetoothThread implementation
        protected override void ThreadFunction()
        {
            while (!IsStop())
            {
                if (Connect())
                {
                    while (!IsStop())
                    {
                        int readBytes = ReadFromPort(iReadBuffer);
                        if (readBytes > 0)
                        {
                            if (ReceivedData != null)
                            {
                                // Handlers get the shared 1024-byte buffer. Only the first
                                // aDataLength bytes are valid, and the next read overwrites them.
                                ReceivedData(iReadBuffer, (uint)readBytes);
                            }
                            TaxiLogic.Instance.OnBluetoothDataReceived(Type, iReadBuffer, readBytes);
                        }

                        if (iWriteBuffer.Available > 0)
                        {
                            // Everything queued at this moment is taken in one piece. For example,
                            // 40 queued bytes give a 40-byte array that is extracted and sent
                            // together.
                            byte[] writeData = new byte[iWriteBuffer.Available];
                            iWriteBuffer.Extract(writeData);
                            TransmitToPort(writeData);
                        }
                        System.Threading.Thread.Sleep(10);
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
        private byte[] iReadBuffer;
        private ByteBuffer iWriteBuffer = new ByteBuffer();
        #endregion
    }
}
