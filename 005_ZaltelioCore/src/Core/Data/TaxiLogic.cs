/*
 * Abstract base for the application logic, reached through the static Instance. Card-reader
 * callbacks can arrive on other threads; each public card method checks the UI synchroniser and,
 * when called off the UI thread, re-invokes itself there, then calls the matching protected
 * abstract handler. Swipe and passive transactions go through Invoke, and transaction end goes
 * through BeginInvoke.
 */
using System;
using System.Linq;

namespace Zaltelio.Core.Data
{
  public abstract class TaxiLogic
  {
    /// <summary>
    /// Only the first aDataLength bytes of aData hold received data.
    /// </summary>
    public abstract void OnBluetoothDataReceived(Zaltelio.Core.Bluetooth.BluetoothPort.BluetoothDeviceType aType, byte[] aData, int aDataLength);
    protected abstract void CreditCardSwiped(string aTrack2Data, string aTrack3Data);
    protected abstract void ExternalCardTransactionEnd(Zaltelio.Devices.ExternalCardTransaction aTransaction);
    protected abstract void PassiveExternalCardTransaction(Zaltelio.Devices.PassiveCardTransaction aTransaction);

    /// <summary>
    /// Null until a subclass assigns iTaxiLogicInstance.
    /// </summary>
    public static TaxiLogic Instance
    {
      get { return iTaxiLogicInstance; }
    }

    public bool ViewingZones
    {
      get;
      set;
    }

    // Card reader responses must be synchd over to UI thread as these call into UI
    #region Credit card reader callbacks
    public void OnSwipeDataRead(string aTrack2Data, string aTrack3Data)
    {
      if (Zaltelio.UI.Controls.Window.Synchroniser.InvokeRequired)
      {
        // The re-invoked call finds InvokeRequired false and falls through to the handler.
        Zaltelio.UI.Controls.Window.Synchroniser.Invoke(
          (Action<string, string>)OnSwipeDataRead, new object[] { aTrack2Data, aTrack3Data });
        return;
      }
      
      CreditCardSwiped(aTrack2Data, aTrack3Data);
    }

    public void OnExternalCardTransactionEnd(Zaltelio.Devices.ExternalCardTransaction aTransaction)
    {
      if (Zaltelio.UI.Controls.Window.Synchroniser.InvokeRequired)
      {
        Zaltelio.UI.Controls.Window.Synchroniser.BeginInvoke(
          (Action<Zaltelio.Devices.ExternalCardTransaction>)OnExternalCardTransactionEnd, new object[] { aTransaction });
        return;
      }
      
      ExternalCardTransactionEnd(aTransaction);
    }

    /// <summary>
    /// Handle the completion of a transaction from a card reader
    /// </summary>
    /// <param name="aTransaction">the completed transaction</param>
    public void OnPassiveExternalCardTransaction(Zaltelio.Devices.PassiveCardTransaction aTransaction)
    {
      if (Zaltelio.UI.Controls.Window.Synchroniser.InvokeRequired)
      {
        Zaltelio.UI.Controls.Window.Synchroniser.Invoke(
          (Action<Zaltelio.Devices.PassiveCardTransaction>)OnPassiveExternalCardTransaction, new object[] { aTransaction });
        return;
      }
      
      PassiveExternalCardTransaction(aTransaction);
    }
    #endregion
    protected static TaxiLogic iTaxiLogicInstance;
  }
}
