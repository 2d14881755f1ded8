/*
 * Common base for meters that talk over a serial port or over Bluetooth via a handheld.
 * HandleMeter polls the port and passes any data to the subclass's ProcessData, or calls OnIdle
 * when nothing arrived. BluetoothDataReceived pushes data in the same way. iSerial records which
 * route last delivered data, and MeterWrite sends replies back over that route. Receive, idle and
 * write paths all take the re-entrant iLock, so subclasses can write from ProcessData, and
 * ProcessData and OnIdle never run concurrently.
 */
using Zaltelio.Dispatcher;

namespace Zaltelio.Taxi.Data.Meter
{
  internal abstract class SerialMeterHandler : ExternalMeterHandler
  {
    private object iLock = new object();
    private byte[] iRxBuffer = new byte[128];
    private byte iConnectAttempts;
    private bool iRunThreadWithoutSerial;
    private bool iSerialPortOpen;
    private bool iSerial;

    public SerialMeterHandler(bool aRunThreadWithoutSerial)
    {
      iRunThreadWithoutSerial = aRunThreadWithoutSerial;
    }

    // Bluetooth data from handheld
    public override void BluetoothDataReceived(byte[] aData, int aDataLength)
    {
      if (Zaltelio.Parameters.DeviceSecurity.Current.VerboseLogging)
      {
        iLogger.Log(aData, aDataLength, "RX from Bluetooth:");
      }
      lock (iLock)
      {
        iSerial = false;
        iConnected = true;
        iConnectAttempts = 0;
        ProcessData(aData, aDataLength);
      }
    }

    #region ExternalMeterHandler overrides

    protected override bool Init()
    {
      iSerialPortOpen = InitPort();
      // The polling thread runs if the port opened, or without the port when the subclass asked
      // for that.
      return (iSerialPortOpen || iRunThreadWithoutSerial);
    }

    protected override void HandleMeter()
    {
      int lLength = 0;

      if (iSerialPortOpen)
      {
        lLength = MeterPortRead(iRxBuffer);
      }

      lock (iLock)
      {
        if (lLength > 0)
        {
          iSerial = true;
          iConnected = true;
          iConnectAttempts = 0;
          ProcessData(iRxBuffer, lLength);
        }
        else
        {
          // OnIdle runs on every poll that brings no serial data, including when the port never
          // opened.
          OnIdle();
        }
      }
    }

    #endregion ExternalMeterHandler overrides

    protected abstract void ProcessData(byte[] aData, int aLength);

    protected virtual void OnIdle()
    {
    }

    protected void MeterWrite(byte[] aData, int aCount)
    {
      lock (iLock)
      {
        if (iSerial)
        {
          // Writes are dropped when serial is the route but the port is closed.
          if (iSerialPortOpen)
          {
            MeterPortWrite(aData, 0, aCount);
          }
        }
        else
        {
          TaxiDataSource.Current.BluetoothMeterWrite(aData, aCount);
          if (Zaltelio.Parameters.DeviceSecurity.Current.VerboseLogging)
          {
            iLogger.Log(aData, aCount, "TX to Bluetooth:");
          }
        }
      }
    }

    protected void OnTryConnect(bool aReportDisconnected)
    {
      lock (iLock)
      {
        // The first call only counts. Each later call switches between serial and Bluetooth, and
        // with aReportDisconnected the link is marked disconnected from the fourth call on. Any
        // received data resets the count to zero.
        if (iConnectAttempts > 0)
        {
          iSerial = !iSerial;

          if (aReportDisconnected && (iConnectAttempts > 2))
          {
            iConnected = false;
          }
        }
        iConnectAttempts += 1;
      }
    }

    protected void SendAck()
    {
      MeterWrite(Ack, 1);
    }

    protected void SendNak()
    {
      MeterWrite(Nak, 1);
    }
  }
}
