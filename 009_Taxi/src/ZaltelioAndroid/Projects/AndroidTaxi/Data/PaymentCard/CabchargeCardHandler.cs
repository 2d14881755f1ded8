/*
 * Answers a card reader's meter enquiries with the current meter snapshot and sends an unsolicited
 * meter event each time the hired state changes. Incoming bytes pass from the base read loop
 * through OnRead into the transceiver. The transceiver calls back through the handler interface:
 * ProcessRxMessage for a complete frame, ProcessRxFailed for a rejected one. Replies go to the
 * transceiver's Send, which returns through the interface Send to the base Write. OnIdle runs on
 * every idle tick of the read thread and compares the meter's hired flag with the last one seen.
 */
using System;
using Zaltelio.Core.Data;
using Zaltelio.Debug;
using Zaltelio.Devices;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Meter;
using Zaltelio.Taxi.Data.Meter.Implementation;

namespace Zaltelio.Taxi.PaymentCard
{
  class CabchargeCardHandler : SerialCardHandler, ICabchargeHandler
  {
    /// <summary>
    /// Manufacturer code included in status and meter data replies.
    /// </summary>
    private const byte KManufacturerID = 171;

    private CabchargeTransceiver iTransceiver;
    /// <summary>
    /// Last hired state seen by OnIdle; it starts false, so a meter that is already hired on the
    /// first idle tick produces a hired event.
    /// </summary>
    private bool iMeterHired;
    /// <summary>
    /// Sequence number carried in every meter event; it starts at 1 and becomes 2 at the first
    /// hire.
    /// </summary>
    private ushort iSequence = 1;

    public CabchargeCardHandler()
    {
      // Set here because base Initialise reserves the port at iBaudRate, and the base default
      // would otherwise be used.
      iBaudRate = 2400;
      iTransceiver = new CabchargeTransceiver(this, Logger);
    }

    public override void Initialise()
    {
      // The port is reserved and the read thread started only when the meter is of another type or
      // on another port; when the meter shares the card reader's port, no reading happens from
      // this instance, yet Ready is still reported.
      if (Configuration.Current.Meter.MeterType != MeterType.Cabcharge ||
          Configuration.Current.Meter.ComPort != Configuration.Current.Swipe.CardReaderComPort)
      {
        base.Initialise();
      }

      iInitialised = true;
      OnHandlerStatusChanged(HandlerStatus.Ready);
    }

    protected override void DoTransaction() { }

    protected override void OnIdle()
    {
      int breaksLength = iTransceiver.OnIdle();

      var meter = TaxiDataSource.Current.GetMeterState();

      if (iMeterHired != meter.Hired)
      {
        iMeterHired = meter.Hired;
        // Only the move into hire advances the sequence, so a hire event and the vacant event that
        // ends it carry the same number.
        if (iMeterHired)
        {
          iSequence++;
        }
        SendMeterEvent(meter);
      }
    }

    protected override void OnRead(byte[] aMessage, int aLength)
    {
      iTransceiver.ProcessRxData(aMessage, aLength);
    }

    void ICabchargeHandler.ProcessRxFailed()
    {
      // A single NAK byte tells the reader the frame was not accepted.
      Write(Packets.Nak, 1);
    }

    void ICabchargeHandler.ProcessRxMessage()
    {
      var message = iTransceiver.Buffer;
      var messageLength = iTransceiver.Length;

      // acknowledge immediately
      Write(Packets.Ack, 1);

      // The first byte selects the enquiry; any other type is acknowledged but gets no reply.
      if (messageLength > 0)
      {
        switch ((char)message[0])
        {
          case '1':

            // Status enquiry needs 'A' as its second character; the reply is "00" followed by the
            // manufacturer code.
            if (messageLength > 1 && message[1] == 'A')
            {
              Logger.Log("Meter Status Enquiry");
              var response = new CabchargeMessage('1');
              response.Add("00");
              response.Add(KManufacturerID);
              iTransceiver.Send(response);
            }
            break;

          case '2':

            Logger.Log("Fare Enquiry");
            var meter = TaxiDataSource.Current.GetMeterState();
            var message2 = new CabchargeMessage('2');
            // Fare reply: state code from GetState, then fare in three BCD units and extras in
            // two.
            message2.Add(GetState(meter));
            message2.AddBcd(meter.Fare, 3);
            message2.AddBcd(meter.Extras, 2);
            iTransceiver.Send(message2);
            break;

          case '3':

            // Here the second byte is compared with the value 1, not the character '1'.
            if (messageLength > 1 && message[1] == 1)
            {
              Logger.Log("Meter Data Enquiry");
              var meter2 = TaxiDataSource.Current.GetMeterState();
              var message3 = new CabchargeMessage('3');
              message3.Add(KManufacturerID);
              message3.Add((byte)3);
              // Distance is sent in whole units: 123 tenths gives 12.
              message3.AddBcd(meter2.DistanceTenths / 10, 3);
              iTransceiver.Send(message3);
            }
            break;
        }
      }
    }

    void ICabchargeHandler.Send(byte[] aTxMessage)
    {
      Write(aTxMessage, aTxMessage.Length);
    }

    private void SendMeterEvent(MeterSnapshot aMeter)
    {
      var message = new CabchargeMessage('B');

      var now = DateTime.Now;
      // Event code 2 when hired and 4 when vacant, followed by local time and date as six one-unit
      // BCD values, with the year reduced to its last two digits.
      message.Add(aMeter.Hired ? (byte)2 : (byte)4);
      message.AddBcd((uint)now.Hour, 1);
      message.AddBcd((uint)now.Minute, 1);
      message.AddBcd((uint)now.Second, 1);
      message.AddBcd((uint)now.Day, 1);
      message.AddBcd((uint)now.Month, 1);
      message.AddBcd((uint)(now.Year % 100), 1);

      message.AddBcd(aMeter.DistanceTenths / 10, 3);

      // Vacant events also carry a value of 1 and the final fare and extras; hired events carry
      // only time, distance and sequence.
      if (!aMeter.Hired)
      {
        message.AddBcd(1, 1);
        message.AddBcd(aMeter.Fare, 3);
        message.AddBcd(aMeter.Extras, 2);
      }

      message.Add(iSequence);

      iTransceiver.Send(message);
    }

    /// <summary>
    /// Checks run in order, so vacant gives "Y1" whatever the other flags are; hired and stopped
    /// gives "00", hired with no fare available gives "Y3", otherwise "Y2".
    /// </summary>
    private string GetState(MeterSnapshot aMeter)
    {
      if (!aMeter.Hired)
      {
        return "Y1";
      }

      if (aMeter.Stopped)
      {
        return "00";
      }

      if (!aMeter.FareAvailable)
      {
        return "Y3";
      }

      return "Y2";
    }

    private class Packets : CabchargeProtocol
    {
      public Packets() { }
      public static readonly byte[] Ack = { Control.ACK };
      public static readonly byte[] Nak = { Control.NAK };
    }
  }
}
