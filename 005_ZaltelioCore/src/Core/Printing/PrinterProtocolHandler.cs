using System;

using Zaltelio.Debug;


namespace Zaltelio.Core.Printing
{
  /// <summary>
  /// Shared protocol settings, reached through Instance. The command arrays are rebuilt on every
  /// Configure.
  /// </summary>
  public class PrinterProtocolHandler
  {
    private Object        iLock = new Object();
    private PrinterProtocol iProtocol;
    private Boolean       iUseSwipe;
    private Boolean       iDetectPrinter;
    private Byte[]        iStatusCheckCommand;
    private Byte[]        iReadConfigCommand;
    private Byte[]        iSaveConfigCommand;
    private static PrinterProtocolHandler iInstance = new PrinterProtocolHandler();

    public static PrinterProtocolHandler Instance
    {
      get { return iInstance; }
    }

    public PrinterProtocol Protocol
    {
      get { lock(iLock) return iProtocol; }
    }

    public Boolean UseSwipe
    {
      get { return iUseSwipe; }
    }

    public Boolean DetectPrinter
    {
      get { return iDetectPrinter; }
    }

    public Byte[] StatusCheckCommand
    {
      get { lock(iLock) return iStatusCheckCommand; }
    }

    public Byte[] ReadConfigCommand
    {
      get { lock(iLock) return iReadConfigCommand; }
    }

    public Byte[] SaveConfigCommand
    {
      get { lock(iLock) return iSaveConfigCommand; }
    }

    public PrinterProtocolHandler()
    {
    }

    /// <summary>
    /// Returns true only when the protocol itself changed; the flags alone do not count.
    /// </summary>
    public Boolean Configure (PrinterProtocol aProtocol, Boolean aUseSwipe, Boolean aDetectPrinter)
    {
      lock (iLock)
      {
        Boolean lChange = (iProtocol != aProtocol);

        iProtocol = aProtocol;
        iUseSwipe = aUseSwipe;
        iDetectPrinter = aDetectPrinter;

        // Cleared first so a protocol without a case here, such as EscPos, leaves all three
        // commands null.
        iStatusCheckCommand = null;
        iReadConfigCommand = null;
        iSaveConfigCommand = null;

        switch (iProtocol)
        {
          case PrinterProtocol.Woosim:
          {
            // Status polling is set up only when printer detection is on. The Able config commands
            // do not depend on it.
            if (aDetectPrinter)
            {
              iStatusCheckCommand = new Byte[]
                { 0x1B, (Byte)'v'
                };
            }

            break;
          }

          case PrinterProtocol.Able:
          {
            if (aDetectPrinter)
            {
              iStatusCheckCommand = new Byte[]
                { 0x1D, (Byte)'\x05'
                };
            }

            iReadConfigCommand = new Byte[]
              { 0x1D, (Byte)'I', 0x09
              };

            iSaveConfigCommand = new Byte[]
              { 0x1B, (Byte)'X', (Byte)'0'
              };

            break;
          }
        }

        return lChange;
      }
    }

    /// <summary>
    /// aData must hold at least one byte, because only aData[0] is read.
    /// </summary>
    public PrinterStatus ParseStatusResponse (Byte[] aData, Int32 aDataLength)
    {
      PrinterStatus lStatus = PrinterStatus.Unknown;
      Byte lFlags = aData[0];

      switch (Protocol)
      {
        case PrinterProtocol.Able:
        {
          // BIT         FUNCTION
          // 0           Not defined
          // 1, 2        Low battery, battery voltage is 6.25 V or below
          // 3           Printer voltage is low
          // 4           No paper
          // 5, 6        The temperature of the printing head is high
          // 7           Not defined

          lStatus = ((lFlags & 0x38) != 0) ? PrinterStatus.Error : PrinterStatus.Ready;
          break;
        }
          
        case PrinterProtocol.Woosim:
        {
          // HDL-9000 - Byte 1
          // BIT  FUNCTION              HEX         DESCRIPTION
          //  4 
          //  5    Printer Model ID      0x20        Model ID of printer
          //  2
          //  3    Cutter status       0x10/0x00     1 : No cutter, 0 : Cutter
          //  0    Paper sensor        0x01/0x00     1 : No paper, 0 : Paper         

          if ((lFlags & 0x30) == 0x30)
          {
            // Any set bit in 0x03 counts as an error.
            lStatus = ((lFlags & 0x03) == 0x00) ? PrinterStatus.Ready : PrinterStatus.Error;
          }

          break;
        }
      }

      return lStatus;
    }

    /// <summary>
    /// For Able only: returns a command to write back when the 3-byte response has bit 2 of its
    /// first byte clear. Returns null when nothing needs writing.
    /// </summary>
    public Byte[] ParseConfigResponse (Byte[] aData, Int32 aDataLength)
    {
      // Need hack to set Paper End Sensor ON (seems to be OFF by default).

      // ESC X Thermosensitive Paper & Feed Sensor Switching Settings
      // Character string: 1B X
      // n = 9 FEED SENSOR: ON/OFF, PAPER SENSOR: OFF (Factory default)
      // n = 9 FEED SENSOR: ON/OFF, PAPER SENSOR: ON
      // n = 10 FEED SENSOR: OFF, PAPER SENSOR: OFF
      // n = 11 FEED SENSOR: OFF, PAPER SENSOR: ON
      // n = 12 FEED SENSOR: ON/OFF, PAPER BACKING SENSOR: OFF
      // n = 13 FEED SENSOR: ON/OFF, PAPER BACKING SENSOR: ON

      if ((Protocol == PrinterProtocol.Able) && (aDataLength == 3))
      {
        Byte lFlags = aData[0];

        if ((lFlags & 0x04) == 0)
        {
          // Sends the first byte back with bit 2 set.
          return new Byte[] { 0x1B, (Byte)'X', 0x09, (Byte)(lFlags | 0x04)};
        }
      }

      return null;
    }
  }
}
