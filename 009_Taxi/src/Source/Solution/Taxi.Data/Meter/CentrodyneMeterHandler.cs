/*
 * Decodes Centrodyne-style frames from the meter link and turns them into Hired and EndTrip
 * commands. ProcessData reassembles STX-framed bytes into iBuffer. Once the length and XOR check
 * agree, ProcessMessage acknowledges the message and dispatches it. A change to vacant while the
 * meter is active stores a provisional fare and sends a fare request, which OnIdle resends if
 * unanswered. Either the fare reply (HandleFare) or giving up on the request leads to EndTrip,
 * which reports only when the last state was vacant. Fare fields are ASCII decimal digits read by
 * GetValue.
 */
using System;
using Zaltelio.Dispatcher;

namespace Zaltelio.Taxi.Data.Meter
{
  internal class CentrodyneMeterHandler : SerialMeterHandler
  {
    private const byte STX = 0x02;
    private const byte ETX = 0x03;
    private const byte kMessageStateChange = 0x41;
    private const byte kMessageRequestFare = 0x44;
    private const byte kMessageFareData = 0x4B;
    private const byte kMessageAck = 0x5A;
    private const byte kMessageNak = 0x59;
    private const byte kVacant = 0x30;
    private const byte kHired = 0x31;
    private const byte kTimeOff = 0x32;
    /// <summary>
    /// Received layout in iBuffer: the command is at 0, the data length at 1, and data starts at 2
    /// (the state byte for a state change), followed by the check byte.
    /// </summary>
    private const int kOffsetLength = 1;
    private const int kOffsetState = kOffsetLength + 1;

    /// <summary>
    /// One command object is reused for every report, so its fare fields keep the last values set
    /// on it.
    /// </summary>
    private ExternalMeterCommand iCommand = new ExternalMeterCommand(false);
    private byte[] iBuffer = new byte[260];
    private byte[] iAck;
    private byte[] iRequestFare;
    private int iRxLength;
    private int iTxTime;
    private int iTxAttempts;
    private uint iFare;
    private uint iExtras;
    private uint iDistance;
    /// <summary>
    /// This is a running XOR from STX through the last stored byte; a correct frame leaves it zero
    /// once the check byte has been folded in.
    /// </summary>
    private byte iCheck;
    private byte iState;
    private bool iRequestingFare;

    public CentrodyneMeterHandler()
      : base(true)
    {
      iSerialPortBaudRate = 9600;
      iSleepPeriod = 150;

      // BuildMessage(kMessageAck, null, 0) gives five bytes: STX, command, zero length, check byte
      // and ETX. Both fixed messages are built once and resent unchanged.
      iAck = BuildMessage(kMessageAck, null, 0);
      iRequestFare = BuildMessage(kMessageRequestFare, null, 0);
    }

    protected override void ProcessData(byte[] aData, int aLength)
    {
      iLogger.Log(aData, aLength, "RX:");

      for (int i = 0; i < aLength; i++)
      {
        byte b = aData[i];
        // This is true once command, length and every data byte are in (length + 2 bytes). The
        // next byte is then the check byte, and it is stored even when it equals STX or ETX.
        bool lMessageBytesFull = ((iRxLength > kOffsetState) && (iRxLength == iBuffer[kOffsetLength] + kOffsetState));

        if ((b == STX) && (!lMessageBytesFull))
        {
          // A new STX restarts the frame and seeds the check with STX, matching how BuildMessage
          // computes it.
          iRxLength = 0;
          iCheck = b;
        }
        else if ((b == ETX) && (!lMessageBytesFull))
        {
          // Verify XOR checksum of each byte after STX and up to this one
          if ((iRxLength > kOffsetState) && (iCheck == 0) && (iRxLength == iBuffer[kOffsetLength] + kOffsetLength + kOffsetState))
          {
            // Only length + 3 stored bytes (command, length, data, check byte) are accepted. For
            // example, a zero-length message needs exactly three stored bytes before ETX.
            ProcessMessage();
          }
        }
        else if (iRxLength < iBuffer.Length)
        {
          iBuffer[iRxLength] = b;
          ++iRxLength;
          iCheck ^= b;
        }
      }
    }

