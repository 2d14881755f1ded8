/*
 * Shows GPRS diagnostics as a name/value list and, when an external diagnostics source exists,
 * lets the user toggle between the internal and external sources. The constructor binds the list
 * to the internal source. The switch handler flips a flag, retitles the window, moves the list's
 * registration from the old source to the other one, then redraws.
 */
using Zaltelio.Taxi.Data;
using Zaltelio.Parameters;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;

namespace Zaltelio.Taxi.Application
{
	class GprsInfoScreen : BaseListScreen
	{
		bool iShowingExternalInfo = false;

		public GprsInfoScreen() : base("GprsInfoScreen", "WindowHierarchy.GprsInfo")
		{
			BaseInitialise(false);

			iListView.DataSource = TaxiDataSource.Current.GprsDiagnostics;
			TaxiDataSource.Current.GprsDiagnostics.RegisterInterface(iListView);
		}

		protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
		{
			SideBar sidebar = GetSideBar(1);

			sidebar.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
			sidebar.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
			
			// The switch button is added only if an external source exists when the sidebar is
			// built.
			if (TaxiDataSource.Current.ExternalGprsDiagnostics != null)
			{
				sidebar.AddGraphicButton("NextTabButton", OnSwitchButtonClicked);
			}
		}

		protected override ListView CreateList()
		{
			ListView list = new ListView();
			list.Header.Columns.Add("GprsDiagnosticsList.Header.Name", 40, Painting.Alignment.Left);
			list.Header.Columns.Add("GprsDiagnosticsList.Header.Value", 60, Painting.Alignment.Left);
			return list;
		}

		void OnSwitchButtonClicked()
		{
			iShowingExternalInfo = !iShowingExternalInfo;
			Title = iShowingExternalInfo ? "GprsDiagnosticsScreen.TitleExternal" : "WindowHierarchy.GprsInfo";
			TaxiDataSource.Current.WindowManager.SetWindowTitle(Title, true);

			// Clears every interface registered on the outgoing source, not just this list, before
			// the list is rebound and re-registered below.
			iListView.DataSource.UnregisterAllInterfaces();

			iListView.DataSource = 
				iShowingExternalInfo ? TaxiDataSource.Current.ExternalGprsDiagnostics :
				TaxiDataSource.Current.GprsDiagnostics;

			iListView.DataSource.RegisterInterface(iListView);

			Refresh();
		}

	}
}
