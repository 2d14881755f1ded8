using System;
using System.Collections.Generic;
using System.Linq;

using Zaltelio.Core.Bluetooth.Pia;
using Zaltelio.OperatingSystems;

namespace Zaltelio.Core.Ports
{
  /// <summary>
  /// Registry of shared ports keyed by fixed-up name. iSharedPorts is only touched on the UI
  /// thread: Get and Reserve marshal themselves there, and Find and Add assert it.
  /// </summary>
  public abstract class MySerialPort : SharedSerialPort
  {
    public const string KBtPiaPrefix = "BT-PIA";
    public const int KBtPiaPortOffset = 20;

    /// <summary>
    /// Changes the behaviour of the Open function by ignoring flow control on 
    /// serial port reads while a write is in progress; this allows transmissions
    /// on XON/XOFF ports even when an XOFF has been received from the port.
    /// </summary>
    public const uint OpenFlagsXonXoffDuringTx = 0x01;

    /// <summary>
    /// Set by Reserve and cleared by Release. While it is set, Reserve returns null for this port.
    /// </summary>
    private bool iReserved;

    /// <summary>
    /// Opens the serial port with the specified flags.
    /// </summary>
    /// <param name="aBaudRate">Baud rate to open the port at</param>
    /// <param name="aReadTimeout">Read timeout</param>
    /// <param name="aReadNextByteTimeout">Read next byte timeout</param>
    /// <param name="aWriteTimeout">Write timeout</param>
    /// <param name="aFlags">Open flags</param>
    public abstract bool Open(int aBaudRate, int aReadTimeout, int aReadNextByteTimeout, int aWriteTimeout, uint aFlags);

    /// <summary>
    /// Closes the port
    /// </summary>
    public abstract void Close();

    /// <summary>
    /// Populates the passed buffer with data from the port.
    /// 
    /// Returns -ve on error, 0 on timeout, or the number of bytes transferred if successful.
    /// </summary>
    /// <param name="aBuffer">Destination buffer</param>
    public abstract int Read(byte[] aBuffer);

    /// <summary>
    /// Populates the given data to the serial port
    /// 
    /// Returns -ve on error, 0 on timeout, or the number of bytes transferred if successful.
    /// </summary>
    /// <param name="aData">Stream to transmit</param>
    /// <param name="aOffset">Offset to start transmit</param>
    /// <param name="aCount">Number of bytes to transmit</param>
    public abstract int Write(byte[] aData, int aOffset, int aCount);

    protected MySerialPort(string aPortName)
      : base(aPortName)
    {
    }

    public static MySerialPort Create(string aPortName)
    {
      // "BT-PIA3" gives index 3. Int32.Parse throws if the rest of the name is not a number.
      if (aPortName.StartsWith(KBtPiaPrefix))
      {
        return new BtPiaSerialPort(aPortName, Int32.Parse(aPortName.Substring(KBtPiaPrefix.Length)));
      }
      else
      {
        return new DefaultSerialPort(aPortName);
      }
    }

    private delegate Core.Ports.SharedSerialPort GetPortDelegate(string aPortName);

    /// <summary>
    /// Returns the existing port unchanged, neither reopened nor reserved. Otherwise it opens a new
    /// one at 9600 baud with flags 0. Returns null if that open fails.
    /// </summary>
    public static SharedSerialPort Get(string aPortName)
    {
      // Re-runs on the UI thread, which owns iSharedPorts.
      if (Zaltelio.UI.Controls.Window.Synchroniser.IsInvokeRequired())
      {
        return (SharedSerialPort)(Zaltelio.UI.Controls.Window.Synchroniser.DoInvoke(
          new GetPortDelegate(Get),
          new object [] { (object)aPortName }));
      }

      MySerialPort port = Find(aPortName);

      if (port == null)
      {
        port = Add(aPortName, 9600, -1, -1, 0, 0);
      }

      return port;
    }

    private delegate MySerialPort ReservePortDelegate(
      string aPortName, int aBaudRate,
      int aReadTimeout, int aReadNextByteTimeout, int aWriteTimeout,
      uint aFlags);

