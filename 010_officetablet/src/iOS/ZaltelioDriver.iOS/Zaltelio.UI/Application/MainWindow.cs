using System;
using Zaltelio.Core;
using Zaltelio.Core.Gps;
using Zaltelio.Core.Threading;
using Zaltelio.Core.Sound;
using Zaltelio.Core.Text;
using Zaltelio.Parameters;
using static Zaltelio.Parameters.Globals;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Messages;
using Zaltelio.Taxi.Data.Addresses;
using Zaltelio.Taxi.Map;
using Zaltelio.UI.Application.Input;
using Zaltelio.UI.Application.Menus;
using Zaltelio.UI.Controls;
using Zaltelio.Taxi.UI;
using Zaltelio.UI.Addresses;
using Zaltelio.UI.Settings;
using Zaltelio.Navigation;
using System.IO;
using Zaltelio.VirtualFileSystem;
using Zaltelio.OperatingSystems;
using Zaltelio.Devices;
using static Zaltelio.Devices.ExternalCardTransaction;
using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.Taxi.Application;

namespace Zaltelio.UI.Application
{
    /// <summary>
    /// Provides the default window manager.  The window manager is a managed screen
    /// container eg, it contains the main managed screens and pop ups
    /// </summary>
    public class MainWindow : MainForm
    {
		#region Public Methods

		/// <summary>
		/// Edits a parameter
		/// </summary>
		/// <param name="aParameter">The parameter.</param>
		/// <param name="aSaveOnChange">If true then save on change.</param>
        public override void EditParameter( Parameter aParameter, bool aSaveOnChange )
		{
			if( aParameter != null )
			{
                // Only TextString parameters get the text editor; every other parameter type goes
                // to the numeric editor.
                if( aParameter.ParameterType == Parameter.Type.TextString )
                {
                    var _screen = iWindowManager.GetPopUp( "ParameterTextEditScreen" ) as ParameterTextEditScreen;
                    // If the pop-up is missing or is not of the expected type, the `as` cast gives
                    // null and nothing is shown.
                    if( _screen != null )
                    {
                        _screen.DataSource = aParameter;
                        _screen.SaveOnChange = aSaveOnChange;
                        iWindowManager.PopUp( _screen );
                    }
                }
                else
                {
                    var _screen = iWindowManager.GetPopUp( "ParameterNumericEditScreen" ) as ParameterNumericEditScreen;
                    if( _screen != null )
                    {
                        _screen.DataSource = aParameter;
                        _screen.SaveOnChange = aSaveOnChange;
                        iWindowManager.PopUp( _screen );
                    }
                }
			}
        }

