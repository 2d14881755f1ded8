/*
 * Byte enum with two choices, Automatic at zero and AlwaysUseList at one.
 */
namespace Zaltelio.Parameters
{
  public enum ZoneDisplayLayout : byte
  {
    Automatic                   = 0,
    AlwaysUseList               = 1,
  }
}
