using System;
using System.Linq;
using System.Threading;

using Zaltelio.Core.Ports;
using Zaltelio.Core.Threading;

namespace Zaltelio.Core.Printing
{
  public class SerialPrinter : Printer
  {
    public SerialPrinter(bool aHandshaking)
    {
      // 1 is the same value as MySerialPort.OpenFlagsXonXoffDuringTx.
      iSerialPortFlags = (uint)(aHandshaking ? 1 : 0);

      iReader = new Devices.Swipe.SerialSwipeHandler();

      // Note that although this is triggered by printing, it is also used to 
      // monitor the status of the swipe device.
      iPrintingThread = new ZaltelioThread("Printing", PrintProc);
      iPrintingThread.Start();
    }

    public override void Configure(string aSerialPortName, int aBaudRate)
    {
      Devices.Device.Current.AddSerialPortToIgnoreForGps(aSerialPortName);

      lock (iConfigLock)
      {
        iSerialPortName = aSerialPortName;
        iSerialPortBaudRate = aBaudRate;
        // Makes PrintProc leave its inner loop, release the port and reserve it again with the new
        // settings.
        iConfigChanged = true;
      }
    }

    public override void StartPrinting(PrintJob aJob)
    {
      // Cleared before data is queued, so an earlier abort does not drop this job.
      iAbortPrinting = false;

      iPrintBuffer.Append(aJob.Data);
      iNotifyWhenComplete = true;
    }

    public override void AbortPrinting()
    {
      // Discard first, then flag. PrintProc stops mid-chunk and then reports completion.
      iPrintBuffer.Discard();
      iAbortPrinting = true;
    }

    public override void StopThread()
    {
      iStopThread = true;
    }

    public override PrinterStatus GetLastKnownStatus()
    {
      return iReader.LastKnownStatus;
    }

    public override void CheckStatus()
    {
      // tell the reader to get the printers status
      iReader.CheckStatus();
    }

    private void PrintProc()
    {
      // Chunk buffer of KBtPiaPortOffset bytes (20). The reader is serviced between chunks.
      byte[] b = new byte[Core.Ports.MySerialPort.KBtPiaPortOffset];

      while (!iStopThread)
      {
        // Only attempt to open the port if there is data to send or
        // we are reading.
        if (iPrintBuffer.Available > 0 || iReader.Enabled)
        {
          string portName;
          int baudRate;

          lock (iConfigLock)
          {
            // Reset the configuration changed flag each time we lock.
            // This allows us to be signalled by the calling functions.
            iConfigChanged = false;

            portName = iSerialPortName;
            baudRate = iSerialPortBaudRate;
          }

          if (!String.IsNullOrEmpty(portName))
          {
            // Returns null while the port is reserved elsewhere or fails to open. The loop then
            // waits 50 ms and retries.
            iSerialPort =
              Core.Ports.MySerialPort.Reserve(portName, baudRate, 0, -1, 1000, iSerialPortFlags);
          }

          if (iSerialPort != null)
          {
            // Ends on stop, when there is nothing to do, or on a configuration change. The port is
            // then released so the new settings can be reserved.
            while ((iPrintBuffer.Available > 0 || iReader.Enabled)
              && !iStopThread
              && !iConfigChanged)
            {
              int n = iPrintBuffer.Extract(b);
              if (n > 0 && !iStopThread && !iAbortPrinting)
              {
                int w = 0;

                // Loops until the whole chunk is written. Zero or negative results retry with no
                // pause, and only an abort or stop ends the loop.
                while (n > w && !iAbortPrinting && !iStopThread)
                {
                  int x = iSerialPort.Write(b, w, n - w);

                  if (x > 0)
                  {
                    w += x;
                  }
                }
              }
              else
              {
                // Reached when the buffer is empty or after an abort.
                PrintComplete();

                // We have had an abort, or nothing to print, so sleep for a bit.
                Thread.Sleep(50);
              }

              // Alternate between sending print commands and getting info
              // "Request printer status" or reading a "swipe" card.
              if (iReader.Enabled)
              {
                // Only send commands when we have nothing to print.
                // Not sending this allows us to continue printing.
                if (iPrintBuffer.Available <= 0)
                {
                  // Transmit any data if they exist.
                  byte[] cmd = iReader.GetCommand();
                  if (cmd != null)
                  {
                    int cmdSent = iSerialPort.Write(cmd, 0, cmd.Length);

                    // A short write counts as a failed command.
                    if (cmdSent < cmd.Length)
                    {
                      iReader.SendCommandFailed();
                    }
                  }
                }

                // Polled on every pass while the reader is enabled, even during printing.
                int r = iSerialPort.Read(iReadBuffer);

                if (r > 0)
                {
                  iReader.DataReceived(iReadBuffer, r);
                }
              }
            }
            
            // The port stays open; Release only frees it for the next Reserve.
            iSerialPort.Release();
            iSerialPort = null;
          }
          else
          {
            if (iAbortPrinting)
            {
              PrintComplete();
            }

            // If no port found, wait for a bit so we're not busy loopin'
            Thread.Sleep(50);
          }
        }
        else
        {
          // Nothing to send and the reader is disabled, so no port is held.
          PrintComplete();
                
          // Sleep for a second so we're not busy loopin'
          Thread.Sleep(1000);
        }
      }
    }

    /// <summary>
    /// The flag is cleared before the event, so each StartPrinting is reported once.
    /// </summary>
    private void PrintComplete()
    {
      if (iNotifyWhenComplete)
      {
        iNotifyWhenComplete = false;
        OnPrintingComplete();
      }
    }

    private ZaltelioThread iPrintingThread;

    private MySerialPort iSerialPort;

    private string iSerialPortName;
    private int iSerialPortBaudRate;
    private uint iSerialPortFlags;

    private volatile bool iConfigChanged;
    private volatile bool iStopThread;
    private volatile bool iAbortPrinting;
    private volatile bool iNotifyWhenComplete;

    private ByteBuffer iPrintBuffer = new ByteBuffer();
    private byte[] iReadBuffer = new byte[100];

    private Devices.Swipe.SerialSwipeHandler iReader;

    private object iConfigLock = new object();
  }
}
