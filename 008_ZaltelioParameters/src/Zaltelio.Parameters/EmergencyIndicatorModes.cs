/*
 * Int flag set of three single-bit states, with MaskAll as their union, 0x07.
 */
using System;

namespace Zaltelio.Parameters
{
  [Flags]
  public enum EmergencyIndicatorFlags : int
  {
    None                 = 0x00,
    On                   = 0x01,
    Voice                = 0x02,

    // NOTE these are bitmasks.
    ResponseReceived     = 0x04,

    MaskAll              = On | Voice | ResponseReceived,
  }
}
