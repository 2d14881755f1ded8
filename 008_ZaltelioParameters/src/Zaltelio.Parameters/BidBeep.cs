/*
 * Byte enum of bid beep settings, ordered from Off (0) to AllScreens (3).
 */
namespace Zaltelio.Parameters
{
  public enum BidBeep : byte
  {
    Off = 0,
    BidScreen = 1,
    BidAndPlotScreens = 2,
    AllScreens = 3,
  }
}
