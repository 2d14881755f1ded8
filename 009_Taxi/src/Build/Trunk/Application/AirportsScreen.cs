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
	internal class AirportsScreen : BaseListScreen
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AirportsScreen"/> class.
		/// </summary>
		public AirportsScreen() :
			base("AirportsScreen", "WindowHierarchy.Airports")
		{
			// true: this screen shows the meter alongside the list.
			BaseInitialise(true);

			iListView.DataSource = TaxiDataSource.Current.AirportInformation;
			TaxiDataSource.Current.AirportInformation.RegisterInterface(iListView);
		}

		/// <summary>
		/// Called when this screen is displayed.
		/// </summary>
		public override void OnEnterScreen()
		{
			// if coming from the airport selection page, the airport was not hidden.
			// coming straight here from the main menu, the airport was hidden.
			TaxiDataSource.Current.AirportInformation.HideUnwanted(true);
			base.OnEnterScreen();
		}
		/// <summary>
		/// Add the buttons of the sidebar
		/// </summary>
		/// <param name="aUseScrollTopAndBottom"></param>
		protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
		{
			SideBar lSideBar1 = GetSideBar(1);
			SideBar lSideBar2 = GetSideBar(2);

			lSideBar1.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
			lSideBar1.AddGraphicButton("MiniBackButton", OnBackButtonClicked);

			// With scroll top/bottom enabled, View goes on the first sidebar; otherwise a second
			// sidebar is created for it.
			if (aUseScrollTopAndBottom)
			{
				lSideBar1.AddGraphicButton("ViewButton", OnViewButtonClicked);
			}
			else
			{
				lSideBar2.AddGraphicButton("ViewButton", OnViewButtonClicked);
			}
		}

		/// <summary>
		/// Generates a suitable list view.
		/// </summary>
		protected override ListView CreateList()
		{
			// A plain list. Airports are chosen on AirportSelectionScreen, not here.
			ListView lListView = new ListView();
			lListView.Header.Columns.Add("AirportsList.Header.Airport", 100, Alignment.MiddleLeft);
			return lListView;
		}

		/// <summary>
		/// Called when view button is clicked.
		/// </summary>
		private void OnViewButtonClicked()
		{
			TaxiDataSource.Current.ViewFlights();
		}
	}
}
