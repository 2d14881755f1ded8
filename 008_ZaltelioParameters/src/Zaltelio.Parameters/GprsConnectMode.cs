/*
 * Flag enum over two bits, and its last two names alias those bits.
 */
namespace Zaltelio.Parameters
{
  [System.Flags]
  public enum GprsConnectMode : byte
  {
    Standard         = 0,
    SendImsi         = 1,
    SendLocation     = 2,
    WapPingWithErd   = SendImsi,
    EnableGpsTracking = SendLocation,
  }
}
