/*
 * Ushort enum of features, each a distinct bit from 1 to 64.
 */
namespace Zaltelio.Parameters
{
  public enum Feature : ushort
  {
    Diagnostics = 1,
    Shortcuts   = 2,
    Airports    = 4,
    Flights     = 8,
    Gps         = 16,
    JobActions  = 32,
    Custom1     = 64
  }
}
