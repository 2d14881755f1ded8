namespace Comms {
    /// <summary>
    /// Modem connection that always reports success.
    /// </summary>
    internal class DummyModemConnection : ModemConnection {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aObserver">The object that responds to events raised by the modem connection.</param>
        public DummyModemConnection(IModemConnectionObserver aObserver) : base(aObserver)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Every step reports success and closing does nothing, so callers always see a working
        /// connection with network connectivity.
        /// </summary>
        protected override bool InitiateConnection()
        {
            return true;
        }

        protected override void CloseConnection()
        {
        }

        protected override bool WaitForGoodConnection()
        {
            return true;
        }

        protected override bool ConnectionStillActive()
        {
            return true;
        }

        protected override bool WaitForGoodModem()
        {
            return true;
        }

        protected override bool NetworkConnectivityExists()
        {
            return true;
        }
        #endregion
    }
}
