using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;
using Zaltelio.Taxi.UI;

namespace Zaltelio.UI.Application.Menus
{
	/// <summary>
	/// Implements a Diagnostics menu screen
	/// </summary>
	internal class DiagnosticsScreen : BaseMenuScreen
	{
		#region Constructors

		/// <summary>
		/// Initialises a new instance of the <see cref="DiagnosticsScreen"/> class.
		/// </summary>
		public DiagnosticsScreen()
			: base( "DiagnosticsScreen", "WindowHierarchy.Diagnostics" )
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
            // The GPS, GPRS and transmit statistics buttons are added only when the GPS feature is
            // available, so their screens cannot be reached from this menu otherwise.
            if (Configuration.Current.Misc.IsFeatureAvailable(Parameters.Feature.Gps))
            {
                iMenuButtons.Add("DiagnosticsScreen.GpsButton", "DiagnosticsScreen.GpsButton", OnGpsButtonClicked);
                iMenuButtons.Add("DiagnosticsScreen.GprsButton", "DiagnosticsScreen.GprsButton", OnGprsButtonClicked);
                iMenuButtons.Add("DiagnosticsScreen.TxStatsButton", "DiagnosticsScreen.TxStatsButton", OnTxStatsButtonClicked);
            }

			if( Configuration.Current.Meter.UsingMeter )
			{
				// The first argument reuses the MainMenuScreen key rather than a DiagnosticsScreen
				// one, and the second argument has no screen prefix, unlike the other buttons.
				iMenuButtons.Add( "MainMenuScreen.MeterButton", "MeterButton", OnMeterButtonClicked );
			}

			if( Configuration.Current.Swipe.UseExternalCardHandler )
			{
				// External card transactions are reachable here only when an external card handler
				// is configured.
				iMenuButtons.Add( "DiagnosticsScreen.TransactionsButton", "TransactionsButton", OnTransactionsButtonClicked );				
			}

            // The version button does not depend on configuration and is always the last button
            // added.
            iMenuButtons.Add("DiagnosticsScreen.VersionButton", "DiagnosticsScreen.VersionButton", OnVersionButtonClicked);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Called when [gps button clicked].
		/// </summary>
		private void OnGpsButtonClicked()
		{
			// Each handler opens its screen by name, so the string must match the name that screen
			// was registered under.
			TaxiDataSource.Current.WindowManager.BringToFront( "GpsInfoScreen" );
		}

        /// <summary>
        /// Called when [gprs button clicked].
        /// </summary>
        private void OnGprsButtonClicked()
        {
            TaxiDataSource.Current.WindowManager.BringToFront("GprsInfoScreen");
        }

        /// <summary>
        /// Called when [tx stats button clicked].
        /// </summary>
        private void OnTxStatsButtonClicked()
        {
            TaxiDataSource.Current.WindowManager.BringToFront("TxStatsScreen");
        }

		/// <summary>
		/// Called when [meter button clicked].
		/// </summary>
		private void OnMeterButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "MeterDiagnostics" );
		}

		/// <summary>
		/// Called when [transactions button clicked].
		/// </summary>
		private void OnTransactionsButtonClicked()
		{           
			TaxiDataSource.Current.WindowManager.BringToFront( "ExternalCreditCardTransactionScreen" );
		}

		/// <summary>
		/// Show the version information screen.
		/// </summary>
		private void OnVersionButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "VersionScreen" );
		}

		#endregion
    }
}
