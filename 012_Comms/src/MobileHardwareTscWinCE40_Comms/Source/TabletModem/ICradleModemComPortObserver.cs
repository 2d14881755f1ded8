namespace Comms
{
    /// <summary>
    /// Describes behaviour needed to observe the output from the cradleModemComPort.
    /// </summary>
    public interface ICradleModemComPortObserver
    {
        /// <summary>
        /// Called when the port is properly opened. Whether this is a Serial or USB COM port is 
        /// abstracted for the subscriber - they just get the event - no hassle. 
        /// </summary>
        void OnComPortOpened();

        /// <summary>
        /// Called when one or more instances of bytes arrive at the port.
        /// </summary>
        void OnComPortRxMessage(byte[] msg);

        /// <summary>
        /// Called when a response timeout has occurred following a write event.
        /// </summary>
        void OnResponseTimeout();

        /// <summary>
        /// Called every couple of seconds so that we can check whether the port is still valid
        /// </summary>
        void Watchdog();
    }
}
