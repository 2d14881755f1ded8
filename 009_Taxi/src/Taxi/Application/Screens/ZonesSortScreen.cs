/*
 * Lists the zone sort columns from TaxiDataSource.Current.ZonesSortColumns in a one-column list
 * built by CreateList. The ascending and descending buttons call SortZones in that direction and
 * then return as Back would.
 */
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Drawing;
using Zaltelio.UI.Controls;
using Zaltelio.Taxi.UI.CommonScreens;

namespace Zaltelio.Taxi.Application
{
    class ZonesSortScreen : BaseListScreen
    {
        #region Constructor

        public ZonesSortScreen() : base("ZonesSortScreen", "WindowHierarchy.ZonesSort")
        {
            // The list must exist before it is bound below, and BaseListScreen builds it through
            // CreateList.
            BaseInitialise(true);

            // Set as the datasource for viewing.
            iListView.DataSource = TaxiDataSource.Current.ZonesSortColumns;
            TaxiDataSource.Current.ZonesSortColumns.RegisterInterface(iListView);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Cancel goes on the first sidebar when scroll top/bottom buttons are in use, and on the
        /// second sidebar otherwise.
        /// </summary>
        protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
        {
            SideBar sideBar1 = GetSideBar(SideBarName.SideBar1);

            sideBar1.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
            sideBar1.AddGraphicButton("ZonesSortScreen.AscendingButton", OnAscendingButtonClicked);
            sideBar1.AddGraphicButton("ZonesSortScreen.DescendingButton", OnDescendingButtonClicked);

            if (aUseScrollTopAndBottom)
            {
                sideBar1.AddGraphicButton("CancelButton", OnBackButtonClicked);
            }
            else
            {
                GetSideBar(SideBarName.SideBar2).AddGraphicButton("CancelButton", OnBackButtonClicked);
            }
        }

        protected override ListView CreateList()
        {
            ListView list = new ListView();

            // Just a single column.
            list.Header.Columns.Add("ZonesSortList.Header.Method", 100, Zaltelio.UI.Drawing.Painting.Alignment.MiddleLeft);
            return list;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Sorts ascending, then leaves the screen the same way Back does.
        /// </summary>
        private void OnAscendingButtonClicked()
        {
            TaxiDataSource.Current.SortZones(true);
            OnBackButtonClicked();
        }

        private void OnDescendingButtonClicked()
        {
            TaxiDataSource.Current.SortZones(false);
            OnBackButtonClicked();
        }

        #endregion
    }
}
