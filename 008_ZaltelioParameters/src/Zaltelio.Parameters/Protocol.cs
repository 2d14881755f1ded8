namespace Zaltelio.Parameters
{
  /// <summary>
  /// Implicit values are TaxiWin 0, GhostDuplex 1 and GhostSimplex 2, so reordering renumbers them.
  /// </summary>
  public enum Protocol : byte                                                    
  {                                                                            
    TaxiWin,                  // Normal protocol.                    
    GhostDuplex,              // General purpose full duplex port.   
    GhostSimplex,             // General purpose receive.            
  } 
}
