namespace Zaltelio.Parameters
{
  /// <summary>
  /// Implicit values: SignalOnOff is 0 and SignalFare is 1, so member order matters.
  /// </summary>
  public enum MeterShoutMode : byte
  {
    SignalOnOff,                  // Shout just the On & OO messages.
    SignalFare,                   // Shout also sends the fare.
  }
}
