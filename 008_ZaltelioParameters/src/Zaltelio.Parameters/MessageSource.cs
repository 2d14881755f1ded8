namespace Zaltelio.Parameters
{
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
  }
}
