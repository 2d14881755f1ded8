namespace Zaltelio.Core.Printing
{
  /// <summary>
  /// The printer's command set (printer mode bits 5-7)
  /// </summary>
  public enum PrinterProtocol
  {
    EscPos,
    Woosim,
    Able
  }
}
