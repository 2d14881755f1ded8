/*
 * Speaks the Pulsar ASCII protocol, in which frames begin with '|', end with a carriage return,
 * and carry a two-letter command plus decimal fields. ProcessData collects frame bodies into
 * iMessage. ProcessMessage dispatches on the two letters and answers every frame that is not
 * itself an ACK or NAK. ProcessStatus turns fare messages into Hired or EndTrip commands when the
 * hired flag differs from the data source's meter state. OnIdle polls for status once the meter
 * has been heard from.
 */
using System;
using Zaltelio.Locales;
using System.Text;
using Zaltelio.Dispatcher;

namespace Zaltelio.Taxi.Data.Meter
{
  internal class PulsarMeterHandler : SerialMeterHandler
  {
    private const byte kStart = 0x7c;
    private const byte kEnd = 0x0d;
    private const byte kZero = 0x30;
    private const byte kNine = 0x39;
    private const int kMaxMessageLength = 128;

    private byte[] iTxBuffer = new byte[kMaxMessageLength];
    private byte[] iMessage = new byte[kMaxMessageLength];
    private int iMessageLength;
    private int iLastStatusTime;
    private uint iFare;
    private uint iExtra;
    private uint iDistance;
    /// <summary>
    /// Set by the first complete frame; until then, OnIdle sends no status requests.
    /// </summary>
    private bool iMessageReceived;
    /// <summary>
    /// Kept between messages, so a 'TF' total message leaves it unchanged.
    /// </summary>
    private bool iHired;
    private ExternalMeterCommand iCommand = new ExternalMeterCommand(false);
    private enum Response
    {
      Ack,
      NakMessageError,
      NakUnknownCommand
    }

    public PulsarMeterHandler()
      : base(true)
    {          
      iSerialPortBaudRate = 2400;
      iSleepPeriod = 250;
      iLastStatusTime = Environment.TickCount;
    }

    protected override void OnIdle()
    {
      // Request a status so we can confirm the meter is functioning
      if ((iMessageReceived) && (Environment.TickCount - iLastStatusTime > 5000))
      {
        // Polls with 'RS' when more than 5000 ms pass without a status message. ProcessStatus also
        // resets the timer, so polls go out only when status messages stop.
        SendMessage('R', 'S', null);
        iLastStatusTime = Environment.TickCount;
      }
    }


    protected override void ProcessData(byte[] aData, int aLength)
    {
      for (int i = 0; i < aLength; i++)
      {
        byte b = aData[i];

        switch (b)
        {
          case kStart:      // Start character
            // A start byte discards any partial frame.
            iMessageLength = 0;
            break;

          case kEnd:        // End character
            // A frame needs at least the two command letters; anything shorter is dropped.
            if (iMessageLength > 1)
            {
              ProcessMessage();
            }
            iMessageLength = 0;
            break;

          default:          // Normal data
            // Body bytes beyond 128 are dropped, but the frame still ends at the next carriage
            // return.
            if (iMessageLength < kMaxMessageLength)
            {
              iMessage[iMessageLength++] = b;
            }
            break;
        }
      }
    }

    private void ProcessMessage()
    {
      // Unrecognised primary or secondary letters fall through to an 'NU' reply.
      Response lResponse = Response.NakUnknownCommand;
      char lPrimary = (char)iMessage[0];
      char lSecondary = (char)iMessage[1];

      iMessageReceived = true;

      iLogger.Log("RX: " + Encoding.ASCII.GetString(iMessage, 0, iMessageLength));
      try
      {
        switch (lPrimary)
        {
          case 'T':   // Fare data
            switch (lSecondary)
            {
              case 'A':       // Hired
              case 'T':       // Stopped
                iHired = true;
                lResponse = ProcessStatus();
                break;

              case 'F':       // Total
                lResponse = ProcessStatus();
                break;

              case 'I':       // Time off
                iHired = false;
                lResponse = ProcessStatus();
                break;
            }
            break;

          case 'A':       // Ack
          case 'N':       // Nak
            // ACK and NAK from the meter are logged but get no reply.
            return;
        }
      }
      catch (PulsarMessageException)
      {
        // A non-digit in any fare field makes ProcessStatus throw, and the reply becomes 'NK'.
        lResponse = Response.NakMessageError;
      }

      SendAck(lResponse);
    }

    private Response ProcessStatus()
    {
      bool lFareValid = false;

      iLastStatusTime = Environment.TickCount;

      // The fields need at least 16 body bytes: letters at 0-1, fare digits at 2-7, extras at 8-11
      // and distance at 12-15.
      if (iMessageLength > 15)
      {
        iFare = ReadUint(2, 6);
        iExtra = ReadUint(8, 4);
        iDistance = ReadUint(12, 4);

        lFareValid = true;
      }

      // Comparing with the data source's meter state means only a change is reported; an end
      // without valid fare fields raises no EndTrip.
      if (iHired != TaxiDataSource.Current.MeterActive)
      {
        if (iHired)       // Meter Hired
        {
          iCommand.Id = ExternalMeterCommands.Hired;
          ReceivedMeterCommand(iCommand);
        }
        else if (lFareValid)
        {
          iCommand.Fare.SetFare(iFare);
          iCommand.Fare.SetExtras(iExtra);
          iCommand.Fare.SetDistance(iDistance);
          iCommand.Id = ExternalMeterCommands.EndTrip;
          ReceivedMeterCommand(iCommand);
        }
      }
      return Response.Ack;
    }

    private void SendAck(Response aResponse)
    {
      // Reply letters are 'AK' for Ack, 'NU' for an unknown command and 'NK' for a message error.
      char lPrimary = 'N';
      char lSecondary = 'K';

      switch (aResponse)
      {
        case Response.Ack:
          lPrimary = 'A';
          break;

        case Response.NakUnknownCommand:
          lSecondary = 'U';
          break;
      }

      SendMessage(lPrimary, lSecondary, null);
    }

    private void SendMessage(char aPrimary, char aSecondary, byte[] aData)
    {
      int lTxLength = 3;

      iTxBuffer[0] = kStart;
      iTxBuffer[1] = (byte)aPrimary;
      iTxBuffer[2] = (byte)aSecondary;
      if ((aData != null) && (aData.Length > 0))
      {
        Buffer.BlockCopy(aData, 0, iTxBuffer, lTxLength, aData.Length);
        lTxLength += aData.Length;
      }
      iTxBuffer[lTxLength++] = kEnd;

      // The log shows the frame without its start and end bytes.
      iLogger.Log("TX: " + Encoding.ASCII.GetString(iTxBuffer, 1, lTxLength - 2));
      MeterWrite(iTxBuffer, lTxLength);
    }

    private uint ReadUint(int aOffset, int aLength)
    {
      uint lResult = 0;

      // Digits are read from the last position back to the first, so the first byte becomes the
      // least significant; for example, '1','2','3' give 321.
      for (int i = aOffset + aLength - 1; i >= aOffset; i--)
      {
        byte b = iMessage[i];

        if ((b < kZero) || (b > kNine))
        {
          throw new PulsarMessageException();
        }

        lResult *= 10;
        lResult += (uint)(b - kZero);
      }
      return lResult;
    }
  }

  /// <summary>
  /// Thrown by ReadUint on a non-digit and caught in ProcessMessage.
  /// </summary>
  internal class PulsarMessageException : Exception
  {
    public PulsarMessageException()
    {
    }
  }
}
