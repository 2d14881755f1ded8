/*
 * Drives a payment terminal (the PIM) that exchanges text command messages over serial, Bluetooth
 * or UDP. OnRead assembles messages from bytes and OnIdle polls UDP; both feed OnReceive, which
 * handles heartbeats, acks, payments and status text. OnIdle also runs the link: it marks the link
 * lost after 6 s of silence and sends a heartbeat every 3 s carrying fare, GPS and dispatch data.
 * It also sends the single message awaiting an ack up to five times, 5 s apart. DoTransaction
 * gives the PIM the amount, then blocks until OnPayment or Abort clears iTransactionInProgress.
 * With a proxy meter, job and dispatch changes set flat-rate and account flags under
 * iTransactionLock, and OnIdle sends them later.
 */
using System;
using System.Text;
using Zaltelio.Core.Data;
using Zaltelio.Core.Gps;
using Zaltelio.Core.Printing;
using Zaltelio.Core.Threading;
using Zaltelio.Debug;
using Zaltelio.Devices;
using Zaltelio.Locales;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Jobs;
using Zaltelio.Taxi.Data.Meter;
using Zaltelio.Taxi.PaymentCard.Implementation;


namespace Zaltelio.Taxi.PaymentCard
{
  class VerifonePimCardHandler : SerialCardHandler
  {
    /// <summary>
    /// Payment type codes; only types strictly between cash and account, that is 2 and 3, count as
    /// a successful card payment.
    /// </summary>
    private const int KPaymentTypeCash = 1;
    private const int KPaymentTypePrivateCard = 3;
    private const int KPaymentTypeAccount = 4;

    private VerifonePimUdpClient iUdpClient;
    /// <summary>
    /// At most one message awaits an ack. Print, SendFlatRate and SendAccountTrip send nothing
    /// while it is set; an "O" reply, five sends or a lost link clears it.
    /// </summary>
    private VerifonePimMessage iTxMessageNeedingAck;
    /// <summary>
    /// Fare reported in heartbeats: either rebuilt from the meter at each heartbeat or set by
    /// DoTransaction for the length of a transaction.
    /// </summary>
    private FareData iFareData;
    private PassiveCardTransaction iLastPassiveTransaction;
    /// <summary>
    /// Non-null only when the meter type is proxy and the given handler is a ProxyMeterHandler;
    /// this gates job tracking, flat rates and heartbeat fare handling.
    /// </summary>
    private ProxyMeterHandler iMeterHandler;
    private uint iFlatRate;
    private uint iSurcharge;
    private int iLastMessageRxTime;
    private int iLastPassiveTransactionTime;
    private int iLastHeartbeatTxTime;
    private int iMessageNeedingAckTxTime;
    private int iTxAttempts;
    private int iLastTrip;
    private bool iConnected;
    private bool iTransactionInProgress;
    private bool iAccountTrip;
    private bool iAccountJob;
    private bool iFareChanged;
    private bool iFlatRateChanged;
    private bool iUsingFlatRate;
    private bool iPickedUp;
    private VerifonePimMessage iRxMessage = new VerifonePimMessage(null);
    private object iTransactionLock = new object();
    /// <summary>
    /// Starts true so the first ReadJob loads the current job.
    /// </summary>
    private bool iJobChanged = true;

    public VerifonePimCardHandler(ExternalMeterHandler aMeterHandler, bool aUdp)
    {
      if (Configuration.Current.Meter.MeterType == MeterType.Proxy)
      {
        iMeterHandler = aMeterHandler as ProxyMeterHandler;
      }

      iRequiresSeparatePrinter = false;
      iPrinter = new ExternalCardPrinter();
      // The first heartbeat is due 3 s after construction, and only once connected.
      iLastHeartbeatTxTime = Environment.TickCount;

      if (aUdp)
      {
        // With UDP, Send uses the UDP client for every outgoing message; incoming bytes from
        // OnRead are still handled too.
        iUdpClient = new VerifonePimUdpClient(Logger);
        iUdpClient.Initialise();
      }

      if (iMeterHandler != null)
      {
        // Job changes are tracked only with a proxy meter, but OnShutdown unsubscribes in every
        // case.
        TaxiDataSource.Current.JobHistory.JobChanged += OnJobChanged;
      }
    }

