/*
 * Shows the Tx statistics in a list that can toggle between the current and overall tables. The
 * list starts on the current table and is registered with it. The switch button flips a flag that
 * picks the title, the bound table and the button's theme. That theme always names the view the
 * next click would show.
 */
using Zaltelio.Data;
using Zaltelio.UI.Controls;

using Zaltelio.Taxi.Data;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.Taxi.Application
{
    internal class TxStatsScreen
        : BaseListScreen
    {
        private GraphicButton iSwitchButton;

        /// <summary>
        /// True while the current table is bound; the switch button's theme shows the other choice.
        /// </summary>
        private bool iShowingCurrentInfo = true;


        public TxStatsScreen()
            : base("TxStatsScreen", "WindowHierarchy.TxStats")
        {
            BaseInitialise(false);
            iListView.DataSource = TaxiDataSource.Current.CurrentTxStatistics;
            TaxiDataSource.Current.CurrentTxStatistics.RegisterInterface(iListView);
        }


        public override void OnBroughtToFront()
        {
            // SetTitle runs here as well as on switching, so returning to the screen shows the
            // title that matches the view still selected.
            base.OnBroughtToFront();
            SetTitle();
        }

        protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
        {
            SideBar aSideBar1 = GetSideBar(1);
            aSideBar1.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
            aSideBar1.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
            iSwitchButton = aSideBar1.AddGraphicButton("TxStatsScreen.OverallButton", OnSwitchButtonClicked);
        }

        protected override ListView CreateList()
        {
            ListView aList = new ListView();
            aList.Header.Columns.Add("TxStatsList.Header.Name", 70, Alignment.MiddleLeft);
            aList.Header.Columns.Add("TxStatsList.Header.Value", 30, Alignment.MiddleLeft);

            return aList;
        }


        private void SetTitle()
        {
            string aNewTitle = iShowingCurrentInfo ? "TxStatsScreen.CurrentTitle" : "TxStatsScreen.OverallTitle";
            TaxiDataSource.Current.WindowManager.SetWindowTitle(aNewTitle, true);
        }

        private void OnSwitchButtonClicked()
        {
            iShowingCurrentInfo = !iShowingCurrentInfo;
            SetTitle();
            // The list is unregistered from the old table before rebinding and registered with the
            // new one, so only the table on display is linked to it.
            iListView.DataSource.UnregisterAllInterfaces();
            iListView.DataSource = iShowingCurrentInfo ? (TableDataSource)TaxiDataSource.Current.CurrentTxStatistics : (TableDataSource)TaxiDataSource.Current.OverallTxStatistics;
            iListView.DataSource.RegisterInterface(iListView);
            iSwitchButton.Theme = iShowingCurrentInfo ? "TxStatsScreen.OverallButton" : "TxStatsScreen.CurrentButton";
            Refresh();
        }
    }
}
