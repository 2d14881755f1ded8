namespace Zaltelio.Devices
{
   /// <summary>
   /// Receives what the Uniteller EFT-POS transport gets from the terminal, and its send failures.
   /// </summary>
   public interface IUnitellerTransportObserver
   {
      void OnEftPosMessage(string aMessage);

      void OnEftPosTxFailed(string aRequest, bool aRequestSent);
   }
}
