using System;
using System.Linq;
using System.Threading;

using Zaltelio.Core.Data;
using Zaltelio.Core.Printing;

namespace Zaltelio.Core.Bluetooth
{
  /// <summary>
  /// Provides access to a card reader over the bluetooth connection.
  /// The Taxi logic receives the card data back as part of the standard response mechanism.
  /// </summary>
  public class BluetoothCardReader : BluetoothThread
  {
    public BluetoothCardReader(BluetoothDevice aDevice)
      : base(aDevice)
    {
    }

    /// <summary>
    /// Write data to the card reader via a bluetooth connection
    /// </summary>
    /// <param name="aData">Data to write</param>
    /// <param name="aCount">Length of the data</param>
    public void Write(byte[] aData, int aCount)
    {
      // Only queues the bytes. ThreadFunction sends them from its own thread on the next pass.
      iWriteBuffer.Append(aData, 0, aCount);
    }

    /// <summary>
    /// Once connected, the inner loop polls about every 10 ms until stop is requested. A failed
    /// Connect is retried after 3 seconds.
    /// </summary>
    protected override void ThreadFunction()
    {
      while (!IsStop())
      {
        if (Connect())
        {
          while (!IsStop())
          {
            int n = ReadFromPort(iReadBuffer);

            if (n > 0)
            {
              TaxiLogic.Instance.OnBluetoothDataReceived(Type, iReadBuffer, n);
            }

            if (iWriteBuffer.Available > 0)
            {
              // Sized to the bytes available now. Anything appended later waits for the next pass.
              byte[] temp = new byte[iWriteBuffer.Available];
              iWriteBuffer.Extract(temp);

              TransmitToPort(temp);
            }

            Thread.Sleep(10);
          }
        }

        Disconnect();
        if (!IsStop())
          Thread.Sleep(3000);
      }
    }
    
    private byte[] iReadBuffer = new byte[1024];
    private ByteBuffer iWriteBuffer = new ByteBuffer();
  }
}
