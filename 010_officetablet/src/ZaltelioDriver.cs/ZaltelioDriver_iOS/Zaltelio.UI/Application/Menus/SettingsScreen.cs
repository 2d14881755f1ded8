/*
 * Builds the Settings menu on BaseMenuScreen. The constructor completes base initialisation, and
 * AddMenuButtons registers each button as a text key, a control name and a click handler. Most
 * handlers bring a named screen to the front through the window manager. The user menu and tools
 * buttons instead pop up a password entry tagged with a ValueEntryAction, so no screen is opened
 * directly for them.
 */
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;

namespace Zaltelio.UI.Application.Menus
{
	/// <summary>
	/// Implements the Settings menu screen
	/// </summary>
	internal class SettingsScreen : BaseMenuScreen
	{
		#region Constructors

		/// <summary>
		/// Initialises a new instance of the <see cref="SettingsScreen"/> class.
		/// </summary>
		public SettingsScreen()
			: base( "SettingsScreen", "WindowHierarchy.Settings" )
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

			// The screen's own button keys are prefixed with "SettingsScreen.", while the shared
			// Home and Back buttons use bare keys.
			iMenuButtons.Add( "SettingsScreen.VolumeButton", "VolumeButton", OnVolumeButtonClicked );
			iMenuButtons.Add( "SettingsScreen.BrightnessButton", "BrightnessButton", OnBrightnessButtonClicked );
			iMenuButtons.Add( "SettingsScreen.LanguageButton", "LanguageButton", OnLanguageButtonClicked );
			iMenuButtons.Add( "SettingsScreen.ThemeButton", "ThemeButton", OnThemeButtonClicked );
			iMenuButtons.Add( "SettingsScreen.BluetoothButton", "BluetoothButton", OnBluetoothButtonClicked );

			// The Shortcuts and Diagnostics buttons are registered only when the current
			// configuration reports the feature as available; when the feature is off, neither the
			// button nor its handler is wired up.
			if( Configuration.Current.Misc.IsFeatureAvailable( Feature.Shortcuts ) )
			{
				iMenuButtons.Add( "SettingsScreen.ShortcutsButton", "ShortcutsButton", OnShortcutsButtonClicked );
			}

			if( Configuration.Current.Misc.IsFeatureAvailable( Feature.Diagnostics ) )
			{
				iMenuButtons.Add( "SettingsScreen.DiagnosticsButton", "DiagnosticsButton", OnDiagnosticsButtonClicked );
			}

			iMenuButtons.Add( "SettingsScreen.UserMenuButton", "UserMenuButton", OnUserMenuButtonClicked );
			iMenuButtons.Add( "SettingsScreen.ToolsButton", "ToolsButton", OnToolsButtonClicked );
		}

		#endregion

		#region Private methods

		private void OnVolumeButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "VolumeScreen" );
		}

		private void OnBrightnessButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "BrightnessScreen" );
		}

		private void OnLanguageButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "LanguageScreen" );
		}

		private void OnThemeButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "ThemeScreen" );
		}

		private void OnBluetoothButtonClicked()
		{
			// The Bluetooth button opens the scan screen, not a screen named after the button.
			TaxiDataSource.Current.WindowManager.BringToFront( "BluetoothScanScreen" );
		}

		private void OnShortcutsButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "ConfigShortcutsScreen" );
		}

		private void OnDiagnosticsButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "DiagnosticsScreen" );
		}

		private void OnUserMenuButtonClicked()
		{
			// Unlike the other handlers, this opens no screen itself: it pops up a password entry
			// tagged with UserMenuPassword.
			PopUpPassword( ValueEntryAction.UserMenuPassword );
		}

		private void OnToolsButtonClicked()
		{
			// Takes the same path as the user menu button, but tagged with ToolsMenuPassword.
			PopUpPassword( ValueEntryAction.ToolsMenuPassword );
		}

		#endregion
	}
}
