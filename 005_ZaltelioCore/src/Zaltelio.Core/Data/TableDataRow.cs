namespace Zaltelio.Data
{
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
  }
}
