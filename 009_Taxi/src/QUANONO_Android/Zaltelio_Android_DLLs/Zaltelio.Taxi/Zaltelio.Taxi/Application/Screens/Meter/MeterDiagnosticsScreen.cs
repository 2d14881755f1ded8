/*
 * Lists meter diagnostics as name/value rows from the shared TaxiDataSource. The right sidebar has
 * home, back and a log button that brings MeterLogScreen to the front. A print button there is
 * shown only while a printer is available. PrinterChanged keeps that button's visibility current
 * and lays out the bar again.
 */
using static Zaltelio.UI.Drawing.Painting;
using Rectangle = System.Drawing.Rectangle;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;
using Zaltelio.UI;

namespace Zaltelio.Taxi.Application
{
	/// <summary>
	/// Meter Diagnostics Screen.
	/// </summary>
	internal class MeterDiagnosticsScreen : BaseListScreen
	{
        private GraphicButton iPrintButton;

        public MeterDiagnosticsScreen()
            : base("MeterDiagnostics", "MeterDiagnosticsScreen.Title")
        {
            // False selects drive mode, as the inline note says.
            BaseInitialise(false);  // Drive Mode

            iListView.DataSource = TaxiDataSource.Current.MeterDiagnostics;
            TaxiDataSource.Current.MeterDiagnostics.RegisterInterface(iListView);

            TaxiDataSource.Current.PrinterChanged += OnPrinterChanged;
        }

        protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
        {
            SideBar rightBar = GetSideBar(SideBar.REGION_RIGHT);

            rightBar.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
            rightBar.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
            rightBar.AddGraphicButton("MeterDiagnosticsScreen.LogButton", OnLogButtonClicked);

            iPrintButton = rightBar.AddGraphicButton("PrintButton", OnPrintButtonClicked);
            // Starts from the current printer state; OnPrinterChanged keeps it in step afterwards.
            iPrintButton.Visible = TaxiDataSource.Current.PrinterAvailable;
        }

        protected override ListView CreateList()
        {
            ListView list = new ListView();
            // The two column widths, 40 and 60, add up to 100.
            list.Header.Columns.Add("MeterDiagnosticsList.Header.Name", 40, Alignment.NearCentre);
            list.Header.Columns.Add("MeterDiagnosticsList.Header.Value", 60, Alignment.NearCentre);

            return list;
        }

        #region Event Handlers

        private void OnLogButtonClicked()
        {
            TaxiDataSource.Current.WindowManager.BringToFront("MeterLogScreen");
        }

        private void OnPrintButtonClicked()
        {
            TaxiDataSource.Current.PrintMeterReport();
        }

        private void OnPrinterChanged(bool aPrinterAvailable)
        {
            iPrintButton.Visible = aPrinterAvailable;
            // The bar is laid out again because a button was shown or hidden.
            GetSideBar(SideBar.REGION_RIGHT).LayoutControls();
        }

        #endregion
	}
}