    public override void Abort()
    {
      lock (iTransactionLock)
      {
        // Clearing the flag releases the wait loop in DoTransaction; it has no effect when no
        // transaction is running.
        if (iTransactionInProgress)
        {
          iTransaction.Status = CardStatus.CardAborted;
          iTransactionInProgress = false;
        }
      }
    }

    public override bool CanStart()
    {
      // Card payments are refused while the meter is on or the proxy meter is active.
      if (Configuration.Current.Meter.UsingMeter && TaxiDataSource.Current.MeterData.MeterOn)
      {
        return false;
      }

      if (iMeterHandler != null && TaxiDataSource.Current.ExternalMeterState.Active)
      {
        return false;
      }

      return base.CanStart();
    }

    protected override void DoTransaction()
    {
      iTransactionInProgress = true;

      // tell the PIM the amount if connected to a proxy meter
      if (iMeterHandler != null)
      {
        // If another message is still awaiting an ack, SendFlatRate sends nothing here.
        SendFlatRate((uint)iTransaction.Total);
      }
      else
      {
        // if not then we need to setup the fare data to send to the PIM

        // take the gratuity off because we want the calculated fare without gratuity
        var surch = iTransaction.Surcharge;
        var tip = iTransaction.Gratuity;
        // Example: total 2500, gratuity 200, surcharge 100 gives fare 2200, with the gratuity in
        // the extras slot. Heartbeats then send Extra 300 and status "H" once, then "T".
        var fare = iTransaction.Total - tip - surch;
        iFareData = new FareData(fare, tip, surch, 0, true, false, false);
        iFareChanged = true;
      }

      // Blocks the transaction thread, polling every 100 ms, until a payment, an abort or
      // shutdown.
      while (iTransactionInProgress && !iShutDown)
      {
        System.Threading.Thread.Sleep(100);
      }

      if (iMeterHandler == null)
      {
        // Dropping the transaction fare lets heartbeats return to the meter fare, or to none.
        iFareData = null;
      }
    }

    protected override void OnShutdown()
    {
      base.OnShutdown();

      TaxiDataSource.Current.JobHistory.JobChanged -= OnJobChanged;

      if (iUdpClient != null)
      {
        iUdpClient.Close();
        iUdpClient = null;
      }
    }

    protected override void OnRead(byte[] aData, int aLength)
    {
      // Bytes are fed one at a time into one reused message, and each message is handled as soon
      // as its last byte arrives.
      for (int i = 0; i < aLength; i++)
      {
        if (iRxMessage.Read((char)aData[i]))
        {
          OnReceive(iRxMessage);
        }
      }
    }

    protected override void OnIdle()
    {
      if (iUdpClient != null)
      {
        var message = iUdpClient.Receive();

        if (message != null)
        {
          OnReceive(message);
        }
      }

      if (iPrinter.CheckActive())
      {
        Print(iPrinter.Data);
      }

      // check if we have lost connection
      if (Environment.TickCount - iLastMessageRxTime > 6000)
      {
        iTxMessageNeedingAck = null;
        SetConnected(false);
      }

      // the connection is live
      if (iConnected)
      {
        if (iTxMessageNeedingAck != null && Environment.TickCount - iMessageNeedingAckTxTime > 5000)
        {
          ResendMessageNeedingAck();
        }

        // send a heartbeat if its time to do so
        if (Environment.TickCount - iLastHeartbeatTxTime > 3000)
        {
          SendHeartbeat();
        }

        lock (iTransactionLock)
        {
          bool meterActive = TaxiDataSource.Current.MeterActive;

          // Clearing this when the meter goes inactive makes the next hire send the account state
          // again if the job is an account job.
          if (!meterActive)
          {
            iAccountTrip = false;
          }

          // A pending flat rate takes priority; the account state is sent only after ReadJob has
          // loaded the current job.
          if (iFlatRateChanged && iUsingFlatRate)
          {
            iFlatRateChanged = false;
            SendFlatRate(iFlatRate);
          }
          else if (meterActive && iAccountTrip != iAccountJob && !iJobChanged)
          {
            SendAccountTrip();
          }
        }
      }
    }

