/*
 * Lists meter totals, either per shift or overall, from the shared meter totalizer in a two-column
 * name/value table. ShowTotals chooses the source, rebinds the list to it and sets the title. Only
 * the shift view offers a reset, which first asks the user to confirm.
 */
using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.Devices;
using Zaltelio.Data;

namespace Zaltelio.Taxi.Application
{
	class MeterTotalsScreen : BaseListScreen
	{
		private GraphicButton iResetButton;

		public MeterTotalsScreen()
			: base("MeterTotalsScreen", "WindowHierarchy.MeterTotals")
		{
			BaseInitialise(false);
		}

		/// <summary>
		/// Both totalizer tables are unregistered first so the list receives updates only from the
		/// source chosen now, even after switching views. The side bar is re-laid out because the
		/// reset button's visibility changes with the view.
		/// </summary>
		public void ShowTotals(bool aShiftTotals)
		{
		    Data.TaxiDataSource.Current.MeterTotalizer.ShiftTotals.UnregisterAllInterfaces();
		    Data.TaxiDataSource.Current.MeterTotalizer.Totals.UnregisterAllInterfaces();

		    TableDataSource dataSource = aShiftTotals ? Data.TaxiDataSource.Current.MeterTotalizer.ShiftTotals : Data.TaxiDataSource.Current.MeterTotalizer.Totals;
			iListView.DataSource = dataSource;
			dataSource.RegisterInterface(iListView);
			iResetButton.Visible = aShiftTotals;
			GetSideBar(1).LayoutControls();
			Title = aShiftTotals ? "MeterTotalsScreen.ShiftTitle" : "MeterTotalsScreen.TotalTitle";
		}

		protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
		{
			SideBar l = GetSideBar(1);
			l.AddGraphicButton("MiniHomeButton", new OnButtonClickedDelegate(OnHomeButtonClicked));
			l.AddGraphicButton("MiniBackButton", new OnButtonClickedDelegate(OnBackButtonClicked));
			iResetButton = l.AddGraphicButton("ResetButton", new OnButtonClickedDelegate(OnResetButtonClicked));
		}

		protected override ListView CreateList()
		{
			ListView l = new ListView();

			l.Header.Columns.Add("MeterTotalsList.Header.Name", 70, Alignment.BottomLeft);
			l.Header.Columns.Add("MeterTotalsList.Header.Value", 30, Alignment.BottomLeft);
			return l;
		}

		private void OnResetButtonClicked()
		{
			// Nothing is reset here; the ResetShiftTotals answer from the yes/no pop-up carries
			// out the reset.
			MainForm.Instance.PopUpYesNoScreen("ConfirmResetShiftTotalsScreen.Question", true, "ConfirmResetShiftTotalsScreen.Title", Data.YesNoAction.ResetShiftTotals, false);
		}
	}
}
