/*
 * Flag bits of the BT-PIA mode, each bit taken from a Globals constant, so the bits can be
 * combined.
 */
namespace Zaltelio.Parameters
{
  [System.Flags]
  public enum BtPiaModeType : byte
  {
    NoWarningMessages = Globals.KBtPiaModeWarning,
    EnableRelay       = Globals.KBtPiaModeRelay,
    EnableWatchdog    = Globals.KBtPiaModeWatchdog
  }
}
