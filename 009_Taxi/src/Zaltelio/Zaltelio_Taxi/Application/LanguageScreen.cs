using Zaltelio.Data;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;

namespace Zaltelio.Taxi.Application
{
	/// <summary>
	/// LanguageScreen is an individual screen used to show the language selection screen.
	/// </summary>
	internal class LanguageScreen : BaseListScreen
	{
		//---------------------------------------------------------------------
		// Constructor
		//---------------------------------------------------------------------

		/// <summary>
		/// Constructs the screen.
		/// </summary>
		public LanguageScreen()
			: base("LanguageScreen", "WindowHierarchy.Language")
		{
			BaseInitialise(false);

			iListView.DataSource = (TableDataSource)TaxiDataSource.Current.Locales;
		}

		//---------------------------------------------------------------------
		// Protected methods
		//---------------------------------------------------------------------

		/// <summary>
		/// Called when the sidebars are posted.
		/// </summary>
		/// <param name="aUseScrollTopAndBottom">Indicates whether to use scroll top and bottom buttons when creating the sidebars.</param>
		protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
		{
			SideBar sideBar = GetSideBar(1);

			sideBar.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
			sideBar.AddGraphicButton("MiniBackButton", OnBackButtonClicked);

			// With scroll top and bottom buttons the OK button shares the first sidebar. Otherwise
			// it sits alone on a second sidebar.
			if (aUseScrollTopAndBottom)
			{
				sideBar.AddGraphicButton("OkButton", OnSelectButtonClicked);
			}
			else
			{
				SideBar sideBar2 = GetSideBar(2);

				sideBar2.AddGraphicButton("OkButton", OnSelectButtonClicked);
			}
		}

		/// <summary>
		/// Creates the list view used to present the languages.
		/// </summary>
		/// <returns>A newly created ListView instance.</returns>
		protected override ListView CreateList()
		{
			ListView listView = new ListView();

			// The two column widths add up to 100.
			listView.Header.Columns.Add("LocalesList.Header.Flag", 17, Zaltelio.UI.Drawing.Painting.Alignment.Centre);
			listView.Header.Columns.Add("LocalesList.Header.Language", 83, Zaltelio.UI.Drawing.Painting.Alignment.Centre);

			return listView;
		}

		private void OnSelectButtonClicked()
		{
			// The language changes before the main form is told, so LocaleChanged runs with the
			// new selection in place.
			TaxiDataSource.Current.Locales.ChangeLanguageToSelected();

			MainForm.Instance.LocaleChanged();
		}
	}
}
