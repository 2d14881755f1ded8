namespace Zaltelio.Core.Printing
{
  /// <summary>
  /// A receipt printer: serial or Bluetooth.
  /// </summary>
  public interface IPrinter
  {
    void StartPrinting (PrintJob aJob);

    void AbortPrinting();

    PrinterStatus GetLastKnownStatus();

    void CheckStatus();
  }
}