		/// <summary>
		/// Called when a external value entry screen is accepted.
		/// </summary>
		/// <param name="aAction">the action associated with the value entry.</param>
		/// <param name="aValue">the value entered and accepted.</param>
        public override void OnValueEntryAccepted( ValueEntryAction aAction, string aValue )
		{
			switch( aAction )
			{
				case ValueEntryAction.BidInZone:
					TaxiDataSource.Current.SendBid( StringParser.ToInt32( aValue ) );
					break;
				case ValueEntryAction.PlotInZone:
					TaxiDataSource.Current.PlotInZone( StringParser.ToInt32( aValue ) );
					break;
				case ValueEntryAction.EnquireInZone:
					TaxiDataSource.Current.EnquireInZone( StringParser.ToInt32( aValue ) );
					break;
				case ValueEntryAction.VehicleQueryInZone:
					TaxiDataSource.Current.SendVehicleQuery( StringParser.ToInt32( aValue ) );
					break;
                case ValueEntryAction.DocumentNumber:
                    TaxiDataSource.Current.SendDocumentNumber( aValue );
                    break;
				case ValueEntryAction.EtaCallback:
					// The ETA is parsed to a byte, so the value passed on is limited to 0–255.
					TaxiDataSource.Current.SendEtaCallback( StringParser.ToByte( aValue ) );
					break;
				case ValueEntryAction.ExternalCreditCard:
					TaxiDataSource.Current.NewExternalCardTransaction( StringParser.ToUInt32( aValue ) );
					break;
				case ValueEntryAction.LoyaltyCardNumber:
					TaxiDataSource.Current.LoyaltyCardNumberEntered( aValue );
					break;
				case ValueEntryAction.MeterExtras:
					// The entered text replaces the whole extras value as an unsigned 64-bit
					// number.
					TaxiDataSource.Current.MeterData.UnshiftedExtras = StringParser.ToUInt64( aValue );

					break;

                case ValueEntryAction.ToolsMenuPassword:
                    // The password must match exactly, including case. A wrong password closes
                    // nothing and shows no error.
                    if (TaxiDataSource.Current.GetToolsPassword() == aValue)
                        iWindowManager.BringToFront( "ToolsScreen" );
                    break;

                case ValueEntryAction.UserMenuPassword:
                    if (Configuration.Current.Misc.UserPassword == aValue)
                        iWindowManager.BringToFront( "UserMenuScreen" );
					break;

				case ValueEntryAction.LoyaltyPassword:
                    TaxiDataSource.Current.SendLoyaltyCardMessage( aValue );
					break;

				case ValueEntryAction.PulseCountManual:
					TaxiDataSource.Current.PulseCalibration.SetPulseCount( aValue );
					break;

				case ValueEntryAction.PulseDistance:
					TaxiDataSource.Current.PulseCalibration.SetDistance( aValue );
					break;

				case ValueEntryAction.CreditCardTestPassword:
                    TaxiDataSource.Current.OnExternalCardTestPasswordEntered( aValue );
					break;
				
				case ValueEntryAction.VoiceCall:
					// The number is kept so the next phone number entry screen opens pre-filled
					// with the last number dialled.
					iPhoneNumber = aValue;
					// The flags stop automatic area switching while the channel changes into voice
					// mode.
					TaxiDataSource.Current.BeginVoiceMode( 250,
														   ChannelChangeFlags.DisableAutomaticAreaSwitching | ChannelChangeFlags.SwitchingToVoiceMode,
														   iPhoneNumber,
														   int.MaxValue );
					break;

				case ValueEntryAction.BluetoothPin:
					TaxiDataSource.Current.BluetoothPinEntered( aValue );
					break;

				case ValueEntryAction.ActivationCode:
					// The code is kept so the activation prompt opens pre-filled with it, and so
					// the ReplaceExistingActivation answer can retry with the same code.
					iActivationCode = aValue;

					// The first attempt does not replace an existing activation. Replacing needs a
					// Yes to ReplaceExistingActivation, which retries with true.
					DoCloudActivation( false );
					break;

                case ValueEntryAction.ClearSignature:
                    // The cast chooses the SignatureRecord overload of SetSignature for the null
                    // argument.
                    TaxiDataSource.Current.FareInformation.SetSignature( (Taxi.Data.Fare.SignatureRecord)null );
                    break;
			}
        }

		/// <summary>
		/// Called when a yes no screen has been answered yes to
		/// </summary>
		/// <param name="aYesNoAction"></param>
        public override void OnYesSelected( YesNoAction aYesNoAction )
		{
			switch( aYesNoAction )
			{
				case YesNoAction.CalibrateScreen:
					OpSystem.Current.StartTouchScreenCalibration();
					// The window is redrawn after calibration is started.
					Refresh();
					break;
				case YesNoAction.CreditCardTestMode:
					TaxiDataSource.Current.SetExternalCardTransactionMode( Mode.Test );
					break;
				case YesNoAction.CreditCardTrainingMode:
					TaxiDataSource.Current.SetExternalCardTransactionMode( Mode.Training );
					break;
				case YesNoAction.ResetShiftTotals:
					TaxiDataSource.Current.ResetShiftMeterTotals();
					break;
				case YesNoAction.ConfirmCommand:
					TaxiDataSource.Current.SendCurrentCommand();
					break;
				case YesNoAction.ExternalCreditCardCancel:
					// Only the most recent external card transaction is cancelled.
					TaxiDataSource.Current.CancelExternalCardTransaction( TaxiDataSource.Current.ExternalCardTransactions.GetLastTransaction() );
					break;
				case YesNoAction.PrintMeterReceipt:
                    TaxiDataSource.Current.MeterData.PrintReceipt();
					break;
				case YesNoAction.ReplaceExistingActivation:
					DoCloudActivation( true );

					break;
			}
        }

