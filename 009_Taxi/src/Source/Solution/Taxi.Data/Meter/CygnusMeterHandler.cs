/*
 * Reads F1 F2 framed messages from the meter, keeps the latest fare, and reports Hired or EndTrip
 * when the meter's hired state differs from the tracked meter state. ProcessData walks a
 * byte-position state machine held in iRxIndex. When the checksum matches, HandleMessage
 * dispatches on the type byte at index 3.
 */
using Zaltelio.Dispatcher;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.Data.Meter
{
  internal class CygnusMeterHandler : SerialMeterHandler
  {
    private ExternalMeterCommand iCommand = new ExternalMeterCommand(false);
    private ExternalMeterFare iFare = new ExternalMeterFare();
    private byte[] iMessage = new byte[100];
    private int iRxIndex;
    private int iMessageLength;
    private byte iChecksum;

    public CygnusMeterHandler()
      : base(false)
    {
      iSleepPeriod = 250;
    }
    protected override void ProcessData(byte[] aData, int aLength)
    {
      for (int i = 0; i < aLength; i++)
      {
        byte b = aData[i];

        if (iMessage.Length > iRxIndex)
        {
          switch (iRxIndex)
          {
            case 0:       // Wait for 0xF1
              if (b == 0xF1)
              {
                iRxIndex++;
                // The checksum starts from a fixed seed, and each following length and data byte
                // is subtracted from it, with byte arithmetic wrapping around.
                iChecksum = unchecked((byte)(0xF1 + 0x82));
              }
              break;

            case 1:       // Should be 0xF2
              iRxIndex = (b == 0xF2) ? 2 : 0;
              break;

            case 2:       // Length
              iMessageLength = b;
              iChecksum -= b;
              iRxIndex++;
              break;

            default:      // Data
              // Data occupies indices 3 up to length + 1, and the byte arriving at index length +
              // 2 is the checksum. For length 9, data fills indices 3 to 10 and the next byte is
              // compared.
              if (iRxIndex >= iMessageLength + 2)
              {
                if (iChecksum == b) 
                { 
                  HandleMessage();
                }
                iRxIndex = 0;
              }
              else  // more bytes
              {
                iMessage[iRxIndex] = b;
                iChecksum -= b;
                iRxIndex++;
              }
              break;
          }
        }
        else
        {
          // An overlong frame resets the parser, and the byte that overflowed is dropped.
          iRxIndex = 0;
        }
      }
    }

    private void HandleMessage()
    {
      iLogger.Log(iMessage, iMessageLength + 3, "RX: ");

      switch (iMessage[3])
      {
        case 0xC2:
          if (iMessageLength >= 5)
          {
            HandleState(iMessage[4], iMessage[5]);
          }
          break;

        case 0xC7:
          if (iMessageLength >= 9)
          {
            // The fare is two base-100 bytes, so 12 and 34 give 1234; the distance is iMessage[9]
            // * 10 + iMessage[10].
            iFare.SetFare((iMessage[4] * 100u) + iMessage[5]);
            iFare.SetDistance((iMessage[9] * 10u) + iMessage[10]);
          }
          break;
      }
    }

    private void HandleState(byte aState, byte aTariff)
    {
      bool lNowHired = ((aState & 0x0F) != 4); // 4 = Free, all others meaning hired
      bool lMeterOn = TaxiDataSource.Current.ExternalMeterState.Active;

      if (lNowHired != lMeterOn)
      {
        if (lNowHired)
        {
          iCommand.Id = ExternalMeterCommands.Hired;
        }
        else
        {
          iCommand.Id = ExternalMeterCommands.EndTrip;
          iCommand.Fare = iFare;
          // The command takes over the accumulated fare, and a fresh object starts collecting
          // values for the next trip.
          iFare = new ExternalMeterFare();
        }
        ReceivedMeterCommand(iCommand);
      }
    }
  }
}
