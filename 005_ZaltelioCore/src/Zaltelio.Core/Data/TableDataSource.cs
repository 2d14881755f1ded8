/*
 * Keeps an ordered list of rows for list views and tells each registered display when to repaint
 * or scroll. Selection and check marks are flags on the rows themselves, so the selected position
 * is found by scanning for the first selected row. The Move methods shift that flag, not the rows,
 * and then scroll every display to it. Adding, removing or clearing rows does not notify displays;
 * Update or SortDataSource does. The generic subclass adds typed access and a bulk Reset.
 */
using System.Collections.Generic;


namespace Zaltelio.Data
{
  public abstract class TableDataSource
  {
    /// <summary>
    /// Displays told by Update, ScrollToSelected, ScrolledItem and CheckScrollOffsets; a display
    /// registered twice is told twice.
    /// </summary>
    private List<IDataSourceDisplay> iInterfaces;
    protected List<TableDataRow> iData;
    protected bool iSortAscending = true;

    public TableDataSource()
    {
      iInterfaces = new List<IDataSourceDisplay>();
      iData = new List<TableDataRow>();
    }

    #region Public Properties

    /// <summary>
    /// Returns null for a position out of range instead of throwing.
    /// </summary>
    public virtual TableDataRow this[int pos]
    {
      get { return GetAt (pos); }
    }

    public TableDataRow SelectedItem
    {
      get { return GetSelectedItem(); }
    }

    public virtual int Count
    {
      get { return iData.Count; }
    }

    public virtual int SelectedItemPos
    {
      get { return GetSelectedItemPos(); }
    }

    #endregion // Public Properties

    #region Public Methods

    public void RegisterInterface (IDataSourceDisplay dataInterface)
    {
      iInterfaces.Add (dataInterface);
    }

    public void UnregisterAllInterfaces()
    {
      iInterfaces.Clear();
    }

    public virtual void Add (TableDataRow row)
    {
      iData.Add (row);
    }

    public virtual void Insert (int aIndex, TableDataRow aRow)
    {
      // Unlike RemoveAt, a bad index is not checked here, and List.Insert throws.
      iData.Insert (aIndex, aRow);
    }

    public virtual bool RemoveAt (int pos)
    {
      if (pos >= 0 && pos < iData.Count)
      {
        iData.RemoveAt (pos);
        return true;
      }

      return false;
    }

    public bool Remove (TableDataRow aRow)
    {
      return iData.Remove (aRow);
    }

    /// <summary>
    /// Removes from the end down to aMaxCount rows; a count at or above Count removes nothing, and
    /// 0 or less empties the list.
    /// </summary>
    public virtual void Truncate (int aMaxCount)
    {
      for (int i = iData.Count - 1; i >= aMaxCount; i--)
      {
        iData.RemoveAt (i);
      }
    }

    public virtual void Clear()
    {
      iData.Clear();
    }

    /// <summary>
    /// Other selected rows are left alone, so several rows can end up selected; the position
    /// properties then report only the first.
    /// </summary>
    public virtual bool SelectItem (int pos, bool selected)
    {
      TableDataRow lRow = GetAt (pos);

      if (lRow != null)
      {
        lRow.Selected = selected;
        return true;
      }

      return false;
    }

    public bool CheckItem (int aPos)
    {
      TableDataRow lRow = GetAt (aPos);

      if (lRow != null)
      {
        lRow.Checked = !lRow.Checked;   // toggle
        return true;
      }

      return false;
    }

    public void Update (int rowPos, TableDataRow updateRow)
    {
      foreach (IDataSourceDisplay display in iInterfaces)
      {
        display.UpdateDisplay (rowPos, updateRow);
      }
    }

    /// <summary>
    /// Position -1 with a null row asks each display to repaint everything.
    /// </summary>
    public void Update()
    {
      foreach (IDataSourceDisplay display in iInterfaces)
      {
        display.UpdateDisplay (-1, null);
      }
    }

    public void Sort()
    {
      iData.Sort();
    }

    /// <summary>
    /// Sorts ascending with the rows' default comparison, reverses for descending order, then
    /// repaints every display.
    /// </summary>
    public virtual void SortDataSource()
    {
      Sort();

      if (!iSortAscending)
      {
        iData.Reverse();
      }

      Update();
    }

    public TableDataRow MoveSelectedTop()
    {
      return MoveSelectedAndShow (SelectedItemPos, 0);
    }

    public TableDataRow MoveSelectedUp()
    {
      int lPos = SelectedItemPos;
      // At the first row this asks for position -1, which MoveSelected rejects, so the selection
      // stays put.
      return MoveSelectedAndShow (lPos, lPos - 1);
    }

