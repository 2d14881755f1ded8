namespace Zaltelio.Parameters
{
  /// <summary>
  /// Values after Undefined are implicit, so inserting or reordering a member renumbers every later
  /// state. Off is 1, Connected is 12 and Disconnected is 20.
  /// </summary>
  public enum GprsConnectionState : byte
  {
    Undefined = 0,                // Never used, if we see it then something is wrong.
    Off,                          // GPRS modem not powered up.
    StartingModem,                // Power is going up but we don't know what the modem state is.
    Registering,                  // Modem powered up, but we're still registering on the network.
    Connecting,                   // Registration is complete and we're trying to make a the base connection.
    ConnectionFailed,             // No response from modem to AT commands.
    ConnectionFailedNoCarrier,    // Modem registered but no response from base connection.
    ConnectedOnGprs,              // GPRS modem powered up and registered on the network.
    ConnectedToBase,              // We've connected to the base server, we can send and receive now (same state as GprsConnected)
    RequestingAddress,            // IP address request has been sent, waiting for a response.
    NoSimDetected,                // There's a problem gaining access to the modem's SIM.
    Disconnecting,                // Disconnecting from GPRS process
    Connected,                    // The modem connection is up.
    /// <summary>
    /// Same number as Connected (12), so ACK_1 after it is 13. The two names cannot be told apart
    /// at run time.
    /// </summary>
    NACK_0 = Connected,           // Connected, no ping ack yet: data may be sent.
    ACK_1,                        // Connected and the base answers pings.
    SwitchingToSim,               // Selecting (or rebooting on) a SIM card.
    WaitingModem,                 // Waiting for the modem to respond.
    WaitingNetwork,               // Waiting for network registration.
    Running,                      // Connection initiated, waiting for it to come up.
    NoResponse,                   // No response from the modem on any SIM.
    NetworkDenied,                // Connection failed with no carrier.
    Disconnected,                 // Connection closed for a voice call or stop.
  }
}
