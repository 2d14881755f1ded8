namespace Zaltelio.Data
{
  /// <summary>
  /// Selected and Checked are independent flags. Several rows may be marked selected, and the data
  /// source treats the first one as the selection.
  /// </summary>
  public class TableDataRow
  {
    private bool iSelected;
    private bool iChecked;

    public TableDataRow()
    {
    }

    #region Public Properties

    public bool Selected
    {
      get { return iSelected; }
      set { iSelected = value; }
    }

    public bool Checked
    {
      get { return iChecked; }
      set { iChecked = value; }
    }

    #endregion // Public Properties

    /// <summary>
    /// The column values a list view shows for this row; null when the row has none.
    /// </summary>
    public virtual TableDataRowColumnCollection GetTableData()
    {
      return null;
    }
  }
}
