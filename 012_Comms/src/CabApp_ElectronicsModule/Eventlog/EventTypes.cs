namespace Zaltelio.Comms.EventLog
{
    /// <summary>
    /// Types of events that can be recorded.
    /// </summary>
    public enum EventType : byte
    {
        /// <summary>
        /// A system acknowledge message.
        /// </summary>
        SystemAck = 8,

        /// <summary>
        /// A system Negative acknowledge message.
        /// </summary>
        SystemNak,

        /// <summary>
        /// An a acknowledge to a ping message.
        /// </summary>
        PingAck = 12,

        /// <summary>
        /// A negative acknowledge to a ping message.
        /// </summary>
        PingNak,

        /// <summary>
        /// A ping transmission
        /// </summary>
        PingTx,
        /// <summary>
        /// Details about a new channel.
        /// </summary>
        ChannelChange,
        /// <summary>
        /// eg: "Started initialising", "Started selecting sim".
        /// </summary>
        ModemStateChange,

        /// <summary>
        /// The signal strength of the GSM network.
        /// </summary>
        GsmSignalStrength,

        /// <summary>
        /// A Data block transmission.
        /// </summary>
        SystemTx,

        /// <summary>
        /// A data block reception.
        /// </summary>
        SystemRx,

        /// <summary>
        /// The signal strength for GPRS.
        /// </summary>
        SignalStrength
    }
}
