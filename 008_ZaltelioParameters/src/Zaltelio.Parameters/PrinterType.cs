namespace Zaltelio.Parameters
{
  /// <summary>
  /// Stored as a byte. 0 means no printer, and 3 is the serial printer without handshaking.
  /// </summary>
  public enum PrinterType : byte
  {
    None                   = 0,
    SerialPrinter          = 1,               // Printer connected to UartMod Port A
    ExternalCardPrinter    = 2,               // External Card Printer
    SerialPrinterNoHandshaking = 3,
    ExternalMeterPrinter   = 4,               // External epsilon print protocol, adapted for MDT (only prints meter job tickets)
  }
}
