namespace Zaltelio.Parameters
{    
  /// <summary>
  /// Stored as a byte. 0 is the normal power down mode.
  /// </summary>
  public enum PowerDown : byte
  {
    Normal                    = 0,            // normal power down mode
    NoPowerDown               = 1,            // Used for 386/454!
    StandbyAndWakeOnEvent     = 2,            // used for bid schedule change to poll base for bids.
  }
}
