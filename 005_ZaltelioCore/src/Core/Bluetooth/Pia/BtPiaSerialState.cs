using System;
using System.Collections.Generic;
using System.Threading;

namespace Zaltelio.Core.Bluetooth.Pia
{
    /// <summary>
    /// The BT-PIA's serial tunnel ("BT-PIAn" ports): data queued each way between the port's user and the controller.
    /// </summary>
    internal class BtPiaSerialState
    {
        private const int KBaudRateUnit = 1200;

        private Queue<byte> iTxData = new Queue<byte>();
        private Queue<byte> iRxData = new Queue<byte>();
        private object iLock = new object();
        private bool iAttached;
        private int iBaudRate;
        private int iReadTimeout;

        /// <summary>
        /// Whether the BT-PIA has opened its serial port
        /// </summary>
        public bool Configured { get; set; }

        /// <summary>
        /// Free space in the BT-PIA's send buffer
        /// </summary>
        public int TxFree { get; set; }

        public bool Attached
        {
            get { lock (iLock) return iAttached; }
        }

        /// <summary>
        /// Baud rate in units of 1200 baud, as the open command sends it
        /// </summary>
        public int BaudRate
        {
            get { lock (iLock) return iBaudRate / KBaudRateUnit; }
        }

        public bool Attach(int aBaudRate, int aReadTimeout, int aWriteTimeout)
        {
            lock (iLock)
            {
                if (iAttached)
                {
                    return false;
                }

                iAttached = true;
                iBaudRate = aBaudRate;
                iReadTimeout = aReadTimeout;
                iTxData.Clear();
                iRxData.Clear();
                Configured = false;
                return true;
            }
        }

        public void Detach()
        {
            lock (iLock)
            {
                iAttached = false;
                Configured = false;
                Monitor.PulseAll(iLock);
            }
        }

        /// <summary>
        /// Takes data to send to the BT-PIA; returns the byte count
        /// </summary>
        public int GetTxData(byte[] aBuffer)
        {
            lock (iLock)
            {
                int count = Math.Min(aBuffer.Length, iTxData.Count);
                for (int i = 0; i < count; i++)
                {
                    aBuffer[i] = iTxData.Dequeue();
                }
                return count;
            }
        }

        /// <summary>
        /// Data the port's user writes; returns the byte count, -1 if detached
        /// </summary>
        public int OnTxData(byte[] aData, int aOffset, int aCount)
        {
            lock (iLock)
            {
                if (!iAttached)
                {
                    return -1;
                }

                for (int i = 0; i < aCount; i++)
                {
                    iTxData.Enqueue(aData[aOffset + i]);
                }
                return aCount;
            }
        }

        /// <summary>
        /// Data received from the BT-PIA's serial port
        /// </summary>
        public void OnRxData(byte[] aData, int aOffset, int aCount)
        {
            lock (iLock)
            {
                if (iAttached)
                {
                    for (int i = 0; i < aCount; i++)
                    {
                        iRxData.Enqueue(aData[aOffset + i]);
                    }
                    Monitor.PulseAll(iLock);
                }
            }
        }

        /// <summary>
        /// Data for the port's user, waiting up to the read timeout; 0 on timeout, -1 if detached
        /// </summary>
        public int GetRxData(byte[] aBuffer)
        {
            lock (iLock)
            {
                if (iAttached && iRxData.Count == 0 && iReadTimeout > 0)
                {
                    Monitor.Wait(iLock, iReadTimeout);
                }

                if (!iAttached)
                {
                    return -1;
                }

                int count = Math.Min(aBuffer.Length, iRxData.Count);
                for (int i = 0; i < count; i++)
                {
                    aBuffer[i] = iRxData.Dequeue();
                }
                return count;
            }
        }
    }
}