    protected override void OnIdle()
    {
      // Resends the fare request once more than 1000 ms have passed since the last send, measured
      // by TickCount subtraction. iTxAttempts already counts the first send made in
      // HandleStateChange, so at most three requests go out.
      if ((iRequestingFare) && (Environment.TickCount - iTxTime > 1000))
      {
        if (iTxAttempts < 3)
        {
          iTxAttempts++;
          iTxTime = Environment.TickCount;
          Send(iRequestFare);
        }
        else
        {
          // Give up
          iRequestingFare = false;
          // After the third unanswered request, the trip ends with the provisional fare and extras
          // from the vacant state message and a distance of zero.
          EndTrip();
        }
      }
    }

    private void ProcessMessage()
    {
      byte lCommand = iBuffer[0];
      byte lLength = iBuffer[1];

      // Every message except ACK and NAK is acknowledged, and the ACK is sent before the message
      // is acted on.
      switch (lCommand)
      {
        case kMessageFareData:
          Send(iAck);
          HandleFare();
          break;

        case kMessageStateChange:
          Send(iAck);
          HandleStateChange();
          break;

        case kMessageNak:
        case kMessageAck:
          break;

        default:
          Send(iAck);
          break;
      }
    }

    private void HandleFare()
    {
      // Offsets index iBuffer, so offset 4 is the third data byte; the fare takes 6 digits, extras
      // 4 and distance 5.
      iFare = GetValue(4, 6);
      iExtras = GetValue(18, 4);
      iDistance = GetValue(33, 5);
      iRequestingFare = false;

      EndTrip();
    }

    private void HandleStateChange()
    {
      // Read before the new state is stored, so it reflects whether a trip was already running.
      bool lMeterOn = TaxiDataSource.Current.ExternalMeterState.Active;

      iState = (byte)iBuffer[kOffsetState];

      switch (iState)
      {
        case kVacant:
          if (lMeterOn)
          {
            // These are provisional values, kept in case the fare request is never answered. A
            // repeated vacant message while a request is pending refreshes them without restarting
            // the retry count.
            iFare = GetValue(kOffsetState + 2, 5);
            iExtras = GetValue(9, 4);
            iDistance = 0;

            if (!iRequestingFare)
            {
              iRequestingFare = true;
              iTxTime = Environment.TickCount;
              iTxAttempts = 1;
              Send(iRequestFare);
            }
          }
          break;

        case kHired:
        case kTimeOff:
          // Both hired and time-off report Hired, and only when the meter is not yet active, so
          // repeated state messages raise no duplicate command.
          if (!lMeterOn)
          {
            iCommand.Id = ExternalMeterCommands.Hired;
            ReceivedMeterCommand(iCommand);
          }
          break;
      }
    }

    private void EndTrip()
    {
      // iState holds the last state-change value, so a fare reply that arrives after the meter has
      // gone hired again, or when no trip is active, ends nothing.
      if ((iState == kVacant) && TaxiDataSource.Current.ExternalMeterState.Active)
      {
        iCommand.Fare.SetFare(iFare);
        iCommand.Fare.SetExtras(iExtras);
        iCommand.Fare.SetDistance(iDistance);
        iCommand.Id = ExternalMeterCommands.EndTrip;
        ReceivedMeterCommand(iCommand);
      }
    }

    private void Send(byte[] aMessage)
    {
      int lLength = aMessage.Length;

      iLogger.Log(aMessage, lLength, "TX:");
      MeterWrite(aMessage, lLength);
    }

    private uint GetValue(int aOffset, int aCount)
    {
      uint lResult = 0;

      for (int i = 0; i < aCount; i++)
      {
        // Each byte is taken as an ASCII digit; for example, "0125" at the offset gives 125.
        uint c = (uint)(iBuffer[aOffset + i] - 0x30);

        lResult = (lResult * 10) + c;
      }
      return lResult;
    }

    private byte[] BuildMessage(byte aCommand, byte[] aData, byte aLength)
    {
      // The frame holds STX, command, length, data, check byte and ETX, so its size is 5 +
      // aLength.
      byte[] lResult = new byte[5 + aLength];
      byte lCheckByte = (byte)STX;
      int i;

      lResult[0] = (byte)STX;
      lResult[1] = aCommand;
      lResult[2] = aLength;
      lCheckByte ^= aCommand;
      lCheckByte ^= aLength;

      for (i = 0; i < aLength; i++)
      {
        byte b = aData[i];

        lResult[3 + i] = b;
        lCheckByte ^= b;
      }

      lResult[3 + aLength] = lCheckByte;
      lResult[4 + aLength] = (byte)ETX;

      return lResult;
    }
  }
}
