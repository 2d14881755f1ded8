/*
 * Byte enum of four roof light outputs, from None at zero to BtPia at three.
 */
namespace Zaltelio.Parameters
{
  public enum MeterRoofLightOutput : byte
  {
    None        = 0,
    RadioSerialPortDtr    = 1, // COMOUT1.
    ZeusMinos             = 2, 
    BtPia                 = 3
  }
}
