namespace Zaltelio.Parameters
{
  public enum Feature : ushort
  {
    Diagnostics = 1,
    Shortcuts   = 2,
    Airports    = 4,
    Flights     = 8
  }
}
