/*
 * Base for card readers that receive one byte stream from either a reserved serial port or a
 * Bluetooth link. Initialise reserves the port and starts a background thread running ReadLoop.
 * That loop passes each received chunk to the subclass's OnRead; when nothing arrives, it calls
 * OnIdle and sleeps 100 ms. Both read sources and every write share one lock. The source of the
 * most recent read decides where Write sends. Once iShutDown is set the loop ends and OnShutdown
 * releases the port.
 */
using System;
using System.Threading;
using Zaltelio.Core.Ports;
using Zaltelio.Core.Threading;
using Zaltelio.Debug;
using Zaltelio.Devices;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;


namespace Zaltelio.Taxi.PaymentCard
{
  abstract class SerialCardHandler : ExternalCardHandler
  {
    public SerialCardHandler()
    {
      iPort = Configuration.Current.Swipe.CardReaderComPort;
      iVerboseLogging = DeviceSecurity.Current.VerboseLogging;

      iLogger.Open("\\SerialCardHandler.log");

      // Keeps GPS handling from opening the card reader's port.
      Device.Current.AddSerialPortToIgnoreForGps(iPort);
    }

    private MySerialPort iSerialPort;
    private ZaltelioThread iThread;

    private string iPort;
    private bool iVerboseLogging;
    /// <summary>
    /// True when the latest data came from the serial port; it starts false, so writes go to
    /// Bluetooth until the first serial read.
    /// </summary>
    private bool iSerial;
    private DebugLogger iLogger = new DebugLogger();
    private object iLock = new object();

    public override void Initialise()
    {
      try
      {
        iLogger.Log("Opening port {0} at {1} baud", iPort, iBaudRate);
        iSerialPort = MySerialPort.Reserve(iPort, iBaudRate, 0, -1, 2000, 0);
        // A failed reservation is only logged; the thread is still started, and the loop then just
        // calls OnIdle every 100 ms.
        if (iSerialPort == null)
        {
          iLogger.Log("Failed to open " + iPort);
        }

        iThread = new ZaltelioThread("SerialCardHandler", ReadLoop);
        iThread.Start();
      }
      catch (Exception e)
      {
        iLogger.Log("Initialise failed: " + e.Message);
      }
    }

    public override void OnBluetoothRead(byte[] aMessage, int aLength)
    {
      lock (iLock)
      {
        // Marking the source before OnRead makes any reply written during that call go back over
        // Bluetooth.
        iSerial = false;
        OnRead(aMessage, aLength);
      }
    }

    protected DebugLogger Logger { get { return iLogger; } }

    /// <summary>
    /// Subclasses change this in their constructor, before Initialise reserves the port.
    /// </summary>
    protected int iBaudRate = 9600;

    protected abstract void OnRead(byte[] aMessage, int aLength);
    protected abstract void OnIdle();

    protected virtual void OnShutdown()
    {
      if (iSerialPort != null)
      {
        iSerialPort.Release();
      }
    }

    /// <summary>
    /// Returns the number of bytes written; this is 0 after shutdown or with no port, and on the
    /// Bluetooth path it is whatever that write call returns.
    /// </summary>
    protected int Write(byte[] aMessage, int aLength)
    {
      int result = 0;

      lock (iLock)
      {
        if (!iShutDown)
        {
          if (iVerboseLogging)
          {
            iLogger.Log(aMessage, aLength, "TX");
          }

          if (iSerial)
          {
            if (iSerialPort != null)
            {
              result = iSerialPort.Write(aMessage, 0, aLength);
            }
          }
          else
          {
            return TaxiDataSource.Current.BluetoothCardReaderWrite(aMessage, aLength);
          }
        }
      }
      return result;
    }
    
    private void ReadLoop()
    {
      // Reads arrive in chunks of up to 100 bytes, so any message framing across chunks is left to
      // OnRead.
      var buffer = new byte[100];

      while (!iShutDown)
      {
        int received = 0;

        if (iSerialPort != null)
        {
          received = iSerialPort.Read(buffer);
        }

        if (received > 0)
        {
          if (iVerboseLogging)
          {
            iLogger.Log(buffer, received, "RX");
          }

          // Setting the source and calling OnRead under the lock keeps a Bluetooth read from
          // interleaving with this one.
          lock (iLock)
          {
            iSerial = true;
            OnRead(buffer, received);
          }
        }
        else
        {
          // OnIdle also runs under the lock so idle work never overlaps read handling, but the
          // lock is released before the sleep.
          lock (iLock)
          {
            OnIdle();
          }
          Thread.Sleep(100);
        }

      }

      // Runs on the read thread after the loop ends, so the port is released here only if
      // Initialise started the thread.
      OnShutdown();
    }
  }
}
