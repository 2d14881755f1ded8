using Zaltelio.Parameters;

namespace Comms
{
    /// <summary>
    /// Observable type - will need to call OnSimIndexChanged when the SimIndex is changed 
    /// internally by the modem application so that observers can get the latest value.
    /// Also notifies when the state of a modem changes.
    /// </summary>
    public interface IModemConnectionObserver
    {
        /// <summary>
        /// The only bit of information we expect from the current SimIndex is to adjust the
        /// contents of the 'active sim' on the diagnostic display.
        /// </summary>
        void OnSimIndexChanged(int aSimIndex);

        /// <summary>
        /// Called when the state of a connection changes.
        /// </summary>
        void OnConnectionStateChanged(GprsConnectionState aState);
    }
}
