namespace Zaltelio.Parameters
{
  public enum GprsConnectMode : byte
  {
    Standard         = 0,
    SendImsi         = 1,
    SendLocation     = 2,
  }
}
