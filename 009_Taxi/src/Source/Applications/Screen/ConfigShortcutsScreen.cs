/*
 * Check-list screen over the shared shortcut settings. Entering calls Restore on them before the
 * base entry handling. Save persists the shortcuts and leaves. Cancel leaves without calling
 * SaveShortcuts. Reset calls ResetShortcuts and repaints the list in place.
 */
using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.UI.Controls;

namespace Zaltelio.Taxi.Application
{
	class ConfigShortcutsScreen : BaseListScreen
	{
		public ConfigShortcutsScreen()
			: base("ConfigShortcutsScreen", "ConfigShortcutsScreen.Title")
		{
			BaseInitialise(false);

			iListView.DataSource = TaxiDataSource.Current.Shortcuts;
			TaxiDataSource.Current.Shortcuts.RegisterInterface(iListView);
		}

		public override void OnEnterScreen()
		{
			TaxiDataSource.Current.Shortcuts.Restore();
			base.OnEnterScreen();
		}

		protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
		{
			SideBar sideBar1 = GetSideBar(1);

			sideBar1.AddGraphicButton("MiniHomeButton", new OnButtonClickedDelegate(OnHomeButtonClicked));
			sideBar1.AddGraphicButton("CancelButton", new OnButtonClickedDelegate(OnBackButtonClicked));
			sideBar1.AddGraphicButton("SaveButton", new OnButtonClickedDelegate(OnSaveButtonClicked));
			sideBar1.AddGraphicButton("ResetButton", new OnButtonClickedDelegate(OnResetButtonClicked));
		}

		protected override ListView CreateList()
		{
			ListView list = new CheckListView();
			// The second column has an empty header; the widths of 84 and 16 add up to 100.
			list.Header.Columns.Add("ConfigShortcutsScreen.Shortcut", 84, Alignment.MiddleLeft);
			list.Header.Columns.Add(string.Empty, 16, Alignment.MiddleLeft);
			return list;
		}

		private void OnSaveButtonClicked()
		{
			TaxiDataSource.Current.SaveShortcuts();
			OnBackButtonClicked();
		}

		private void OnResetButtonClicked()
		{
			TaxiDataSource.Current.ResetShortcuts();
			// Invalidate repaints the list so the reset values show without leaving the screen.
			iListView.Invalidate();
		}
	}
}
