/*
 * Shows GPS diagnostics as a name/value list with 30/70 column widths, and a switch button toggles
 * between the internal and external sources. iShowingInternalInfo starts true, which matches the
 * constructor binding the internal source. The window title is derived from the same flag and is
 * reapplied each time the screen is brought to front, so it stays correct after leaving and
 * returning.
 */
using Zaltelio.Taxi.Data;
using Zaltelio.Parameters;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;

namespace Zaltelio.Taxi.Application
{
	class GpsInfoScreen : BaseListScreen
	{
		bool iShowingInternalInfo = true;

		public GpsInfoScreen() : base("GpsInfoScreen", "WindowHierarchy.GpsInfo")
		{
			BaseInitialise(false);

			iListView.DataSource = TaxiDataSource.Current.InternalGpsDiagnostics;
			TaxiDataSource.Current.InternalGpsDiagnostics.RegisterInterface(iListView);
		}

		public override void OnBroughtToFront()
		{
			base.OnBroughtToFront();
			SetTitle();
		}

		protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
		{
			SideBar sidebar = GetSideBar(1);

			sidebar.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
			sidebar.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
			sidebar.AddGraphicButton("NextTabButton", OnSwitchButtonClicked);
		}

		protected override ListView CreateList()
		{
			ListView list = new ListView();
			list.Header.Columns.Add("GpsDiagnosticsList.Header.Name", 30, Painting.Alignment.Left);
			list.Header.Columns.Add("GpsDiagnosticsList.Header.Value", 70, Painting.Alignment.Left);
			return list;
		}

		void SetTitle()
		{
			string windowTitle = iShowingInternalInfo ? "GpsInfoScreen.InternalTitle" : "GpsInfoScreen.ExternalTitle";
			TaxiDataSource.Current.WindowManager.SetWindowTitle(windowTitle, true);
		}

		void OnSwitchButtonClicked()
		{
			// The flag is flipped first so that SetTitle and the source choice below both read the
			// new state. For example, starting from true, the first press shows the external title
			// and the external source.
			iShowingInternalInfo = !iShowingInternalInfo;
			SetTitle();

			// Clears every interface registered on the outgoing source before rebinding.
			iListView.DataSource.UnregisterAllInterfaces();

			iListView.DataSource = iShowingInternalInfo ? TaxiDataSource.Current.InternalGpsDiagnostics :
				TaxiDataSource.Current.ExternalGpsDiagnostics;

			iListView.DataSource.RegisterInterface(iListView);

			Refresh();
		}

	}
}
