namespace Zaltelio.Data
{
  /// <summary>
  /// A view that shows a TableDataSource; the data source tells it when rows change.
  /// </summary>
  public interface IDataSourceDisplay
  {
    /// <summary>
    /// Repaints the row at rowPos, or the whole display when row is null.
    /// </summary>
    void UpdateDisplay (int rowPos, TableDataRow row);

    /// <summary>
    /// Makes the row at rowPos visible; true if the display had to scroll.
    /// </summary>
    bool ScrollToItem (int rowPos);

    /// <summary>
    /// Brings the scroll offset back into range after rows were removed.
    /// </summary>
    void CheckScrollOffset();
  }
}