        /// <summary>
        /// Of all the actions, only PrintMeterReceipt responds to No. Declining the receipt ends
        /// the hire, while Yes prints the receipt and does not end the hire here.
        /// </summary>
        public override void OnNoSelected(YesNoAction aYesNoAction)
        {
            switch (aYesNoAction)
            {
                case YesNoAction.PrintMeterReceipt:
                    TaxiDataSource.Current.EndHireMeter();
                    break;
            }
        }
		/// <summary>
		/// Pop ups the activation code screen.
		/// </summary>
		public override void PopUpActivationCode()
		{
			// Activation is offered only when removable storage is available; otherwise a
			// translated error is shown.
			if( Device.Current.IsRemovableStorageAvailable( true, true ) )
			{
				TextEntryValue _value = new TextEntryValue( "ActivationScreen.Prompt", iActivationCode, 20 );
				_value.KeyLayout = UI.Controls.Keyboard.KeyLayout.CapTextAndNumeric;

				PopUpTextEntryScreen( _value, ValueEntryAction.ActivationCode );
			}
			else
			{
				PopUpError( "ActivationScreen.NoSdCard", true );
			}

		}

		/// <summary>
		/// Pop up a message received screen.
		/// </summary>
		/// <param name="aMessage">
		/// A <see cref="System.String"/>
		/// The message to display on the screen.
		/// </param>
		/// <param name="aShowIndicator">
		/// A <see cref="System.Boolean"/>
		/// Show the "from head office" subtitle.
		/// </param>
		/// <param name="aMode">Indicate the type of message to be displayed</param>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// True if the screen was shown; false otherwise.
		/// </returns>
		public override bool PopUpMessage( string aMessage, bool aShowIndicator, UserMessagePopupMode aMode )
		{
			// Urgent messages are shown without the message screen timer. Passenger messages use
			// their own screen, and every other mode, including urgent, uses
			// ReceivedMessageScreen.
			bool _useTimer = ( aMode != UserMessagePopupMode.UrgentMessage );
			string _messageScreenName = ( aMode == UserMessagePopupMode.Passenger ) ? "ReceivedPassengerMessageScreen" : "ReceivedMessageScreen";

			// The alert sound plays only if the pop-up was actually shown, so a suppressed message
			// makes no sound.
			if( ShowPopUpMessage( aMessage, aShowIndicator, _useTimer, _messageScreenName ) )
			{
				SoundPlayer.Play( Sounds.MessageAlert, Volumes.Current.MessageAlert.Level, false );
				return true;
			}

			return false;
		}

		/// <summary>
		/// Pop up a single line error message.
		/// </summary>
		/// <param name="aMessage">
		/// A <see cref="System.String"/>
		/// The message to display on the screen.
		/// </param>
		public override bool PopUpError( string aMessage, bool aTranslateMessage )
		{
            // Errors are dropped and false is returned while a job is being offered, so no error
            // pop-up is raised over the offer.
            if (!iJobBeingOffered)
            {
                ErrorScreen _errorScreen = (ErrorScreen)iWindowManager.GetPopUp("ErrorScreen");
                if (_errorScreen != null)
                {
                    _errorScreen.SetMessage(aMessage, aTranslateMessage);

                    return iWindowManager.PopUp(_errorScreen);
                }
            }

			return false;
		}

		/// <summary>
		/// Displays the login PIN screen.
		/// </summary>
		/// <param name="aPinLength">Length of PIN.</param>
		public override void PopUpLoginPinScreen( int aPinLength )
		{
			var _popup = iWindowManager.GetPopUp("LoginPinScreen") as LoginPinScreen;
            if (_popup != null)
            {
                // The PIN starts empty, and its numeric formatting is built from the requested PIN
                // length.
                _popup.SetDataSource( new NumericEntryValue( "LoginPinScreen.Title", string.Empty, string.Empty, NumericFormatting.Create( FormatType.Numeric, aPinLength ) ) );

                iWindowManager.PopUp( _popup );
            }
		}

		/// <summary>
		/// Displays the phone number entry screen.
		/// </summary>
		public override void PopupPhoneNumberEntryScreen()
		{
			PopUpNumericEntryScreen( "PhoneNumberEntryScreen.Title", iPhoneNumber, MaxPhoneNumberLength, ValueEntryAction.VoiceCall, true );
		}

		/// <summary>
		/// Displays the numeric entry screen with the specified data.
		/// </summary>
		/// <param name="aValue">The value.</param>
		/// <param name="aAction">The action.</param>
		/// <param name="aShowMeter">If true then show meter.</param>
        public override void PopUpNumericEntryScreen( NumericEntryValue aValue, ValueEntryAction aAction, bool aShowMeter )
        {
			// The meter variants are the same screen classes registered under separate names with
			// their meter flag set.
			var _screen = iWindowManager.GetPopUp( aShowMeter ? "GenericNumericEntryMeterScreen" : "GenericNumericEntryScreen" ) as GenericNumericEntryScreen;
            if( _screen != null )
            {
                _screen.Setup( aValue, aAction );
                iWindowManager.PopUp( _screen );
			}
        }