    private void Print(ByteBuffer aData)
    {
      // Nothing is printed while another message awaits its ack, and at most 100 bytes of whole
      // lines are taken per call.
      if (iTxMessageNeedingAck == null)
      {
        byte[] buffer = new byte[100];
        var dataLength = aData.ExtractWholeLines(buffer);

        if (dataLength > 0)
        {
          // find the longest line
          var text = Locale.Current.Encoding.GetString(buffer, 0, dataLength);
          // Every line is padded to the longest so the PIM can split the text by the width given
          // in CEL. For example, "AB\nCDEF\n" gives "AB  CDEF    " with CEL 4, because the
          // trailing newline adds an empty line.
          var lines = text.Replace("\r", string.Empty).Split('\n');

          int characterCount = 0;
          foreach (var line in lines)
          {
            if (line.Length > characterCount)
            {
              characterCount = line.Length;
            }
          }
          
          // make sure that each line is the same length
          // by padding out the end with spaces
          if (characterCount > 0)
          {
            var message = new VerifonePimMessage("PR");
            var sb = new StringBuilder(dataLength);
            foreach (var line in lines)
            {
              sb.Append(line.PadRight(characterCount));
            }
            message.AddValue("CEL", characterCount.ToString());
            message.AddValue("Text", sb.ToString());
            SendMessageNeedingAck(message);
          }
       }
      }
    }

    public void OnMdtStatusChanged()
    {
      if (iMeterHandler == null)
      {
        return;
      }
      
      lock (iTransactionLock)
      {
        // When not busy, the flat rate is dropped and the job is marked for re-reading; when busy,
        // the job is read now.
        iPickedUp = MdtStatus.Instance.PickedUp;

        if (!MdtStatus.Instance.Busy)
        {
          iJobChanged = true;
          iUsingFlatRate = false;
          iFlatRateChanged = false;
        }
        else
        {
          ReadJob();
        }
      }
    }

    private void OnJobChanged()
    {
      // Raised by the job history, possibly from another thread; the flag is set here without the
      // lock.
      iJobChanged = true;
      if (MdtStatus.Instance.Busy)
      {
        ReadJob();
      }
    }

    private void ReadJob()
    {
      lock (iTransactionLock)
      {
        // The job is re-read only after a change. Bit 1 of the fare flags selects a flat rate; a
        // non-cash job marks an account trip.
        if (iJobChanged)
        {
          var job = TaxiDataSource.Current.JobHistory.CurrentJob;

          // set the flat rate
          if (job != null)
          {
            iUsingFlatRate = (job.PriceInfo.FareFlags & 1u) != 0;
            iFlatRate = job.PriceInfo.Fare;
            iAccountJob = !job.IsCash;
          }
          else
          {
            iUsingFlatRate = false;
            iAccountJob = false;
          }

          iFlatRateChanged = true;
          iJobChanged = false;
        }

        // possibility 1: dispatch pre authorised the amount
        var price = (uint)MdtStatus.Instance.PaymentRequired;
        // A non-zero payment required by dispatch overrides the job. For example, a flat rate of
        // 3000 with a required payment of 3500 becomes a flat rate of 3500, marked for sending,
        // and clears the account flag.
        if (price != 0 && (iFlatRate != price || !iUsingFlatRate))
        {
          iAccountJob = false;
          iUsingFlatRate = true;
          iFlatRate = price;
          iFlatRateChanged = true;
        }
      }
    }

    private void OnReceive(VerifonePimMessage aMessage)
    {
      Logger.Log("Recv: " + aMessage.ToString(false));
      // Any message counts as activity and marks the link connected.
      iLastMessageRxTime = Environment.TickCount;
      SetConnected(true);

      string cmd = aMessage.Command;

      if (cmd == "H")
      {
        OnHeartBeat(aMessage);
      }
      else if (cmd == "O")
      {
        if (iTxMessageNeedingAck != null)
        {
          // An "O" clears the pending message whichever message it answers.
          iTxMessageNeedingAck = null;
        }
      }
      else if (cmd == "P")
      {
        // Payment and status messages are acknowledged before they are processed.
        SendAck();
        OnPayment(aMessage.GetIntValue("PayType"),
                  aMessage.GetCurrencyValue("Surch"),
                  aMessage.GetCurrencyValue("Tip"),
                  aMessage.GetCurrencyValue("Total"),
                  aMessage.GetValue("AppCode"),
                  aMessage.GetCardNumber("CardNum"));
      }
      else if (cmd == "S")
      {
        SendAck();
        OnStatus(aMessage.GetValue("Text"));
      }
    }

    private void OnConnection(bool aConnected)
    {
      // The first connection sets the handler as initialised; Offline is reported only after that.
      if (aConnected)
      {
        iInitialised = true;
        OnHandlerStatusChanged(HandlerStatus.Ready);
      }
      else if (iInitialised)
      {
        OnHandlerStatusChanged(HandlerStatus.Offline);
      }
    }

