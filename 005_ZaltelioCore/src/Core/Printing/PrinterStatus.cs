/*
 * The states that printer code can report for a printer.
 */
namespace Zaltelio.Core.Printing
{
  public enum PrinterStatus
  {
    Unknown,
    Ready,
    Ok,
    Error,
    LowBattery,
    NotReceiving,
    NotResponding,
    NotRecognised
  }
}
