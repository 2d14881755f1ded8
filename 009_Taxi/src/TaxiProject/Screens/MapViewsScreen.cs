/*
 * Lists the map views held by the shared taxi data source and lets the user pick one to apply to
 * the map. The constructor binds the list view to that source and registers it. Each time the
 * screen comes to the front, the view list is refreshed. OK applies the selected row's view id as
 * the map lock state and returns to the map screen, while Cancel just goes back.
 */
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.Taxi.Application
{
    class MapViewsScreen : BaseListScreen
    {
        #region Construction
        /// <summary>
        /// Constructor.
        /// </summary>
        public MapViewsScreen()
            : base("MapViewsScreen", "MapViewsScreen.Title")
        {
            this.BaseInitialise(true);

            // Attach the data source.
            this.iListView.DataSource = Data.TaxiDataSource.Current.MapViews;
            // Registering the list view lets the MapViews source push changes to it, for example
            // after the UpdateMapViews call made when the screen is shown.
            Data.TaxiDataSource.Current.MapViews.RegisterInterface(this.iListView);
        }
        #endregion

        #region Screen events
        /// <summary>
        /// Called when the screen gets to the front of the Z ORder.
        /// </summary>
        public override void OnBroughtToFront()
        {
            base.OnBroughtToFront();
            Data.TaxiDataSource.Current.MapViews.UpdateMapViews();
        }
        #endregion

        #region Screen layout
        /// <summary>
        /// Adds controls to the side bars.
        /// </summary>
        /// <param name="aUseScrollTopAndBottom">Scroll the list to top and bottom?</param>
        protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
        {
            SideBar lLeft1 = this.GetSideBar(SideBars.Left1);
            lLeft1.AddGraphicButton("OkButton", OkButtonPressed);
            lLeft1.AddGraphicButton("CancelButton", OnBackButtonClicked);
        }

        protected override ListView CreateList()
        {
            ListView lListView = new ListView();
            // A single header column holds the view names.
            lListView.Header.Columns.Add("MapViewsList.Header.View", 100, Alignment.TopLeft);
            return lListView;
        }

        private void OkButtonPressed()
        {
            Data.MapViews.MapViewDataRow lRow = Data.TaxiDataSource.Current.MapViews.SelectedItem;
            // With nothing selected the lock state is left as it was, but the map screen is still
            // brought back.
            if (lRow != null)
            {
                Data.TaxiDataSource.Current.SetMapLockState(lRow.MapViewId);
            }
            Data.TaxiDataSource.Current.WindowManager.BringToFront("MapScreen", false);
        }
        #endregion
    }
}
