/*
 * Byte flag set in which NoType aliases None and bit value 8 is unnamed.
 */
using System;

namespace Zaltelio.Parameters
{
  [Flags]
  public enum MeterOnOffActionType : byte
  {
    None           = 0,
    NoType         = None,
    SendWithGps    = 1,
    SendOff        = 2,
    SendOn         = 4,
    QueryTariff    = 16,
 }
}
