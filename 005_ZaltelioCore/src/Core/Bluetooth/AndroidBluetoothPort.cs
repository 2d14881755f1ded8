/*
 * Wraps an Android RFCOMM socket to one Bluetooth device as a BluetoothPort. Open connects under a
 * lock, and Write sends the whole buffer straight to the socket's output stream. Reads happen in
 * the background: Read takes whatever is already in the shared ByteBuffer and, when no background
 * read is pending, reopens the port if needed and queues a thread-pool callback. Each callback
 * does one blocking read into a temp buffer, appends it, and queues itself again while the port
 * stays open and fewer than 500 bytes are waiting. Failures close the socket and show up as false
 * from the next Read.
 */
using System.Linq;

using Android.Bluetooth;
using Zaltelio.Core.Printing;
using Java.IO;
using Java.Lang;
using Java.Util;

namespace Zaltelio.Core.Bluetooth
{
  class AndroidBluetoothPort : BluetoothPort
  {
    private const string KSppUuid = "00001101-0000-1000-8000-00805f9b34fb";
    /// <summary>
    /// Size of each background read, and the number of buffered bytes at which background reading
    /// pauses until the next Read.
    /// </summary>
    private const int KTempBufferLength = 500;

    public AndroidBluetoothPort(
      BluetoothDeviceType aDeviceType, 
      Android.Bluetooth.BluetoothDevice aDevice)
      : base(BluetoothPortType.Spp)
    {
      iDevice = aDevice;
      iUuid = UUID.FromString(KSppUuid);
    }

    public override bool Open()
    {
      try
      {
        if (iDevice != null)
        {
          lock (iLock)
          {
            // Closes any existing connection so the new socket replaces it.
            Close();

            iSocket = iDevice.CreateRfcommSocketToServiceRecord(iUuid);

            // Blocks until connected; iOpen is set only after this succeeds, so a failed connect
            // leaves the port closed.
            iSocket.Connect();

            iOpen = true;
          }

          return true;
        }
      }
      catch (Java.IO.IOException e)
      {
        e.Dispose();
      }

      return false;
    }

    public override bool Read(byte[] aBuffer, out int aBytesRead)
    {
      bool readResult = true;

      // Buffered bytes are returned first; the background read only refills the buffer.
      aBytesRead = iReadBuffer.Extract(aBuffer);

      if (!iReading)
      {
        // While a read is pending this stays true; otherwise it reports how the last background
        // read ended.
        readResult = iReadResult;

        if (iOpen || Open())
        {
          StartReading();
        }
      }

      return readResult;
    }

    public override bool Write(byte[] aBuffer, out int aBytesWritten)
    {
      aBytesWritten = 0;

      try
      {
        if (iOpen)
        {
          iSocket.OutputStream.Write(aBuffer, 0, aBuffer.Length);
          aBytesWritten = aBuffer.Length;
          return true;
        }
      }
      catch (Java.IO.IOException e)
      {
        e.Dispose();
      }

      return false;
    }

    public override void Close()
    {
      lock (iLock)
      {
        iOpen = false;

        if (iSocket != null)
        {
          try
          {
            iSocket.Close();
          }
          catch (Java.IO.IOException e)
          {
            e.Dispose();
          }
          
          iSocket = null;
        }
      }
    }

    protected override void Dispose(bool aDisposing)
    {
      Close();
    }

    private void StartReading()
    {
      iReading = true;
      System.Threading.ThreadPool.QueueUserWorkItem(ReadCallback);
    }

    private void ReadCallback(object aUnused)
    {
      try
      {
        // Copied to a local so a concurrent Close, which nulls iSocket, cannot change the socket
        // used mid-read.
        Android.Bluetooth.BluetoothSocket socket = iSocket;
        if (iOpen && socket != null)
        {
          int n = socket.InputStream.Read(iTempBuffer, 0, iTempBuffer.Length);

          if (n < 0)
          {
            // Connection lost
            Close();
          }
          else if (0 <= n)
          {
            iReadBuffer.Append(iTempBuffer, 0, n);
            iReadResult = true;

            // Continue reading if the port is open, and we have enough space for another transfer
            if (iOpen && iReadBuffer.Available < KTempBufferLength)
            {
              StartReading();
            }
            else
            {
              // Reading stops here; the next Read queues it again.
              iReading = false;
            }

            return;
          }
        }
      }
      catch (Java.IO.IOException e)
      {
        Close();
        e.Dispose();
      }

      // Reached when the port was closed or the read failed, so the next Read returns false and
      // tries to reopen.
      iReadResult = false;
      iReading = false;
    }
    
    private Android.Bluetooth.BluetoothDevice iDevice;
    private Java.Util.UUID iUuid;
    private Android.Bluetooth.BluetoothSocket iSocket;

    private byte[] iTempBuffer = new byte[KTempBufferLength];
    private ByteBuffer iReadBuffer = new ByteBuffer();
    private bool iReadResult;
    private volatile bool iOpen;
    private volatile bool iReading;

    private object iLock = new object();
  }
}