    private void OnHeartBeat(VerifonePimMessage aMessage)
    {
      if (iMeterHandler != null)
      {
        string ts = aMessage.GetValue("TS");
        // "V" from the PIM means vacant; a flat-rate job before pickup is also treated as vacant.
        bool passengerExit = ts == "V";

        lock (iTransactionLock)
        {
          if (iUsingFlatRate && !iPickedUp)
          {
            passengerExit = true;
          }
        }

        if (passengerExit)
        {
          // we don't get a hire earned signal until dispatch say its been picked up so
          // don't
          iMeterHandler.UpdateState(false, false);
          iSurcharge = 0;
        }
        else
        {
          var decimals = Locale.Current.MoneyDecimalPlaceCount;

          // scheme fare
          var fare = aMessage.GetFloatValue("Fare", decimals);
          // Extra, Toll and Tax are summed as extras; the surcharge computed from fare plus extras
          // is later added to DExtra in heartbeats.
          var extras = aMessage.GetFloatValue("Extra", decimals) +
            aMessage.GetFloatValue("Toll", decimals) +
            aMessage.GetFloatValue("Tax", decimals);
          var gratuity = iMeterHandler.MdtExtras.Gratuity;

          var distance = aMessage.GetFloatValue("Ds", 1);
          var tripId = aMessage.GetIntValue("TripNum");

          iSurcharge = TaxiDataSource.Current.CalculateExternalCardSurcharge(fare + extras, false);

          iMeterHandler.SetFare(fare, extras, gratuity, 0, distance);
          iMeterHandler.UpdateState(true, ts == "T");
          // Only positive trip numbers are kept; SendFlatRate sends this number plus one with F1.
          if (tripId > 0)
          {
            iLastTrip = tripId;
          }
        }
      }
    }

    private void OnStatus(string aText)
    {
      OnProgressMessage(aText);
    }

    private void OnPayment(int aType, uint aSurcharge, uint aGratuity, uint aTotal, string aAppCode, string aCardNumber)
    {
      // in certain circumstances (PaymentRequired is non-zero , meter hired or charging) we calculate our
      // own surcharge so use this (unless the PIM sends one that is higher)
      if (iFareData != null && aSurcharge < iFareData.Surcharge)
      {
        aSurcharge = iFareData.Surcharge;
      }

      // Likewise, the surcharge computed from the last heartbeat wins when it is higher.
      if (iMeterHandler != null && aSurcharge < iSurcharge)
      {
        aSurcharge = iSurcharge;
      }

      // Types 2 and 3 succeed, and 3 also marks a private card; 1 (cash) and 4 (account) do not.
      bool success = (KPaymentTypeCash < aType && aType < KPaymentTypeAccount);
      bool privateAccount = (aType == KPaymentTypePrivateCard);

      lock (iTransactionLock)
      {
        if (iTransactionInProgress)
        {
          if (success)
          {
            iTransaction.AuthCode = aAppCode;
            iTransaction.SetCardNumber(aCardNumber);
            // Gratuity is derived: a total of 2700 on a subtotal of 2500 gives 200.
            iTransaction.Gratuity = aTotal - iTransaction.Subtotal;
            iTransaction.PrivateCard = privateAccount;
            iTransaction.Status = CardStatus.CardAccepted;
          }

          // Any payment message ends the running transaction; an unsuccessful type leaves its
          // status unchanged.
          iTransactionInProgress = false;
          return;
        }
      }

      // if a payment was made without an active transaction we pass it
      // over to TaxiLogic (i.e. the PIM was in "passive" mode)
      if (success && aTotal > 0)
      {
        // The same payment repeated within 30 s of the last one is forwarded only once.
        var passiveTransaction =
          new PassiveCardTransaction(aTotal, aSurcharge, aGratuity, aAppCode, aCardNumber, privateAccount);

        // avoid duplicates
        if (iLastPassiveTransaction == null ||
          !passiveTransaction.Equals(iLastPassiveTransaction) ||
          Environment.TickCount - iLastPassiveTransactionTime > 30000)
        {
          iLastPassiveTransaction = passiveTransaction;
          iLastPassiveTransactionTime = Environment.TickCount;

          TaxiLogic.Instance.OnPassiveExternalCardTransaction(passiveTransaction);
        }
      }
    }
    
