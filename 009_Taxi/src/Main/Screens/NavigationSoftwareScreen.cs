/*
 * Lists the available navigation software so the user can pick one. Each time the screen is
 * entered, the list's selection is reset to the stored user setting. Save passes the chosen entry
 * to TaxiDataSource and leaves; Cancel leaves without applying anything.
 */
using System;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.User;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.UI.Settings;

namespace Zaltelio.Taxi.Application
{
	class NavigationSoftwareScreen : BaseListScreen
	{
		private NavSoftwareDataSource iDataSource;

		public NavigationSoftwareScreen()
			: base("NavigationSoftwareScreen", "NavigationSoftwareScreen.Title")
		{
			BaseInitialise(false);

			iDataSource = new NavSoftwareDataSource();
			iListView.DataSource = iDataSource;
		}

		public override void OnEnterScreen()
		{
			base.OnEnterScreen();

			// Resetting here discards any unsaved choice left from a previous visit.
			iDataSource.SelectedNavSoftware = UserInterfaceSettings.NavigationSoftware;
		}

		protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
		{
			SideBar l = GetSideBar(1);
			l.AddGraphicButton("SaveButton", new OnButtonClickedDelegate(OnSaveButtonClicked));
			l.AddGraphicButton("CancelButton", new OnButtonClickedDelegate(OnBackButtonClicked));
		}

		protected override ListView CreateList()
		{
			ListView l = new ListView();
			l.Header.Columns.Add("NavigationSoftwareScreen.Header.Type", 100, Alignment.BottomLeft);
			return l;
		}

		private void OnSaveButtonClicked()
		{
			// The selection is applied before going back, so the previous screen sees the new
			// choice.
			TaxiDataSource.Current.SelectNavigationSoftware(iDataSource.SelectedNavSoftware);
			OnBackButtonClicked();
		}
	}
}
