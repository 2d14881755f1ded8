/*
 * Lists meter log entries in date, item and info columns, with only home and back on the sidebar.
 * The log data source belongs to this screen alone. It is filled each time the screen is entered
 * and emptied each time the screen is left, so the log is rebuilt on every visit and not held
 * while the screen is away.
 */
using Zaltelio.UI;
using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;

using Zaltelio.Taxi.Data.Diagnostics;
using Zaltelio.UI;
using Zaltelio.UI.Controls;

namespace Zaltelio.Taxi.Application
{
	/// <summary>
	/// Meter Log Screen.
	/// </summary>
	internal class MeterLogScreen : BaseListScreen
	{
        /// <summary>
        /// A private instance, unlike the shared TaxiDataSource sources, so this screen alone
        /// decides when it is filled and cleared.
        /// </summary>
        private MeterLogDataSource iLog = new MeterLogDataSource();

        public MeterLogScreen()
            : base("MeterLogScreen", "MeterLogScreen.Title")
        {
            BaseInitialise(false);  // Drive Mode

            iListView.DataSource = iLog;
            iLog.RegisterInterface(iListView);    
        }

        public override void OnEnterScreen()
        {
            // The log is filled before the base entry logic runs, so the list has rows when the
            // screen appears.
            iLog.Populate();

            base.OnEnterScreen();
        }

        public override void OnLeaveScreen()
        {
            base.OnLeaveScreen();

            // The rows are cleared after the base leave logic runs; the next visit fills them
            // again.
            iLog.Clear();
        }

		protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
        {
            SideBar rightBar = GetSideBar(SideBar.REGION_RIGHT);

            rightBar.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
            rightBar.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
        }

        protected override ListView CreateList()
        {
            ListView list = new ListView();
            // The three column widths, 28, 28 and 44, add up to 100.
            list.Header.Columns.Add("MeterLogList.Header.Date", 28, Alignment.NearCentre);
            list.Header.Columns.Add("MeterLogList.Header.Item", 28, Alignment.NearCentre);
            list.Header.Columns.Add("MeterLogList.Header.Info", 44, Alignment.NearCentre);

            return list;
        }   
	}
}