		/// <summary>
		/// Displays the text entry screen with the specified data.
		/// </summary>
		/// <param name="aValue">The value.</param>
		/// <param name="aAction">The action.</param>
        public override void PopUpTextEntryScreen( TextEntryValue aValue, ValueEntryAction aAction )
        {
			var _screen = iWindowManager.GetPopUp( "GenericTextEntryScreen" ) as GenericTextEntryScreen;
            if( _screen != null )
            {
                _screen.Setup( aValue, aAction );
                iWindowManager.PopUp( _screen );
            }
        }

		/// <summary>
		/// Displays the Yes No screen.
		/// </summary>
		/// <param name="aQuestion">The Yes/No question.</param>
		/// <param name="aTranslateQuestion">If true then translate question.</param>
		/// <param name="aTitle">The Title.</param>
		/// <param name="aYesNoAction">The action to perform when answered</param>
		/// <param name="aShowMeter">If true to show the meter in parallel with the screen</param>
        public override void PopUpYesNoScreen( string aQuestion, bool aTranslateQuestion, string aTitle, YesNoAction aYesNoAction, bool aShowMeter )
		{
			var _screen = iWindowManager.GetPopUp( aShowMeter ? "GenericYesNoMeterScreen" : "GenericYesNoScreen" ) as GenericYesNoScreen;
            if (_screen != null)
            {
                _screen.Setup(aQuestion, aTranslateQuestion, aTitle, aYesNoAction);
                iWindowManager.PopUp(_screen);
            }
        }

        /// <summary>
        /// Shows/hides theme specific items on the Home screen.
        /// </summary>
        public override void OnHomeScreenChanged()
        {
            MainMenuScreen screen = (MainMenuScreen)iWindowManager.GetScreen("MainMenuScreen");
            if (screen != null)
            {
                screen.UpdateTheme();
            }
        }

        /// <summary>
        /// Start the address lookup.
        /// </summary>
        /// <returns>True if lookup screen started.</returns>
        /// <param name="aSelectionOrder">Selection order.</param>
        /// <param name="aAction">A action.</param>
        public override bool StartAddressLookup(AddressSearcher.SelectionOrder aSelectionOrder, AddressSearcher.AddressSelectionAction aAction)
		{
			// Initialise AddressSearcher with correct search order and send the correct address lookup screen as an action to perform
            AddressSearcher.Instance.Order = aSelectionOrder;

            // The action is read later in OnAddressSelected, so it must be stored before the
            // lookup pop-up is shown.
            iAddressSelectionAction = aAction;

			return iWindowManager.PopUp("AddressLookupScreen");
		}

        #endregion

		#region protected methods

		/// <summary>
		/// Create Map Control 
		/// </summary>
		protected override void CreateMapControl()
		{
            // Only built-in navigation creates a map control and an address searcher. The other
            // choices only set an external app controller, and a value not listed here sets
            // neither.
            switch ( Configuration.Current.Map.NavigationSoftware )
            {
                case NavSoftware.Zaltelio:
                {
                    string _pointVectorFolder = FileSystem.Current.NavigationVoicesDirectory;
                    string _voiceFolder = Utility.AppendPathSeparator( Path.Combine( _pointVectorFolder, Configuration.Current.Map.NavigationVoice ) );

                    BaseMainForm.Map = new ZaltelioNavigationControl( FileSystem.Current.MapsDirectory, Configuration.Current.Map.MapWorkingDirectory, _voiceFolder, FileSystem.Current.LogsDirectory );

    				// Initialise the map
					InitialiseMap();

                    SetSplashScreenAction( "SplashScreen.CreatingAddressLookup" );

                    // Create the address searcher
                    AddressSearcher _addressSearcher = new ZaltelioAddressSearcher( Map );
                    // OnAddressSelected is subscribed only for built-in navigation, so
                    // StartAddressLookup's action takes effect only with it.
                    _addressSearcher.AddressSelected += new AddressSearcher.AddressSelectedDelegate( OnAddressSelected );
                    break;
                }

                case NavSoftware.Tomtom:
                {
                    NavigationAppController.Instance = new TomTomAppController();
                    break;
                }

                case NavSoftware.NDrive:
                {
                    NavigationAppController.Instance = new NDriveAppController();
                    break;
                }

                case NavSoftware.Navitel:
                {
                    NavigationAppController.Instance = new NavitelAppController();
                    break;
                }

                case NavSoftware.GoogleNavigation:
                {
                    NavigationAppController.Instance = new GoogleNavigationController();
                    break;
                }

                case NavSoftware.GoogleMaps:
                {
                    NavigationAppController.Instance = new GoogleMapsAppController();
                    break;
                }

                case NavSoftware.Osmand:
                {
                    NavigationAppController.Instance = new OsmandAppController();
                    break;
                }
            }

            // The controller may be unset, for example with built-in navigation. When it is set,
            // the window is restored whenever the navigation app raises NavigationHiding.
            if (NavigationAppController.Instance != null)
            {
                NavigationAppController.Instance.NavigationHiding += new SimpleAction(Restore);
            }
		}

