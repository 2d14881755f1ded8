/*
 * Runs a worker thread that keeps a GPS device connected and reads from it every 100 ms. Each
 * batch of bytes goes to ReceivedData subscribers as an ASCII string and, as raw bytes, to
 * TaxiLogic. If Connect fails, the port is released and the thread retries after 3 s until
 * stopped.
 */
using Zaltelio.Core.Data;

namespace Zaltelio.Core.Bluetooth
{
    public class BluetoothGpsReceiver : BluetoothThread
    {
        public delegate void OnReceivedDataDelegate(string aData);
        public event OnReceivedDataDelegate ReceivedData;

        public BluetoothGpsReceiver(BluetoothDevice aDevice)
            : base(aDevice)
        {}
        #region BluetoothThread implementation
        protected override void ThreadFunction()
        {
            byte[] readBuffer = new byte[1024];
            while (!IsStop())
            {
                if (Connect())
                {
                    // Once connected, the thread stays in this loop until it is stopped. A read
                    // that returns zero bytes only waits for the next poll.
                    while (!IsStop())
                    {
                        int bytesRead = ReadFromPort(readBuffer);
                        if (bytesRead > 0)
                        {
                            if (ReceivedData != null)
                            {
                                // ASCII decoding turns any byte above 0x7F into '?'. TaxiLogic
                                // still gets the raw bytes.
                                ReceivedData(System.Text.Encoding.ASCII.GetString(readBuffer, 0, bytesRead));
                            }
                            TaxiLogic.Instance.OnBluetoothDataReceived(Type, readBuffer, bytesRead);
                        }
                        System.Threading.Thread.Sleep(100);
                    }
                }

                // This also runs after a failed Connect, releasing any port that CreatePort
                // returned but could not open.
                Disconnect();

                if (!IsStop())
                {
                    System.Threading.Thread.Sleep(3000);
                }
            }
        }
        #endregion
    }
}
