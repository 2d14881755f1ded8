using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;

namespace Zaltelio.UI.Application.Menus
{
	/// <summary>
	/// Implements the Theme menu screen
	/// </summary>
	internal class ThemeScreen : BaseMenuScreen
	{
		#region Constructors

		/// <summary>
		/// Initialises a new instance of the <see cref="ThemeScreen"/> class.
		/// </summary>
		public ThemeScreen()
			: base( "ThemeScreen", "WindowHierarchy.Theme" )
		{
			// Complete base initialisation
			BaseInitialise( false );
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Add the menu buttons
		/// </summary>
		protected override void AddMenuButtons()
		{
			// Add system buttons
			iMenuButtons.Add( "HomeButton", "HomeButton", OnHomeButtonClicked );
			iMenuButtons.Add( "BackButton", "BackButton", OnBackButtonClicked );

			iMenuButtons.Add( "ThemeScreen.ColoursButton", "ThemeColoursButton", OnColoursButtonClicked );
			iMenuButtons.Add( "ThemeScreen.FontsButton", "ThemeFontsButton", OnFontsButtonClicked );
			iMenuButtons.Add( "ThemeScreen.HomeScreenButton", "ThemeHomeButton", OnHomeScreenButtonClicked );
		}

		#endregion

		#region Private methods

		private void OnColoursButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "ThemeColoursScreen" );
		}

		private void OnFontsButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "ThemeFontsScreen" );
		}

		private void OnHomeScreenButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "ThemeHomeScreen" );
		}

		#endregion
	}
}
