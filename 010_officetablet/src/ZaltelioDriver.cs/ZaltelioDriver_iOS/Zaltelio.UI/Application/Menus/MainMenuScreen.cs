/*
 * The home menu fills the grid that BaseMenuScreen lays out, calling AddMenuButtons while the
 * buttons are created. The button list depends on the configuration at that moment: seven buttons
 * always come first, then map and navigation, meter and airports as the configuration allows, and
 * settings and shut down always come last, for 9 to 13 buttons in all. Most buttons bring a named
 * screen to the front through the data source's window manager. UpdateTheme can run again whenever
 * the home screen theme changes, to add or remove a large status control on the first page.
 */
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Settings;

namespace Zaltelio.UI.Application.Menus
{
	/// <summary>
	/// Implements the home menu screen
	/// </summary>
	internal class MainMenuScreen : BaseMenuScreen
	{
		#region Constructors

		/// <summary>
		/// Initialises a new instance of the <see cref="MainMenuScreen"/> class.
		/// </summary>
		public MainMenuScreen()
			: base( "MainMenuScreen", "WindowHierarchy.MainMenu" )
		{
			// Complete base initialisation
			BaseInitialise( false );

			// UpdateTheme uses iMenuButtons, which BaseMenuScreen.InitialiseScreen sets, so it
			// must not run before the screen has been initialised.
			UpdateTheme();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Shows or hides the large status on the menu's first page, as the home screen theme says.
		/// </summary>
		public void UpdateTheme()
		{
			if( UserInterfaceSettings.HomeScreen == HomeScreenTheme.MenuAndStatus )
			{
				// The status control is made once and kept even while the theme hides it, so
				// switching back reuses the same control.
				if( iStatusControl == null )
				{
					iStatusControl = new LargeStatusControl();
				}
				iMenuButtons.FirstPageExtraControl = iStatusControl;
			}
			else
			{
				iMenuButtons.FirstPageExtraControl = null;
			}

			// Redraws the screen so the first page shows or drops the status control at once.
			Invalidate();
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Add the menu buttons
		/// </summary>
		protected override void AddMenuButtons()
		{
			iMenuButtons.Add( "MainMenuScreen.JobsButton", "JobsButton", OnJobsButtonClicked );
			iMenuButtons.Add( "MainMenuScreen.CommandsButton", "CommandsButton", OnCommandsButtonClicked );
			iMenuButtons.Add( "MainMenuScreen.MessagesButton", "MessagesButton", OnMessagesButtonClicked );
			iMenuButtons.Add( "MainMenuScreen.DriverMessagesButton", "DriverMessagesButton", OnDriverMessagesButtonClicked );
			iMenuButtons.Add( "MainMenuScreen.ZonesButton", "ZonesButton", OnZonesButtonClicked );
			iMenuButtons.Add( "MainMenuScreen.BidsButton", "BidsButton", OnBidsButtonClicked );
			iMenuButtons.Add( "MainMenuScreen.JobPreviewButton", "JobPreviewButton", OnJobPreviewButtonClicked );

			// Map and navigation are added as a pair, only when some navigation software is
			// configured.
			if( Configuration.Current.Map.NavigationSoftware != NavSoftware.NoMap )
			{
				iMenuButtons.Add( "MainMenuScreen.MapButton", "MapButton", OnMapButtonClicked );
				iMenuButtons.Add( "MainMenuScreen.NavigationButton", "NavigationButton", OnNavigationButtonClicked );
			}

			if( Configuration.Current.Meter.UsingMeter )
			{
				iMenuButtons.Add( "MainMenuScreen.MeterButton", "MeterButton", OnMeterButtonClicked );
			}

			if( Configuration.Current.Misc.IsFeatureAvailable( Feature.Airports ) )
			{
				iMenuButtons.Add( "MainMenuScreen.AirportsButton", "AirportsButton", OnAirportsButtonClicked );
			}

			// Settings and shut down are added after every optional button, so they stay at the
			// end of the grid.
			iMenuButtons.Add( "MainMenuScreen.SettingsButton", "SettingsButton", OnSettingsButtonClicked );
			iMenuButtons.Add( "MainMenuScreen.ShutDownButton", "ShutDownButton", OnShutDownButtonClicked );
		}

		#endregion

		#region Private methods

		private void OnJobsButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "JobsScreen" );
		}

		private void OnCommandsButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "CommandsScreen" );
		}

		private void OnMessagesButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "MessagesScreen" );
		}

		private void OnDriverMessagesButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "DriverMessagesScreen" );
		}

		private void OnZonesButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "ZonesScreen" );
		}

		private void OnBidsButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "BidsScreen" );
		}

		private void OnJobPreviewButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "JobPreviewScreen" );
		}

		private void OnMapButtonClicked()
		{
			// The map is opened through the data source's ShowMapScreen, not by naming a screen as
			// the other buttons do.
			TaxiDataSource.Current.ShowMapScreen();
		}

		private void OnNavigationButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "NavigateScreen" );
		}

		private void OnMeterButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "MeterScreen" );
		}

		private void OnAirportsButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "AirportsScreen" );
		}

		private void OnSettingsButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "SettingsScreen" );
		}

		#endregion

		#region Private Fields

		// The large status shown on the first page with the MenuAndStatus home screen theme
		private LargeStatusControl iStatusControl;

		#endregion
	}
}
