/*
 * Provides the zone sort choices offered to the user. Each row holds a translation key for its
 * label and the ZoneSortMethod it stands for. The list is built in a fixed order with the first
 * row, zone number, selected, and SetSelectedMethod moves the selection to the row for a given
 * method.
 */
using System;

using Zaltelio.Data;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.Data.Zones
{
  public class ZonesSortDataRow : TableDataRow
  {
    private String iDisplayName;
    private ZoneSortMethod iMethod;

    public ZoneSortMethod Method { get { return iMethod; } }

    public ZonesSortDataRow(String aDisplayName, ZoneSortMethod aMethod)
    {
      iDisplayName = aDisplayName;
      iMethod = aMethod;
    }

    public override TableDataRowColumnCollection GetTableData()
    {
      TableDataRowColumnCollection columns = new TableDataRowColumnCollection();
      // The key is looked up in the current locale on each GetTableData call, so the label follows
      // the locale active at that moment.
      String zoneSort = Locale.Current.Translations[iDisplayName];
      columns.Add(new TableDataRowColumn(zoneSort, TableDataRowColumn.TableDataType.String));
      return columns;
    }
  }

  public class ZonesSortDataSource : TableDataSource
  {
    public ZonesSortDataSource()
    {
      CreateZoneSorts();
    }

    /// <summary>
    /// If no row has the method, the selection stays where it was.
    /// </summary>
    public void SetSelectedMethod(ZoneSortMethod aMethod)
    {
      int count = Count;
      for (int loop = 0; loop < count; loop++)
      {
        ZonesSortDataRow tempSort = base[loop] as ZonesSortDataRow;
        if (tempSort != null && tempSort.Method == aMethod)
        {
          SetSelectedItemPos(loop);
          return;
        }
      }
    }

    private void CreateZoneSorts()
    {
      Add(new ZonesSortDataRow("ZoneSort.ZoneNumber", ZoneSortMethod.Number));
      Add(new ZonesSortDataRow("ZoneSort.ZoneName", ZoneSortMethod.Name));
      Add(new ZonesSortDataRow("ZoneSort.CarCount", ZoneSortMethod.Cars));
      Add(new ZonesSortDataRow("ZoneSort.JobCount", ZoneSortMethod.Jobs));
      Add(new ZonesSortDataRow("ZoneSort.Activity", ZoneSortMethod.Activity));
      Add(new ZonesSortDataRow("ZoneSort.Proximity", ZoneSortMethod.Proximity));
      Add(new ZonesSortDataRow("ZoneSort.AdvancedBookings", ZoneSortMethod.AdvancedBookings));

      // Makes the first row, zone number, the starting choice.
      SelectItem(0, true);
    }

    #region Override parent access methods so that they return the proper type

    /// <summary>
    /// Typed versions of the base accessors; each returns null for a row that is not a
    /// ZonesSortDataRow.
    /// </summary>
    public new ZonesSortDataRow this[int pos] { get { return base[pos] as ZonesSortDataRow; } }
    public new ZonesSortDataRow SelectedItem { get { return base.SelectedItem as ZonesSortDataRow; } }
    public new ZonesSortDataRow MoveSelectedTop() { return base.MoveSelectedTop() as ZonesSortDataRow; }
    public new ZonesSortDataRow MoveSelectedUp() { return base.MoveSelectedUp() as ZonesSortDataRow; }
    public new ZonesSortDataRow MoveSelectedDown() { return base.MoveSelectedDown() as ZonesSortDataRow; }
    public new ZonesSortDataRow MoveSelectedBottom() { return base.MoveSelectedBottom() as ZonesSortDataRow; }

    #endregion
  }
}
