/*
 * Byte enum of meter pulse inputs, either None or RadioSerialPortCts.
 */
namespace Zaltelio.Parameters
{
  public enum MeterPulseInput : byte
  {
    None        = 0,
    RadioSerialPortCts    = 1, // COMIN1
  }
}
