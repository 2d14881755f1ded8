/*
 * Lets the user choose a distance unit from TaxiDataSource's unit list. OK hands the selected
 * position to the pulse calibration and goes back; Cancel only goes back.
 */
using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.Taxi.Application
{
    internal class DistanceUnitsScreen : BaseListScreen
    {
        #region Constructors

		public DistanceUnitsScreen() : base("DistanceUnitsScreen", "DistanceUnitsScreen.Title")
        {
			BaseInitialise(false);

			iListView.DataSource = TaxiDataSource.Current.DistanceUnits;
			TaxiDataSource.Current.DistanceUnits.RegisterInterface(iListView);
        }

		#endregion

		#region BaseListScreen Overrides

		protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
		{
			SideBar sideBar1 = GetSideBar(1);

			sideBar1.AddGraphicButton("OkButton", new OnButtonClickedDelegate(OnOkButtonClicked));
			sideBar1.AddGraphicButton("CancelButton", new OnButtonClickedDelegate(OnBackButtonClicked));
		}

		protected override ListView CreateList()
		{
			ListView listView = new ListView();
			// A single name column takes the whole width of 100.
			listView.Header.Columns.Add("DistanceUnitsList.Header.Name", 100, Alignment.MiddleLeft);
			return listView;
		}

		#endregion

		#region Private Methods

		private void OnOkButtonClicked()
		{
			// With no selection the position is below zero, so OK does nothing and the screen
			// stays open.
			if (TaxiDataSource.Current.DistanceUnits.SelectedItemPos >= 0)
			{
				TaxiDataSource.Current.PulseCalibration.SetDistanceUnits(TaxiDataSource.Current.DistanceUnits.SelectedItemPos);
				OnBackButtonClicked();
			}
		}
		
		#endregion
    }
}
