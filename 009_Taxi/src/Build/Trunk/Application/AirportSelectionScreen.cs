using System.Drawing;
using Zaltelio.Data;
using Zaltelio.Taxi.Data;
using Zaltelio.UI;
using Zaltelio.Devices;
using Zaltelio.Locales;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.Taxi.Application
{
	/// <summary>
	/// Lists all airports available for pickups near current location.
	/// </summary>
	internal class AirportSelectionScreen : BaseListScreen
	{
		#region Implementation Members

		/// <summary>
		/// Covers the list area while airport information is being requested.
		/// </summary>
		private Zaltelio.Taxi.UI.Controls.PleaseWaitPanel iPleaseWaitPanel;

		#endregion Implementation Members

		/// <summary>
		/// Initializes a new instance of the <see cref="AirportSelectionScreen"/> class.
		/// </summary>
		public AirportSelectionScreen() :
			base("AirportSelectionScreen", "WindowHierarchy.AirportSelection")
		{
			// No meter on this screen. This call runs InitialiseScreen, so iPleaseWaitPanel exists
			// before OnEnterScreen uses it.
			BaseInitialise(false);
			iListView.DataSource = TaxiDataSource.Current.AirportInformation;

			TaxiDataSource.Current.AirportInformation.RegisterInterface(iListView);
			TaxiDataSource.Current.AirportInformation.AirportsUpdated += OnAirportsUpdated;
		}

		/// <summary>
		/// Called when this screen is displayed.
		/// </summary>
		public override void OnEnterScreen()
		{
			// The list is hidden until OnAirportsUpdated, so old entries are not shown while new
			// data is requested.
			iPleaseWaitPanel.Visible = true;
			iListView.Visible = false;
			base.OnEnterScreen();

			// Requested after the base entry handling. The reply arrives through AirportsUpdated,
			// which swaps the panel and list back.
			TaxiDataSource.Current.AirportInformation.RequestAirportInfo();
		}

		/// <summary>
		/// Add the buttons of the sidebar
		/// </summary>
		/// <param name="aUseScrollTopAndBottom"></param>
		protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
		{
			SideBar lSideBar = GetSideBar(1);
			lSideBar.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
			lSideBar.AddGraphicButton("CancelButton", OnBackButtonClicked);
			lSideBar.AddGraphicButton("SaveButton", OnSaveButtonClicked);
			lSideBar.AddGraphicButton("ResetButton", OnResetButtonClicked);
		}

		/// <summary>
		/// Generates a suitable list view.
		/// </summary>
		protected override ListView CreateList()
		{
			// A check list lets each airport be ticked; Save stores the choice and Reset restores
			// the defaults.
			CheckListView lListView = new CheckListView();
			lListView.Header.Columns.Add("AirportsList.Header.Airport", 100, Alignment.MiddleLeft);
			return lListView;
		}


		/// <summary>
		/// Initialises the screen.
		/// </summary>
		/// <param name="aScreen">Logistical info about the screen.</param>
		/// <param name="aMainRect">A rectangle representing the unoccupied space
		/// on the screen.</param>
		protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
		{
			base.InitialiseScreen(aScreen, ref aMainRect);

			iPleaseWaitPanel = new Zaltelio.Taxi.UI.Controls.PleaseWaitPanel(Device.Current.ScreenLogistics);

			// The panel copies the list's bounds, so base.InitialiseScreen must run first to
			// create and place iListView.
			iPleaseWaitPanel.Location = iListView.Location;
			iPleaseWaitPanel.Size = iListView.Size;
			iPleaseWaitPanel.Title = "AirportsScreen.PleaseWaitTitle";

			Controls.Add(iPleaseWaitPanel);
		}

		/// <summary>
		/// Handle airport state changes
		/// </summary>
		private void OnAirportsUpdated()
		{
			// false keeps unwanted airports visible so they can be selected here. AirportsScreen
			// passes true to hide them.
			TaxiDataSource.Current.AirportInformation.HideUnwanted(false);
			TaxiDataSource.Current.AirportInformation.Restore();

			iPleaseWaitPanel.Visible = false;
			iListView.Visible = true;

			Refresh();
		}

		/// <summary>
		/// Called when save button is clicked.
		/// </summary>
		private void OnSaveButtonClicked()
		{
			TaxiDataSource.Current.SaveAirports();

			// Saving also leaves the screen, returning to the previous one.
			OnBackButtonClicked();
		}

		/// <summary>
		/// Called when reset button is clicked.
		/// </summary>
		private void OnResetButtonClicked()
		{
			TaxiDataSource.Current.ResetAirports();
		}
	}
}
