/*
 * Shares one Bluetooth port between printing and the card reader handled by SerialSwipeHandler.
 * The worker connects only while there is work: the reader is enabled, a print job is pending, or
 * a connection test is running. While connected, each 50 ms pass sends the next chunk of print
 * data, then, when not printing, sends any pending reader command and feeds read bytes to the
 * reader. When neither printing nor the reader needs the port, it disconnects and checks again
 * every second.
 */
using System;
using System.Threading;

using Zaltelio.Core.Printing;
using Zaltelio.Devices.Swipe;

namespace Zaltelio.Core.Bluetooth
{
    public class BluetoothPrinter : BluetoothThread, IPrinter
    {
        public delegate void OnPrintingCompleteDelegate();
        public event OnPrintingCompleteDelegate PrintingComplete;

        public BluetoothPrinter(BluetoothDevice aDevice)
            : base(aDevice)
        {
            iReader = new SerialSwipeHandler();
        }
        #region IPrinter implementation
        public void StartPrinting(PrintJob aJob)
        {
            // The job's bytes are appended, so a job started while another is still printing is
            // sent after it.
            iPrintBuffer.Append(aJob.Data);
            // This flag is volatile because callers set it while the worker thread reads and
            // clears it.
            iPrinting = true;
        }
        public void AbortPrinting()
        {
            // Only the queue is emptied. iPrinting stays set, so the worker's next pass finds 0
            // bytes, clears the flag and still raises PrintingComplete.
            iPrintBuffer.Discard();
        }
        public PrinterStatus GetLastKnownStatus()
        {
            return iReader.LastKnownStatus;
        }
        public void CheckStatus()
        {
            iReader.CheckStatus();
        }
        #endregion
        #region BluetoothThread implementation
        protected override void ThreadFunction()
        {
            while (!IsStop())
            {
                // IsTestConnection lets a connection test open the port with no work pending. The
                // inner loop does not include the test, so the port is closed again straight after
                // if nothing else needs it.
                if (iReader.Enabled || iPrinting || IsTestConnection())
                {
                    if (Connect())
                    {
                        while ((iReader.Enabled || iPrinting) && !IsStop())
                        {
                            if (iPrinting)
                            {
                                // Print data goes out at most 32 bytes per 50 ms pass. For
                                // example, 100 bytes go as 32, 32, 32 and 4, and the fifth pass
                                // finds none left and raises PrintingComplete.
                                int chunkSize = Math.Min(iPrintBuffer.Available, 32);
                                if (chunkSize > 0)
                                {
                                    byte[] chunk = new byte[chunkSize];
                                    iPrintBuffer.Extract(chunk);
                                    TransmitToPort(chunk);
                                }
                                else
                                {
                                    iPrinting = false;
                                    if (PrintingComplete != null)
                                    {
                                        PrintingComplete();
                                    }
                                }
                            }
                            if (iReader.Enabled)
                            {
                                // Reader commands wait until printing ends, so they are never
                                // mixed into the print stream.
                                if (!iPrinting)
                                {
                                    byte[] command = iReader.GetCommand();
                                    // A write shorter than the command counts as a failure and is
                                    // reported to the reader.
                                    if (command != null && TransmitToPort(command) != command.Length)
                                    {
                                        iReader.SendCommandFailed();
                                    }
                                }
                                int bytesRead = ReadFromPort(iReadBuffer);
                                if (bytesRead > 0)
                                {
                                    iReader.DataReceived(iReadBuffer, bytesRead);
                                }
                            }
                            Thread.Sleep(50);
                        }
                    }
                    Disconnect();
                }
                // This wait also follows each disconnect, so reconnect checks happen at most once
                // a second.
                Thread.Sleep(1000);
            }
        }
        #endregion

        #region Private items
        private SerialSwipeHandler iReader;
        private volatile bool iPrinting;
        private ByteBuffer iPrintBuffer = new ByteBuffer();
        private byte[] iReadBuffer = new byte[100];
        #endregion
    }
}
