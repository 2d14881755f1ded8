/*
 * Meter handler fed by direct calls rather than a byte stream: SetFare stores the latest fare, and
 * UpdateState reports hired-state changes. Both raise commands through ReceivedMeterCommand,
 * copying the fare under iLock so a concurrent SetFare cannot change it mid-copy.
 */
using Zaltelio.Locales;
using Zaltelio.Dispatcher;

namespace Zaltelio.Taxi.Data.Meter
{
  internal class ProxyMeterHandler : ExternalMeterHandler
  {
    private object iLock = new object();
    private ExternalMeterFare iFare;

    public ProxyMeterHandler()
    {
      iFare = new ExternalMeterFare();
    }

    public void SetFare(uint aFare, uint aExtras, int aGratuity, int aWaitingTimeMinutes, uint aDistance)
    {
      uint lOldFare;
      uint lOldExtras;

      lock (iLock)
      {
        lOldFare = iFare.Fare;
        lOldExtras = iFare.Extras;
        iFare.SetFare(aFare);
        iFare.SetExtras(aExtras);
        iFare.Gratuity = aGratuity;
        iFare.WaitingTimeMinutes = aWaitingTimeMinutes;
        iFare.SetDistance(aDistance);
      }
      // FareRequested is checked first, so the MDT request flag is always read and cleared here. A
      // change only in gratuity, waiting time or distance raises nothing unless a fare was
      // requested.
      if ((MdtExtras.FareRequested) || (lOldFare != aFare) || (lOldExtras != aExtras))
      {
        ExternalMeterCommand lCommand = new ExternalMeterCommand(false);

        iLogger.Log("Fare received");
        lCommand.Id = ExternalMeterCommands.FareReceived;
        lock (iLock)
        {
          lCommand.Fare.CopyFrom(iFare);
        }
        ReceivedMeterCommand(lCommand);
      }
    }

    public void UpdateState(bool aHired, bool aStopped)
    {
      bool lMeterOn = TaxiDataSource.Current.ExternalMeterState.Active;

      // A command is raised only when the reported hired state differs from the current meter
      // state.
      if (aHired != lMeterOn)
      {
        ExternalMeterCommand lCommand = new ExternalMeterCommand(false);

        if (aHired)
        {
          iLogger.Log("Meter on");
          lCommand.Id = ExternalMeterCommands.Hired;
        }
        else
        {
          iLogger.Log("Meter off");
          lCommand.Id = ExternalMeterCommands.EndTrip;
          lock (iLock)
          {
            lCommand.Fare.CopyFrom(iFare);
          }
        }
        ReceivedMeterCommand(lCommand);
      }
    }

    /// <summary>
    /// Init returns false and HandleMeter is empty; this class does its work in SetFare and
    /// UpdateState.
    /// </summary>
    protected override bool Init()
    {
      return false;
    }

    protected override void HandleMeter()
    {
    }
  }
}
