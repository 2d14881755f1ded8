/*
 * Detects EMTA start and stop messages in a raw byte stream and reports them as Hired or EndTrip.
 * ProcessData appends every byte to iData for logging and counts message bytes in iMessageIndex.
 * The same byte also feeds a sync matcher: alternating 0xAA/0x55 followed by 0x01 starts a
 * message. A message ends at 0xFF or after 25 bytes, and ProcessMessage accepts it only at the
 * exact length expected for its command.
 */
using Zaltelio.Locales;
using Zaltelio.Dispatcher;

namespace Zaltelio.Taxi.Data.Meter
{
  internal class EmtaMeterHandler : SerialMeterHandler
  {
    private byte[] iData = new byte[100];
    private ExternalMeterCommand iCommand = new ExternalMeterCommand(false);
    private int iLength;
    private int iSyncIndex;
    private int iMessageIndex;

    public EmtaMeterHandler()
      : base(false)
    {
      iSleepPeriod = 250;
    }

    protected override void ProcessData(byte[] aData, int aLength)
    {
      for (int i = 0; i < aLength; i++)
      {
        byte b = aData[i];

        if (iLength < iData.Length)
        {
          iData[iLength++] = b;
        }

        // Index 1 means the previous byte was the 0x01 start byte, so this byte is the command.
        if (iMessageIndex == 1)
        {
          iMessageIndex++;
          if (b == 0x0C)
          {
            // START
            iCommand.Id = ExternalMeterCommands.Hired;
          }
          else if (b == 0x0B)
          {
            // STOP
            iCommand.Id = ExternalMeterCommands.EndTrip;
          }
          else
          {
            ResetMessage();
          }
        }
        else if (iMessageIndex > 1)
        {
          iMessageIndex++;

          if ((b == 0xFF)
            || (iMessageIndex > 25))
          {
            ProcessMessage();
          }
        }

        if ((iSyncIndex % 2) == 1)
        {
          // Sync hi byte
          if (b == 0x55)
          {
            iSyncIndex++;
          }
          else
          {
            ResetSync();
          }
        }
        else
        {
          // Sync low byte
          if (b == 0xAA)
          {
            iSyncIndex++;
          }
          else if ((b == 0x01) && ((iSyncIndex >= 8) || ((iSyncIndex >= 2) && (iMessageIndex == 0))))
          {
            iMessageIndex = 1;
            ResetSync();
          }
          else
          {
            ResetSync();
          }
        }
      }
    }

    private void ProcessMessage()
    {
      // iLength and iMessageIndex have advanced together since the 0x01 byte, so this difference
      // is that byte's position in iData. The fields below are read relative to it.
      int lMessageLength = iLength - iMessageIndex;

      // A start message is accepted only when it ends at message index 5, and a stop message only
      // at index 20; any other length is discarded.
      if ((iCommand.Id == ExternalMeterCommands.Hired) && (iMessageIndex == 5))
      {
        ReceivedMeterCommand(iCommand);
      }
      else if ((iCommand.Id == ExternalMeterCommands.EndTrip) && (iMessageIndex == 20))
      {
        uint lDistance = ReadBcd(iData, lMessageLength + 2, 4);
        // The distance is scaled by ten before the locale converts it to tenths.
        int lDistanceTenths = Locale.Current.DistanceToTenths(lDistance * 10);

        iCommand.Fare.SetFare(ReadBcd(iData, lMessageLength + 11, 3));
        iCommand.Fare.SetDistance((uint)lDistanceTenths);

        ReceivedMeterCommand(iCommand);
      }
      ResetMessage();
    }

    private void LogRx()
    {
      if (iLength > 0)
      {
        iLogger.Log(iData, iLength, "RX: ");
        iLength = 0;
      }
    }

    private void ResetSync()
    {
      iSyncIndex = 0;

      // While a message is open, the logged bytes are kept so the whole message stays in iData.
      if (iMessageIndex == 0)
      {
        LogRx();
      }
    }

    private void ResetMessage()
    {
      iMessageIndex = 0;
      LogRx();
    }

    private uint ReadBcd(byte[] aData, int aStart, int aCount)
    {
      uint lResult = 0;

      for (int i = 0; i < aCount; i++)
      {
        byte lByte = aData[aStart + i];

        // Each byte holds two decimal digits, high nibble first; for example, 0x12 0x34 reads as
        // 1234.
        lResult = lResult * 100 + (((lByte / 16u) * 10u) + (lByte % 16u));
      }
      return lResult;
    }
  }
}