    private void SetConnected(bool aConnected)
    {
      if (iConnected != aConnected)
      {
        iConnected = aConnected;
        OnConnection(aConnected);
      }
    }

    private void SendAck()
    {
      // Acks are sent once and are not themselves tracked for an ack.
      var message = new VerifonePimMessage("O");
      Send(message);
    }

    private void SendHeartbeat()
    {
      var position = TaxiDataSource.Current.CurrentGpsPosition();
      var driverId = TaxiDataSource.Current.ExternalCardDriverID;

      var heartbeat = new VerifonePimMessage("H");

      // The driver ID is sent only while the driver is working.
      if (MdtStatus.Instance.Working && !string.IsNullOrEmpty(driverId))
      {
        heartbeat.AddValue("DriverId", driverId);
      }

      // only send valid gps readings
      if (position != null)
      {
        // Fix quality is sent with any position, time only when valid, and coordinates, heading
        // and speed only with a fix.
        heartbeat.AddValue("GpsFix", GetGgaFixQuality(position).ToString());

        if (position.TimeValid)
        {
          heartbeat.AddValue("GpsDT", position.UtcTime.ToString("yyyyMMddHHmmss"));
        }

        if (position.HaveFix)
        {
          heartbeat.AddValue("GpsLa", position.LatitudeDegrees.ToString());
          heartbeat.AddValue("GpsLo", position.LongitudeDegrees.ToString());
          heartbeat.AddValue("GpsDir", position.HeadingDegrees.ToString());
          heartbeat.AddValue("GpsSpeed", position.SpeedInKnots.ToString());
        }
      }

      if (Configuration.Current.Meter.UsingMeter)
      {
        var meterData = TaxiDataSource.Current.MeterData;

        // Meter data replaces the fare unless DoTransaction's fare is in place while the meter is
        // off. Any difference in fare, extras or surcharge makes this heartbeat report "H".
        if (iFareData == null || meterData.MeterOn || iFareData.FromMeter)
        {
          var fare = (uint)meterData.AdjustedFare;
          var extras = meterData.Extras;
          var surchage = TaxiDataSource.Current.CalculateExternalCardSurcharge(fare + extras, false);

          iFareChanged = (iFareData == null ||
            iFareData.Fare != fare || iFareData.Extras != extras || iFareData.Surcharge != surchage);

          iFareData = new FareData(fare, extras, surchage, meterData.DistanceTenths, meterData.MeterOn, meterData.MeterCharging, true);
        }
      }

      if (iFareData != null)
      {
        var decimals = Locale.Current.MoneyDecimalPlaceCount;

        // The Extra field carries extras plus surcharge.
        uint extras = (uint)(iFareData.Extras + iFareData.Surcharge);

        heartbeat.AddValue("TS", iFareData.GetStatus(iFareChanged));
        heartbeat.AddValue("TripNum", GetTripNumber().ToString());
        heartbeat.AddFloatValue("Fare", iFareData.Fare.ToString(), decimals);
        heartbeat.AddFloatValue("Extra", extras.ToString(), decimals);
        heartbeat.AddFloatValue("Ds", iFareData.DistanceTenths.ToString(), 1);

        // The change flag lasts for one heartbeat, so later ones report "T" unless the meter is
        // charging.
        iFareChanged = false;
      }

      if (iMeterHandler != null)
      {
        var decimals = Locale.Current.MoneyDecimalPlaceCount;

        uint extras = (uint)(iMeterHandler.MdtExtras.Extras + iSurcharge);
        uint tolls = (uint)(iMeterHandler.MdtExtras.Tolls);

        heartbeat.AddFloatValue("DExtra", extras.ToString(), decimals);
        heartbeat.AddFloatValue("DToll", tolls.ToString(), decimals);
      }

      if (MdtStatus.Instance.Busy)
      {
        heartbeat.AddValue("ResNum", GetBookingId().ToString());
      }

      heartbeat.AddValue("Disp", GetDispatchStatus().ToString());

      iLastHeartbeatTxTime = Environment.TickCount;

      Send(heartbeat);
    }

