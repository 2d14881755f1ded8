namespace Zaltelio.Parameters
{
  /// <summary>
  /// Values are explicit. Normal and DriverMessages are aliases, so each shares its number with
  /// Default (1) or DriverMessage (10) and may print as either name.
  /// </summary>
  public enum MessageSource 
  { 
    None        = 0, // This should never be set.
    Default     = 1, // Generic Received message (Job, Message & CAD).
    AutoPlot    = 2, // Received message an AutoPlot awaiting.
    ChipAndPin  = 3, // ChipAndPin payment button (request & accepted)
    Command     = 4, // Received message a command awaiting.
    CreditCard  = 5, // Credit Card swipe (request & response).
    MeterRequest= 6, // Meter information request, either handoff & fare.
    MeterState  = 7, // Meter state of hired/free/stc.
    Panic       = 8, // Panic alarm (request & response).
    RejectJob   = 9, // Reject job selection has been requested.
    DriverMessage =10, // Message sent from Driver to base
    EndOfHire   = 11, // Meter off message at the end of a hire.
    KeyboardEntry = 12, // A value the driver typed (document number, ETA, ...).
    LTE_MNO     = 13, // Activation request put in front of the transmit queue.
    TariffList  = 14, // Meter tariff query and download.
    TowerCommand = 15, // GPS answer and destination selection sent to base.
    TowerResponse = 16, // Login PIN and enquiry answers sent to base.
    User        = 17, // Driver's answer to a bid job list.
    Normal      = Default,
    DriverMessages = DriverMessage,
  }
}
