using System.Drawing;
using Zaltelio.Core.Gps;
using Zaltelio.Devices;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Addresses;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.UI.Application.Input
{
  /// <summary>
  /// Looks up a zone by its number or name and selects it as the job's destination
  /// </summary>
  class ZoneLookupScreen : BaseLookupScreen
  {
    /// <summary>the zones matching the search</summary>
    private ZoneLookupDataSource iZones;

    /// <summary>
    /// Initialises a new instance of the <see cref="ZoneLookupScreen"/> class
    /// </summary>
    public ZoneLookupScreen()
      : base("ZoneLookupScreen", "ZoneLookupScreen.Title")
    {
    }

    /// <summary>
    /// Starts a new search when the screen is shown
    /// </summary>
    public override void OnEnterScreen()
    {
      base.OnEnterScreen();
      Clear();
    }

    protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
    {
      base.InitialiseScreen(aScreen, ref aMainRect);

      iZones = new ZoneLookupDataSource();
      iLookupList.Header.Columns.Add(string.Empty, 20, Alignment.MiddleLeft);
      iLookupList.Header.Columns.Add(string.Empty, 80, Alignment.MiddleLeft);
      iLookupList.DataSource = iZones;
      iZones.RegisterInterface(iLookupList);
    }

    /// <summary>
    /// Lists the zones whose number or name starts with the search string
    /// </summary>
    protected override void Search()
    {
      iZones.Search(iSearchString);
      iLookupList.ResetScroll();
      iSelectionLabel.Text = iSearchString;
      Invalidate();
    }

    /// <summary>
    /// Selects the chosen zone as the destination
    /// </summary>
    protected override void Next()
    {
      ZoneLookupDataRow lZone = iZones.SelectedItem as ZoneLookupDataRow;
      if (lZone != null)
      {
        TaxiDataSource.Current.SelectDestination(new FavouriteAddressDataRow(string.Empty, lZone.Number, MapPoint.Invalid));
        Visible = false;
      }
    }

    protected override void Clear()
    {
      KeyboardClearPressed();
    }

    protected override void ScrollUp()
    {
      iLookupList.PageUp();
    }

    protected override void ScrollDown()
    {
      iLookupList.PageDown();
    }
  }
}