    /// <summary>
    /// Reserves the specified serial port, if the port is already opened/reserved,
    /// it will return null.
    /// </summary>
    /// <param name="aPortName">Name of the port to reserve</param>
    /// <param name="aBaudRate">Baud rate of the port</param>
    /// <param name="aReadTimeout">Read timeout</param>
    /// <param name="aReadNextByteTimeout">Read next byte timeout</param>
    /// <param name="aWriteTimeout">Write timeout</param>
    /// <param name="aFlags">Open flags</param>
    public static MySerialPort Reserve(string aPortName, int aBaudRate,
      int aReadTimeout, int aReadNextByteTimeout, int aWriteTimeout, uint aFlags)
    {
      if (Zaltelio.UI.Controls.Window.Synchroniser.IsInvokeRequired())
      {
        return (MySerialPort)(Zaltelio.UI.Controls.Window.Synchroniser.DoInvoke(
          new ReservePortDelegate(Reserve),
          new object[] { (object)aPortName, (object)aBaudRate,
            (object)aReadTimeout, (object)aReadNextByteTimeout, (object)aWriteTimeout,
            (object)aFlags }));
      }

      // A new port is opened by Add. An existing port is reopened with these settings only if
      // unreserved. A reserved port or a failed open gives null.
      MySerialPort port = Find(aPortName);
      
      if (port == null)
      {
        port = Add(aPortName, aBaudRate, aReadTimeout, aReadNextByteTimeout, aWriteTimeout, aFlags);
      }
      else if (port.iReserved || !port.Open(aBaudRate, aReadTimeout, aReadNextByteTimeout, aWriteTimeout, aFlags))
      {
        return null;
      }

      // Add returns null when its open fails, and that null is the result.
      if (port != null)
      {
        port.iReserved = true;
      }

      return port;
    }

    /// <summary>
    /// Opens the serial port at the given baud with default flags.
    /// 
    /// Note that for reservation, use Reserve instead.
    /// </summary>
    /// <param name="aBaudRate">Port baud rate</param>
    /// <param name="aReadTimeout">Read timeout</param>
    /// <param name="aReadNextByteTimeout">Read next byte timeout</param>
    public bool Open(int aBaudRate, int aReadTimeout, int aReadNextByteTimeout)
    {
      // Defaults are a 2000 write timeout and flags 0.
      return Open(aBaudRate, aReadTimeout, aReadNextByteTimeout, 2000, 0);
    }

    public bool Open(int aBaudRate, int aReadTimeout, int aReadNextByteTimeout, int aWriteTimeout)
    {
      return Open(aBaudRate, aReadTimeout, aReadNextByteTimeout, aWriteTimeout, 0);
    }

    /// <summary>
    /// Reads into the buffer: Success with the byte count, E_ERROR_SERIAL_NO_DATA on timeout, ErrorPortClosed on error.
    /// </summary>
    public OpSystem.HResult Read(byte[] aBuffer, out uint aBytesRead)
    {
      int count = Read(aBuffer);
      // Negative counts are errors, so the out count is clamped to 0 rather than cast to a huge
      // uint.
      aBytesRead = count > 0 ? (uint)count : 0;

      if (count < 0)
      {
        return OpSystem.HResult.ErrorPortClosed;
      }

      return count == 0 ? OpSystem.HResult.E_ERROR_SERIAL_NO_DATA : OpSystem.HResult.Success;
    }

    /// <summary>
    /// Writes the whole buffer: Success if it was all written, else ErrorPortClosed.
    /// </summary>
    public OpSystem.HResult Write(byte[] aData)
    {
      // A partial write also gives ErrorPortClosed.
      return Write(aData, 0, aData.Length) == aData.Length ? OpSystem.HResult.Success : OpSystem.HResult.ErrorPortClosed;
    }

    /// <summary>
    /// Starts counting pulses on the port's ring indicator line (see GetPulseCount)
    /// </summary>
    public virtual void StartPulseCount()
    {
    }

    public virtual void StopPulseCount()
    {
    }

    /// <summary>
    /// Lets the next Reserve take the port. It stays open and registered.
    /// </summary>
    public void Release()
    {
      iReserved = false;
    }

    /// <summary>
    /// Ports are only added, never removed, so a name keeps the same instance for the life of the
    /// process.
    /// </summary>
    private static List<MySerialPort> iSharedPorts = new List<MySerialPort>();
    
    /// <summary>
    /// Finds a serial port
    /// </summary>
    /// <param name="aPortName">Name of the port to find</param>
    private static MySerialPort Find(string aPortName)
    {
      Zaltelio.UI.Controls.Window.Synchroniser.AssertSynchronized();

      // Names are stored fixed up, so the lookup must use the same form: "COM1" matches "COM1:".
      string name = SharedSerialPort.FixName(aPortName);

      foreach (MySerialPort p in iSharedPorts)
      {
        if (p.Name == name)
        {
          return p;
        }
      }
      return null;
    }

    private static MySerialPort Add(string aPortName, int aBaudRate,
      int aReadTimeout, int aReadNextByteTimeout, int aWriteTimeout, uint aFlags)
    {
      Zaltelio.UI.Controls.Window.Synchroniser.AssertSynchronized();

      MySerialPort port = Create(aPortName);

      // Only ports that open are registered. A failed one is closed and dropped, so a later call
      // tries again.
      if (port.Open(aBaudRate, aReadTimeout, aReadNextByteTimeout, aWriteTimeout, aFlags))
      {
        iSharedPorts.Add(port);

        return port;
      }
      else
      {
        port.Close();

        return null;
      }
    }
  }
}