		/// <summary>
		/// Start the cancellation of a user enquiry.
		/// </summary>
        protected override void CancelUserEnquiry()
		{
			var _screen = iWindowManager.GetPopUp( "EnquiryScreen" ) as EnquiryScreen;
            if( _screen != null )
            {
                _screen.Cancel();
            }
		}

		/// <summary>
		/// Raises the response timeout event.
		/// </summary>
		/// <param name="aMode">The await mode</param>
        protected override void OnResponseTimeout( AwaitDataMode aMode )
		{
			// The pending await is cancelled before the retry screen is offered.
			base.CancelAwaitResponse();

			var _screen = iWindowManager.GetPopUp( "TransmitRetryScreen" ) as TransmitRetryScreen;
            if( _screen != null )
            {
                _screen.SetMessage(aMode);
                iWindowManager.PopUp( _screen );
            }
        }

		/// <summary>
		/// Pops up the enquiry screen.
		/// </summary>
		/// <param name="aEnquiry">The enquiry.</param>
		protected override void PopUpEnquiryScreen( EnquiryMessage aEnquiry )
		{
			var _screen = iWindowManager.GetPopUp( "EnquiryScreen" ) as EnquiryScreen;
            if (_screen != null)
            {
                _screen.SetText(aEnquiry);
                iWindowManager.PopUp(_screen);
            }
		}

