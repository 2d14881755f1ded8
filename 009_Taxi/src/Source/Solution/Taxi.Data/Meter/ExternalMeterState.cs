/*
 * Tracks whether the external meter is off, on, or waiting to turn off, and carries out the
 * app-side effects of meter callbacks. OnHired and OnEndTrip re-invoke themselves through
 * Synchroniser when called off its thread, so state changes, server messages and UI calls all run
 * there. OnEndTrip records the last fare and picks the message to send. ProcessMeterOff then
 * completes the hire, unless CanEndHire is false, in which case the state stays OffPending until
 * ProcessPendingMeterOff succeeds.
 */
using System;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.Meter
{
  using Zaltelio.UI.Controls.Window;

  public class ExternalMeterState
  {
    private object iLock = new object();
    /// <summary>
    /// Active is true for both On and OffPending, so handlers that compare against Active see a
    /// pending meter-off as still running.
    /// </summary>
    private State iState = State.Off;
    /// <summary>
    /// Defaults to true, so meter-off completes immediately unless a caller has blocked it.
    /// </summary>
    private bool iCanEndHire = true;
    private uint iLastFare;
    private uint iLastExtras;
    private uint iLastDistance;
    private Globals.MobileToBaseMessage iFareMessage;
    private byte[] iFareData;
    private bool iWithData;

    public enum State
    {
      Off,
      On,
      OffPending
    }

    public ExternalMeterState(bool aWithData)
    {
      iWithData = aWithData;
    }

    #region Callbacks from meter module

    public void OnHired(ExternalMeterCommand aMeterCmd)
    {
      if (Synchroniser.InvokeRequired)
      {
        Synchroniser.Invoke(new Action<ExternalMeterCommand>(this.OnHired), aMeterCmd);
      }
      else
      {
        MeterState = State.On;

        // lRejectJob is the inverse of ForceRejectOfferedJob's result. The meter-on message goes
        // to the server only when it is true and configuration allows, and the same value is
        // passed to MakeBusy.
        bool lRejectJob = !TaxiDataSource.Current.ForceRejectOfferedJob();

        if (lRejectJob)
        {
          //Notify server of new POB status
          if (Zaltelio.Parameters.Configuration.Current.Meter.SendMeterOn)
          {
            SendMeterOn(aMeterCmd);
          }
        }

        TaxiDataSource.Current.iUserInterface.GetKmpInterface().MakeBusy(null,
          Zaltelio.Parameters.DeviceSecurity.Current.SystemSettings.MeterOnImpliesPob,
          lRejectJob);
      }
    }

    public void OnEndTrip(ExternalMeterCommand aMeterCmd)
    {
      if (Synchroniser.InvokeRequired)
      {
        Synchroniser.Invoke(new Action<ExternalMeterCommand>(this.OnEndTrip), aMeterCmd);
      }
      else
      {
        // Stored before the off is processed, so the Last properties are set even if ending the
        // hire stays pending.
        iLastFare = aMeterCmd.Fare.Fare;
        iLastExtras = aMeterCmd.Fare.Extras;
        iLastDistance = aMeterCmd.Fare.Distance;

        // Send fare message
        if (aMeterCmd.Id == ExternalMeterCommands.EndTripNoShout)
        {
          // A zero message type means ProcessMeterOff sends nothing to the server.
          iFareMessage = 0;
          iFareData = null;
        }
        else
        {
          if (iWithData)
          {
            iFareMessage = Globals.MobileToBaseMessage.EXT_METER_OFF_WITH_DATA;
            // The fare payload is built now, so a later deferred off still sends the values from
            // this end-of-trip.
            iFareData = aMeterCmd.ToFareMessage();
          }
          else
          {
            iFareMessage = Globals.MobileToBaseMessage.EXT_METER_OFF;
            iFareData = null;
          }
        }

        if (!ProcessMeterOff())
        {
          MeterState = State.OffPending;
        }
      }
    }

    public bool ProcessPendingMeterOff()
    {
      bool lResult;

      if (Synchroniser.InvokeRequired)
      {
        // Returns false when the meter is not OffPending or the hire still cannot end.
        lResult = (bool)Synchroniser.Invoke(new Func<bool>(this.ProcessPendingMeterOff));
      }
      else
      {
        lResult = (MeterState == State.OffPending) ? ProcessMeterOff() : false;
      }
      return lResult;
    }

		private void SendMeterOn(ExternalMeterCommand aMeterCmd)
		{
			if (iWithData)
			{
        if (aMeterCmd.IncludesTariff)
        {
          // With data enabled, the tariff is sent when the command carries one; without data, only
          // the plain meter-on message is sent.
          TaxiDataSource.Current.TransmitMeterMessage(Globals.MobileToBaseMessage.EXT_METER_ON_WITH_TARIFF, aMeterCmd.Tariff());
        }
        else
        {
			    TaxiDataSource.Current.TransmitMeterMessage(Globals.MobileToBaseMessage.EXT_METER_ON_WITH_DATA, null);
        }
			}
			else
			{
			  TaxiDataSource.Current.TransmitMeterMessage(Globals.MobileToBaseMessage.EXT_METER_ON, null);
			}
		}

    private bool ProcessMeterOff()
    {
      bool lResult = iCanEndHire;

      if (lResult)
      {
        MeterState = State.Off;
        // The state becomes Off before the end-hire notice and the message, so code run from them
        // sees the meter as inactive.
        TaxiDataSource.Current.OnMeterEndHire();

        if ((Zaltelio.Parameters.Configuration.Current.Meter.SendMeterOff) && (iFareMessage != 0))
        {
          TaxiDataSource.Current.TransmitMeterMessageWithRetry(iFareMessage, iFareData);
        }

        TaxiDataSource.Current.iUserInterface.GetKmpInterface().UpdateAutoPlottingState(true);
      }
      return lResult;
    }

    #endregion Callbacks from meter module

    #region Properties

    public bool CanEndHire
    {
      set { iCanEndHire = value; }
    }

    public bool Active
    {
      get { return MeterState != State.Off; }
    }

    public State MeterState
    {
      get
      {
        lock (iLock)
        {
          return iState;
        }
      }
      set
      {
        lock (iLock)
        {
          iState = value;
        }
      }
    }

    public uint LastFare
    {
      get { return iLastFare; }
    }

    public uint LastExtras
    {
      get { return iLastExtras; }
    }

    public uint LastDistance
    {
      get { return iLastDistance; }
    }

    #endregion Properties
  }
}