    private void SendFlatRate(uint aAmount)
    {
      // Dropped, not queued, when another message is pending.
      if (iTxMessageNeedingAck == null)
      {
        // A flat rate needs to be accompanied by a trip number if we are connected to the tablet otherwise
        // it isn't taken into account.
        VerifonePimMessage message;

        // Plain F when dispatch requires no payment; otherwise F1 with the next trip number.
        if (MdtStatus.Instance.PaymentRequired == 0)
        {
          message = new VerifonePimMessage("F");
          message.AddFloatValue("Amount", aAmount.ToString(), Locale.Current.MoneyDecimalPlaceCount);
        }
        else
        {
          message = new VerifonePimMessage("F1");
          message.AddValue("TripNum", (++iLastTrip).ToString());
          message.AddFloatValue("Amount", aAmount.ToString(), Locale.Current.MoneyDecimalPlaceCount);
        }
        
        SendMessageNeedingAck(message);
      }
    }

    private void SendAccountTrip()
    {
      if (iTxMessageNeedingAck == null)
      {
        var message = new VerifonePimMessage("AC");
        // Records the state being sent so OnIdle stops sending once it matches the job; SIG is
        // always "0".
        iAccountTrip = iAccountJob;
        message.AddValue("ON", iAccountTrip ? "1" : "0");
        message.AddValue("SIG", "0");
        SendMessageNeedingAck(message);
      }
    }

    private void SendMessageNeedingAck(VerifonePimMessage aMessage)
    {
      // Replaces any pending message and resets the count; the first send happens immediately.
      iTxMessageNeedingAck = aMessage;
      iTxAttempts = 0;
      ResendMessageNeedingAck();
    }

    private void ResendMessageNeedingAck()
    {
      // Five sends in total, the first plus four resends; after that the message is dropped
      // without notice.
      if (iTxAttempts < 5)
      {
        Send(iTxMessageNeedingAck);
        iMessageNeedingAckTxTime = Environment.TickCount;
        iTxAttempts++;
      }
      else
      {
        iTxMessageNeedingAck = null;
      }
    }

    private void Send(VerifonePimMessage aMessage)
    {
      var data = aMessage.ToArray();

      Logger.Log("Send: " + aMessage.ToString(false));

      if (iUdpClient != null)
      {
        iUdpClient.Send(data, data.Length);
      }
      else
      {
        Write(data, data.Length);
      }
    }

    private uint GetTripNumber()
    {
      if (!Configuration.Current.Meter.UsingMeter)
      {
        return 0;
      }

      // The meter's hiring count serves as the trip number; without a meter it is 0.
      return TaxiDataSource.Current.MeterTotalizer.Totals.NumberOfHirings;
    }

    private long GetBookingId()
    {
      var job = TaxiDataSource.Current.JobHistory.CurrentJob;
      if (job == null)
      {
        return 0;
      }

      return job.JobNumber;
    }

    private int GetDispatchStatus()
    {
      // 0 when not busy, 1 while busy before ringback, 2 after ringback but before pickup, 3 once
      // picked up.
      if (MdtStatus.Instance.Busy)
      {
        if (MdtStatus.Instance.PickedUp)
        {
          return 3;
        }
        if (!MdtStatus.Instance.RingbackDone)
        {
          return 1;
        }
        return 2;
      }
      return 0;
    }

    private int GetGgaFixQuality(AutoPlotPosition aPosition)
    {
      // GGA fix quality: 1 for a GPS fix, 6 (estimated) for another kind of fix, 0 for none.
      if (aPosition.HaveGpsFix)
      {
        return 1;
      }

      if (!aPosition.HaveFix)
      {
        return 0;
      }

      return 6;
    }

    private class FareData
    {
      public readonly uint Fare;
      public readonly uint Extras;
      public readonly uint Surcharge;
      public readonly int DistanceTenths;
      public readonly bool Hired;
      public readonly bool Charging;
      public readonly bool FromMeter;

      public FareData(uint aFare, uint aExtras, uint aSurcharge, int aDistanceTenths,
        bool aHired, bool aCharging, bool aFromMeter)
      {
        Fare = aFare;
        Extras = aExtras;
        Surcharge = aSurcharge;
        DistanceTenths = aDistanceTenths;
        Hired = aHired;
        Charging = aCharging;
        FromMeter = aFromMeter;
      }

      /// <summary>
      /// "V" when vacant; when hired, "H" while charging or on the heartbeat after a fare change,
      /// otherwise "T".
      /// </summary>
      public string GetStatus(bool aFareChanged)
      {
        if (Hired)
        {
          if (Charging || aFareChanged)
          {
            return "H";
          }

          return "T";
        }

        return "V";
      }
    }
  }
}
