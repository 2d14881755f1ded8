/*
 * Builds the user menu, a BaseMenuScreen whose AddMenuButtons registers Home and Back, four
 * configuration buttons and a pulse calibration button. Every handler only calls the window
 * manager's BringToFront with a fixed screen name; nothing here reads or writes settings.
 */
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;

namespace Zaltelio.UI.Application.Menus
{
	/// <summary>
	/// Implements the User menu screen (behind the user password)
	/// </summary>
	internal class UserMenuScreen : BaseMenuScreen
	{
		#region Constructors

		/// <summary>
		/// Initialises a new instance of the <see cref="UserMenuScreen"/> class.
		/// </summary>
		public UserMenuScreen()
			: base( "UserMenuScreen", "WindowHierarchy.UserMenu" )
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

			// The "UserMenuScreen." prefix marks the text keys of this screen's own buttons.
			iMenuButtons.Add( "UserMenuScreen.RadioTypeButton", "RadioTypeButton", OnRadioTypeButtonClicked );
			iMenuButtons.Add( "UserMenuScreen.CommsModeButton", "CommsModeButton", OnCommsModeButtonClicked );
			iMenuButtons.Add( "UserMenuScreen.NavigationSoftwareButton", "NavigationSoftwareButton", OnNavigationSoftwareButtonClicked );
			iMenuButtons.Add( "UserMenuScreen.FeatureAccessButton", "FeatureAccessButton", OnFeatureAccessButtonClicked );

			// The pulse calibration button exists only when the current configuration uses a
			// meter. The check is made while the buttons are added, so without a meter its handler
			// cannot be reached.
			if( Configuration.Current.Meter.UsingMeter )
			{
				iMenuButtons.Add( "UserMenuScreen.PulseCalibrationButton", "PulseCalibrationButton", OnPulseCalibrationButtonClicked );
			}
		}

		#endregion

		#region Private methods

		private void OnRadioTypeButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "RadioTypeScreen" );
		}

		private void OnCommsModeButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "CommsModeScreen" );
		}

		private void OnNavigationSoftwareButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "NavigationSoftwareScreen" );
		}

		private void OnFeatureAccessButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "FeatureAccessScreen" );
		}

		private void OnPulseCalibrationButtonClicked()
		{
			// The screen name differs from the button name: pulse calibration opens
			// ConfigPulseScreen.
			TaxiDataSource.Current.WindowManager.BringToFront( "ConfigPulseScreen" );
		}

		#endregion
	}
}