    public TableDataRow MoveSelectedDown()
    {
      int lPos = SelectedItemPos;
      return MoveSelectedAndShow (lPos, lPos + 1);
    }

    public TableDataRow MoveSelectedBottom()
    {
      return MoveSelectedAndShow (SelectedItemPos, Count - 1);
    }

    /// <summary>
    /// Scrolls each display to the selected row; with aUpdate a display that did not scroll is repainted.
    /// </summary>
    public void ScrollToSelected (bool aUpdate)
    {
      int lPos = SelectedItemPos;

      foreach (IDataSourceDisplay display in iInterfaces)
      {
        if (!display.ScrollToItem (lPos) && aUpdate)
        {
          display.UpdateDisplay (-1, null);
        }
      }
    }

    /// <summary>
    /// A row moved from aOldPos to aNewPos: each display shows the new position and repaints both rows
    /// (a null row repaints the whole display).
    /// </summary>
    public void ScrolledItem (int aNewPos, TableDataRow aNewRow, int aOldPos, TableDataRow aOldRow)
    {
      foreach (IDataSourceDisplay display in iInterfaces)
      {
        if (!display.ScrollToItem (aNewPos))
        {
          display.UpdateDisplay (aNewPos, aNewRow);
          display.UpdateDisplay (aOldPos, aOldRow);
        }
      }
    }

    public void CheckScrollOffsets()
    {
      foreach (IDataSourceDisplay display in iInterfaces)
      {
        display.CheckScrollOffset();
      }
    }

    public void DeselectAll()
    {
      foreach (TableDataRow lRow in iData)
      {
        lRow.Selected = false;
      }
    }

    public void UncheckAll()
    {
      foreach (TableDataRow lRow in iData)
      {
        lRow.Checked = false;
      }
    }

    #endregion // Public Methods

    #region Protected Methods

    protected virtual TableDataRow GetAt (int pos)
    {
      if (pos >= 0 && pos < iData.Count)
      {
        return iData[pos];
      }

      return null;
    }

    protected virtual int GetSelectedItemPos()
    {
      for (int i = 0; i < iData.Count; i++)
      {
        TableDataRow row = iData[i];

        if (row != null && row.Selected)
        {
          return i;
        }
      }

      return -1;
    }

    /// <summary>
    /// Clears only the first selected row before selecting aPos; an out-of-range aPos clears that
    /// row and selects nothing.
    /// </summary>
    protected virtual void SetSelectedItemPos (int aPos)
    {
      int lCurrSelected = GetSelectedItemPos();
      TableDataRow lOldRow = GetAt (lCurrSelected);
      TableDataRow lNewRow = GetAt(aPos);

      if (lOldRow != null)
      {
        lOldRow.Selected = false;
      }

      if (lNewRow != null)
      {
        lNewRow.Selected = true;
      }
    }

    #endregion // Protected Methods
    #region Private Methods

    private TableDataRow GetSelectedItem()
    {
      for (int i = 0; i < iData.Count; i++)
      {
        TableDataRow row = iData[i];

        if (row != null && row.Selected)
        {
          return row;
        }
      }

      return null;
    }

    /// <summary>
    /// With no row at currentSelected (for example -1 when nothing is selected) nothing changes and
    /// null is returned; with no row at newSelected the old row stays selected and is returned.
    /// </summary>
    private TableDataRow MoveSelected (int currentSelected, int newSelected)
    {
      TableDataRow oldRow = GetAt (currentSelected);
      TableDataRow newRow = GetAt (newSelected);

      if (oldRow != null)
      {
        if (newRow != null)
        {
          oldRow.Selected = false;
          newRow.Selected = true;

          return newRow;
        }

        return oldRow;
      }

      return null;
    }

    private TableDataRow MoveSelectedAndShow (int currentSelected, int newSelected)
    {
      TableDataRow lRow = MoveSelected (currentSelected, newSelected);
      // Always passes true, so a display that cannot scroll to the row is repainted instead.
      ScrollToSelected (true);
      return lRow;
    }

    #endregion // Private Methods
  }

  public class TableDataSource<T> : TableDataSource where T : TableDataRow
  {
    public new T this [int pos]
    {
      get { return (T)base [pos]; }
    }

    public new T SelectedItem
    {
      get { return (T)base.SelectedItem; }
    }

    /// <summary>
    /// Adds through the virtual Add, so subclass overrides run for each row; displays are not told
    /// of the change.
    /// </summary>
    protected void Reset (IEnumerable<T> aData)
    {
      Clear();

      foreach (T lRow in aData)
      {
        Add (lRow);
      }
    }
  }
}
