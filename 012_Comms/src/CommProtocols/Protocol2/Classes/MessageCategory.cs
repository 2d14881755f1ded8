namespace Zaltelio.Comms.EventLog
{
    /// <summary>
    /// Types of System Message that can travel between handset and central.
    /// </summary>
    public enum SystemMessageCategory : byte
    {
        /// <summary>
        /// Not technically a type of message but more a 'catch-all'.
        /// </summary>
        Other                                           = 0x01,

        /// <summary>
        /// Jobs come in here - we need to print these out though
        /// </summary>
        Job                                             = 0x02,

        /// <summary>
        /// Not sure what this one is used for yet eg: Driver Name, Fare, Engaged.
        /// </summary>
        Status                                          = 0x03,

        /// <summary>
        /// The driver is currently waiting on the allocation of an auto-plot.
        /// </summary>
        Autoplot                                        = 0x04,

        /// <summary>
        /// This message is shown when we don't receive an automatic job from central 
        /// because the driver has moved before the central received the plot or waiting
        /// on would have taken the vehicle offplot.
        /// </summary>
        AutoplotInvalid                                 = 0x05,

        /// <summary>
        /// The message is sent from central to handset when wifi system wants to send a generic message eg:
        /// "Not on air" etc.
        /// </summary>
        Message                                         = 0x06,

        /// <summary>
        /// For emergency functionality, such as:
        ///  - Premise Check - Text, Call
        ///  - Send WAV File
        ///  - Send Message Back
        ///  - Silent Alarm
        /// </summary>
        Emergency                                       = 0x07,

        /// <summary>
        /// These are the standard system messages that are received from TOD Button presses.
        /// </summary>
        CommandOrPlot                                   = 0x08,

        /// <summary>
        /// Bid for a job through the 'JOB OFFER' command
        /// </summary>
        Bid                                             = 0x09,

        /// <summary>
        /// This is essentially a meter count (E2 in proto1).
        /// </summary>
        Meter                                           = 0x0A,

        /// <summary>
        /// This is sent from central to the handset when a message is sent to all vehicles 
        /// in a particular zone. Only used for outgoing messages.
        /// </summary>
        ZoneBroadcast                                   = 0x0B,

        /// <summary>
        /// Expect Location Message and Acknowledgment - for locate functionality.
        /// </summary>
        Locate                                          = 0x0C,
        /// <summary>
        /// reserved for future use.
        /// </summary>
        Voice                                           = 0x0D,

        /// <summary>
        /// RRPs
        /// </summary>
        RRP                                             = 0x0E,

        /// <summary>
        /// Form Status Types such as:
        /// - Update Requests
        /// - Request for Mobile GPS
        /// </summary>
        Form                                            = 0x0F,

        /// <summary>
        /// These contain a metaformat of the data that is contained within a timetable/tariff file.
        /// </summary>
        TimetableOrTariff                               = 0x10,

        /// <summary>
        /// These relate to cash count confirmation.
        /// </summary>
        Swipe                                           = 0x11,

        /// <summary>
        /// These are messages that detail the state/configuration of a piece of hardware.
        /// </summary>
        Startup                                         = 0x12,

        /// <summary>
        /// Only sent Mobile -> Central. Ack not expected.
        /// </summary>
        ChannelChange                                   = 0x13,

        /// <summary>
        /// This is for nack messages to deal with multipacket files.
        /// </summary>
        MultiPacket                                     = 0x14,
        /// <summary>
        /// Sent from Mobile to Central only. Ack not expected.
        /// 
        /// Contains information on:
        ///  1. The name of the acitivty in JSON format.
        ///  2. Occurrence in JSON form.
        /// Another bit has been borrowed from the Meter message in order to provide an indication of which
        /// Activity we are interested in reading (IE: the count down to the end of the specified
        /// activity).
        /// </summary>
        Activation                                      = 0x15
    }
}
