/*
 * Polarity of the meter roof light signal: active high (0), or active low (1).
 */
namespace Zaltelio.Parameters
{
  public enum MeterRoofLightPolarity : byte
  {
    ActiveHigh = 0,
    ActiveLow  = 1    // Reversed.
  }
}
