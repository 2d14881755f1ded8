/*
 * Holds extras, tolls, surcharge and gratuity entered on the MDT. It also keeps one-shot flags
 * that tell a poller a fare was requested or amounts changed. Setters and RequestFare do nothing
 * unless the object was constructed enabled. Amounts are read and written under iLock, and each
 * flag property clears itself when read, so only one caller sees a given change.
 */
namespace Zaltelio.Taxi.Data.Meter
{
  internal class ExternalMeterMdtExtras
  {
    private uint iExtras;
    private uint iTolls;
    private uint iSurcharge;
    private int iGratuity;
    private bool iEnabled;
    private bool iFareRequested;
    private bool iExtrasChanged;
    private bool iSurchargeChanged;
    private object iLock = new object();

    public ExternalMeterMdtExtras(bool aEnabled)
    {
      iEnabled = aEnabled;
      Reset();
    }

    public bool FareRequested
    {
      get 
      { 
        bool lResult = iFareRequested;

        iFareRequested = false;
        return lResult;
      }
    }

    public bool ExtrasChanged
    {
      get 
      { 
        bool lResult = iExtrasChanged;

        iExtrasChanged = false;
        return lResult;
      }
    }

    public bool SurchargeChanged
    {
      get 
      { 
        bool lResult = iSurchargeChanged;

        iSurchargeChanged = false;
        return lResult;
      }
    }

    public uint Extras
    {
      get
      {
        lock (iLock) { return iExtras; }
      }
    }

    public uint Tolls
    {
      get
      {
        lock (iLock) { return iTolls; }
      }
    }

    public uint Surcharge
    {
      get
      {
        lock (iLock) { return iSurcharge; }
      }
    }
    public uint MdtTotal
    {
      get
      {
        // The three amounts are summed under one lock, so they come from the same update.
        lock (iLock) { return iExtras + iTolls + iSurcharge; }
      }
    }

    public int Gratuity
    {
      get
      {
        lock (iLock) { return iGratuity; }
      }
      set
      {
        lock (iLock) { iGratuity = value; }
      }
    }

    public bool Enabled
    {
      get { return iEnabled; }
    }

    public void RequestFare()
    {
      if (iEnabled) iFareRequested = true;
    }

		public void SetExtras(uint aExtras, uint aTolls)
		{
      if (iEnabled)
      {
        lock (iLock)
        {
          iExtras = aExtras;
          iTolls = aTolls;
          iExtrasChanged = true;
        }
      }
		}

		public void AddSurcharge(uint aAmount)
		{
      if (iEnabled)
      {
        lock (iLock)
        {
          // Surcharges accumulate until Reset, whereas extras and tolls are replaced on each call.
          iSurcharge += aAmount;
          iSurchargeChanged = true;
        }
      }
		}

    /// <summary>
    /// Reset works even when disabled; it stores -1 as the gratuity and leaves the change flags
    /// untouched.
    /// </summary>
    public void Reset()
    {
      lock (iLock)
      {
        iExtras = 0;
        iTolls = 0;
        iSurcharge = 0;
        iGratuity = -1;
      }
    }
  }
}