		/// <summary>
		/// Pop up a message received screen.
		/// </summary>
		/// <param name="aMessage">
		/// A <see cref="System.String"/>
		/// The message to display on the screen.
		/// </param>
		/// <param name="aShowIndicator">
		/// A <see cref="System.Boolean"/>
		/// Show the "from head office" subtitle.
		/// </param>
		/// <param name="aUseTimer">
		/// A <see cref="System.Boolean"/>
		/// True to use the message screen timer; false otherwise.
		/// </param>
		/// <param name="aPopUpName">
		/// A <see cref="System.String"/>
		/// The name of the pop up to show.
		/// </param>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// True if the screen was shown; false otherwise.
		/// </returns>
		protected override bool ShowPopUpMessage( string aMessage, bool aShowIndicator, bool aUseTimer, string aPopUpName )
		{
			// Messages are not shown while a job is being offered. The false result stops
			// PopUpMessage from playing the alert.
			if( !iJobBeingOffered )
			{
				var _screen = iWindowManager.GetPopUp( aPopUpName ) as BaseReceivedMessageScreen;
				if( _screen != null )
				{
					_screen.SetMessage( aMessage, aShowIndicator, aUseTimer );
					iWindowManager.PopUp( _screen );
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Registers the managed screens with the window manager.
		/// </summary>
		protected override void AddWindowManagerScreens()
		{
            // Add the main screens
            Controls.Add( new AddressLookupScreen() );
			Controls.Add( new CustomDestinationNameScreen() );
			Controls.Add( new DiagnosticsScreen() );
			Controls.Add( new EnquiryScreen() );
			Controls.Add( new ErrorScreen() );
			// One class is registered twice, under two names with different meter flags.
			// PopUpNumericEntryScreen and PopUpYesNoScreen look them up by these exact names.
			Controls.Add( new GenericNumericEntryScreen( "GenericNumericEntryScreen", false ) );
			Controls.Add( new GenericNumericEntryScreen( "GenericNumericEntryMeterScreen", true ) );
			Controls.Add( new GenericTextEntryScreen( "GenericTextEntryScreen", false ) );
			Controls.Add( new GenericYesNoScreen( "GenericYesNoScreen", false ) );
			Controls.Add( new GenericYesNoScreen( "GenericYesNoMeterScreen", true ) );
			Controls.Add( new LoginPinScreen() );
			Controls.Add( new MainMenuScreen() );
			Controls.Add( new ParameterNumericEditScreen() );
			Controls.Add( new ParameterTextEditScreen() );
			Controls.Add( new ReceivedMessageScreen() );
			Controls.Add( new ReceivedPassengerMessageScreen() );
			Controls.Add( new ReceivedUrgentMessageScreen() );
			Controls.Add( new SettingsScreen() );
			Controls.Add( new ShutDownScreen() );
			Controls.Add( new ThemeScreen() );
			Controls.Add( new ToolsScreen() );
			Controls.Add( new TransmitRetryScreen() );
			Controls.Add( new UserMenuScreen() );
            Controls.Add(new ZoneLookupScreen());

			// Initialise the common screens
			InitialiseCommonScreens();

			// Add the control to the common controllers
			for( int _index = 0; _index < Controls.Count; ++_index )
			{
				UI.Controls.Control _control = Controls[ _index ];
				// A control that is neither a pop-up nor a managed screen is never registered with
				// the window manager and cannot be found by name.
				if( _control is UI.Controls.PopUp )
				{
					// Add the pop up to the window manager
					iWindowManager.Add( ( UI.Controls.PopUp )_control );
				}
				else if( _control is UI.Controls.ManagedScreen )
				{
					// Add the managed screen to the window manager
					iWindowManager.Add( ( UI.Controls.ManagedScreen )_control );
				}
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Called when an address is selection has been performed
		/// </summary>
		/// <param name="aLatitude">The latitude.</param>
		/// <param name="aLongitude">The longitude.</param>
		private void OnAddressSelected( double aLatitude, double aLongitude )
		{
			// Make points to a milliarc points
			int _lattitude = ( int )GlobalPositioning.DegreesToMilliArcSeconds( aLatitude );
			// One degree is 3,600,000 milliarcseconds, so 51.5° becomes 185,400,000 and ±180°
			// stays within int range at ±648,000,000. The cast drops any fraction.
			int _longitude = ( int )GlobalPositioning.DegreesToMilliArcSeconds( aLongitude );
			
			// Construct points
			MapPoint _addressMapPoint = new MapPoint( _lattitude, _longitude );

			// Add the address to the system
			switch( iAddressSelectionAction )
			{
				case AddressSearcher.AddressSelectionAction.Navigate:
					{
						// Launch navigation
						Navigate( _addressMapPoint, false );
						break;
					}

				case AddressSearcher.AddressSelectionAction.SelectDestination:
					{
						// The name stays empty if the lookup pop-up cannot be found.
						string _addressName = string.Empty;

						// Calculate the zone the point lies in
						short _zone = TaxiDataSource.Current.ZoneLocator.GetZoneContainingPoint( _lattitude, _longitude );

						// Get the address name
						var _addressLookupScreen = iWindowManager.GetPopUp( "AddressLookupScreen" ) as AddressLookupScreen;
						if (_addressLookupScreen != null)
						{
							// Save off the name
							_addressName = _addressLookupScreen.SelectedStreet.ToUpper();
						}

						// Set the destination
						TaxiDataSource.Current.SelectDestination( new FavouriteAddressDataRow( _addressName, _zone, _addressMapPoint ) );

						// The lookup pop-up is hidden only after a destination is selected. The
						// Navigate branch leaves it open.
						iWindowManager.HidePopUp( "AddressLookupScreen" );
						break;
					}
			}
		}

		/// <summary>
		/// Does the cloud activation.
		/// </summary>
		/// <param name="aReplaceExisting">If true then replace an existing activation file.</param>
		private void DoCloudActivation( bool aReplaceExisting )
		{
			// The activation screen is shown before activation starts.
			iWindowManager.PopUp( "ActivationScreen" );

			TaxiDataSource.Current.StartActivation( iActivationCode, aReplaceExisting );
		}

        #endregion

		#region Private Fields

        // Constants
        private const int MaxPhoneNumberLength = 80;

        // Code passed in to cloud activation screen
        private string iActivationCode = string.Empty;

        /// <summary>
        /// This holds the enum default until StartAddressLookup assigns an action.
        /// </summary>
        private AddressSearcher.AddressSelectionAction iAddressSelectionAction;

        // Store the telephone number of head office
        private string iPhoneNumber = string.Empty;

		#endregion
    }
}
